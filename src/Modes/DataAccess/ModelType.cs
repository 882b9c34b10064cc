namespace Modes.DataAccess
{
    /// <summary>
    /// Модель данных, с которой работает менеджер.
    /// </summary>
    public enum ModelType
    {
        ModelARM,
        ModelImport,
        AdminDataStd,
        Local,
        Mode535_00,
        ModeDataModel,
        OfflineModel,
        OperModel,
        Application,
        Working,
        PlanModel
    }

    /// <summary>
    /// Источник данных слоя (по коду задачи слоя).
    /// </summary>
    public enum ModesDataSource
    {
    }
}

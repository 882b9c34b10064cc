namespace Modes.DataAccess
{
    /// <summary>
    /// Оборудование (объекты модели).
    /// </summary>
    public interface IManagerEquipment
    {
        EquipmentsDataSet GetEquipments();
    }
}

using System.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Наборы модулей расчета (сырые данные модулей).
    /// </summary>
    public class ModulesDataSet : DataSet
    {
        public ModulesDataSet()
        {
            DataSetName = "ModulesDataSet";
        }
    }
}

using Modes.Common;

namespace Modes.MaintainDB
{
    /// <summary>
    /// Состояние обслуживания базы данных сервера.
    /// </summary>
    public class MaintainDB : DataModel
    {
    }
}

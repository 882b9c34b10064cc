using Modes.Common;

namespace Modes.InterLevel
{
    /// <summary>
    /// Абонент межуровневого обмена.
    /// </summary>
    public class InterLevelAbonent : DataModel
    {
    }
}

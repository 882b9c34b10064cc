namespace Modes.Common
{
    /// <summary>
    /// Состояние макета (хранится числом в MODES_Makets.state).
    /// </summary>
    public enum MaketState
    {
        /// <summary>
        /// Макет в редакторе.
        /// </summary>
        Edit = 0
    }
}

namespace ModesApi.PowerPlans
{
    /// <summary>
    /// Способ интерполяции.
    /// </summary>
    internal enum Interpolation
    {
        /// <summary>
        /// Интерполировать линейно.
        /// </summary>
        Linear = 0,
        /// <summary>
        /// Кусочно-постоянная функция (сторона включения).
        /// </summary>
        PiecewiseConstantOn = 1,
        /// <summary>
        /// Кусочно-постоянная функция (сторона выключения).
        /// </summary>
        PiecewiseConstantOff = 2,
    }
}

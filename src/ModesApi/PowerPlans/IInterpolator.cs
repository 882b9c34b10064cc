using Modes.Common;
using Modes.DataAccess;

namespace ModesApi.PowerPlans
{
    /// <summary>
    /// Предоставляет метод интерполяции.
    /// </summary>
    internal interface IInterpolatorProvider
    {
        /// <summary>
        /// Возвращает метод интерполяции.
        /// </summary>
        /// <param name="modelType">Тип образа.</param>
        /// <param name="idParam">Идентификатор параметра.</param>
        /// <param name="powerPlanType">Тип графика.</param>
        /// <returns>Метод интерполяции.</returns>
        IInterpolator GetInterpolator(ModelType modelType, int idParam, int powerPlanType);
        /// <summary>
        /// Clears cached interpolation methods, so later GetInterpolator calls resolve them again.
        /// </summary>
        void ResetCache();
    }

    /// <summary>
    /// Интерфейс для методов интерполяции.
    /// </summary>
    internal interface IInterpolator
    {
        /// <summary>
        /// Вычисление значений периода между LHS и RHS.
        /// </summary>
        /// <param name="time">Текущее значение времени.</param>
        /// <param name="isLast">Признак последней отметки времени.</param>
        /// <returns>Результат.</returns>
        PowerPlanObjParamValue InterpolateValue(
            PowerPlanObjParamValue lhs,
            PowerPlanObjParamValue rhs,
            int time,
            bool isLast);
    }
}

using System;

namespace Modes.DataAccess
{
    /// <summary>
    /// Описание категории событий журнала.
    /// </summary>
    public class CatDescription
    {
    }

    /// <summary>
    /// Набор категорий событий журнала.
    /// </summary>
    public interface IEventCategoryCollecton
    {
    }

    /// <summary>
    /// Набор категорий событий журнала.
    /// </summary>
    public class EventCategoryCollecton : IEventCategoryCollecton
    {
    }

    /// <summary>
    /// Модель событий журнала.
    /// </summary>
    public static class ManagerEvent
    {
        public static CatDescription[] GetEventsModel()
        {
            throw new NotImplementedException();
        }
    }
}

using System.Collections.Generic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Описание категории событий журнала: коды событий категории.
    /// </summary>
    public class CatDescription
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int[] EventIds { get; set; }
    }

    /// <summary>
    /// Набор категорий событий журнала.
    /// </summary>
    public interface IEventCategoryCollecton : IEnumerable<CatDescription>
    {
    }

    /// <summary>
    /// Набор категорий событий журнала.
    /// </summary>
    public class EventCategoryCollecton : List<CatDescription>, IEventCategoryCollecton
    {
    }

    /// <summary>
    /// Модель событий журнала.
    /// </summary>
    public static class ManagerEvent
    {
        /// <summary>
        /// Категории событий, которые обрабатывает клиент (по разделам обработчика событий сервера).
        /// </summary>
        public static CatDescription[] GetEventsModel()
        {
            return new CatDescription[]
            {
                new CatDescription { Id = 1, Name = "Обновление 53500", EventIds = new[] { (int)EventType.LockEquipments } },
                new CatDescription { Id = 2, Name = "Журнал заявок 53500", EventIds = new[] { 201, 202, 203, 204, 205, 206, 207, 208, 209, 210, 220, 221 } },
                new CatDescription { Id = 3, Name = "Списки локальной работы", EventIds = new[] { 251, 252, 253, 254, 258, 259 } },
                new CatDescription { Id = 4, Name = "Обновление НСИ", EventIds = new[] { (int)EventType.NSIAction } },
                new CatDescription { Id = 5, Name = "Закрытие слоя", EventIds = new[] { 401 } },
                new CatDescription { Id = 6, Name = "Права пользователя", EventIds = new[] { 501 } },
                new CatDescription { Id = 7, Name = "Плановые графики", EventIds = new[] { 851, 951 } }
            };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Modes.DataAccess;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Заголовок оборудования в дереве объектов.
    /// </summary>
    public class HeaderEquipments
    {
        public HeaderEquipments()
        {
            Children = new List<HeaderEquipments>();
        }

        public int IdInner { get; set; }

        /// <summary>
        /// Неделимый объект (станция).
        /// </summary>
        public bool Infrangible { get; set; }

        public IList<HeaderEquipments> Children { get; set; }

        /// <summary>
        /// Заголовки объектов генерации (с их потомками).
        /// </summary>
        public static HeaderEquipments[] ConvertFromIGO(IList<IGenObject> genObjects)
        {
            return genObjects.Select(ConvertFromIGO).ToArray();
        }

        private static HeaderEquipments ConvertFromIGO(IGenObject genObject)
        {
            return new HeaderEquipments
            {
                IdInner = genObject.IdInner,
                Infrangible = genObject.GenObjType.IsInfrangible,
                Children = genObject.Children.Select(ConvertFromIGO).ToList()
            };
        }
    }

    /// <summary>
    /// Данные объектов за период: по набору данных на каждые сутки, начиная с Date.
    /// </summary>
    public class ObjectDataSlice
    {
        public ObjectDataSlice(DateTime date, DataDataSet[] data)
        {
            Date = date;
            Data = data;
        }

        /// <summary>
        /// Первые сутки периода (производственная дата).
        /// </summary>
        public DateTime Date { get; private set; }

        /// <summary>
        /// Данные: индекс - смещение в сутках от Date.
        /// </summary>
        public DataDataSet[] Data { get; private set; }
    }
}

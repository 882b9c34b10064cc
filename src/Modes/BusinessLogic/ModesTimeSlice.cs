/*
 * Holds one dated slice of the model: fixed period and grid parameters, the root objects and the
 * module slots. GenTree starts empty and is filled by the caller through the list itself. Flat
 * listing and lookup walk all roots on every call, without caching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modes.MdModules;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Временной срез модели (строится менеджером модели).
    /// </summary>
    public class ModesTimeSlice : IModesTimeSlice
    {
        public ModesTimeSlice(DateTime date, int idArea, DateTime? dtFrom, DateTime? dtTo, int gridStep)
        {
            Date = date;
            IdArea = idArea;
            DtFrom = dtFrom;
            DtTo = dtTo;
            GridStep = gridStep;
            GenTree = new List<IGenObject>();
        }

        public DateTime Date { get; set; }

        public int IdArea { get; private set; }

        public DateTime? DtFrom { get; private set; }

        public DateTime? DtTo { get; private set; }

        public int GridStep { get; private set; }

        public IList<IGenObject> GenTree { get; private set; }

        public IList<IGenObject> GetGenObjectFlatList()
        {
            // A new list is built on each call: each root's GetFlatList output, in root order.
            return GenTree.SelectMany(n => n.GetFlatList()).ToList();
        }

        public IGenObject FindGenObjectByIdInner(int idInner)
        {
            // Returns the first match in the same order as GetGenObjectFlatList, or null if none
            // matches. A duplicate idInner later in the tree is never returned.
            return GenTree.SelectMany(n => n.GetFlatList()).FirstOrDefault(n => n.IdInner == idInner);
        }

        public ICheck Checker { get; set; }

        public ICalc Calculator { get; set; }

        public IAutoFill AutoFill { get; set; }

        public IAutoFill UneditableAutoFill { get; set; }

        public ICheck LocalChecker { get; set; }

        public ICalc LocalCalculator { get; set; }

        public IAutoFill LocalAutoFill { get; set; }
    }
}

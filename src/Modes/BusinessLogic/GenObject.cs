/*
 * Node of the generation-object tree. It holds its owner, its child list, its variable parameters,
 * constant parameters by name, and check results. The tree can be walked downward (GetFlatList) or
 * upward to the nearest infrangible object (GetInfrForObj). The constructor does not add the
 * object to its owner's Children; the builder must link the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modes.MdModules;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Объект генерации модели (строится менеджером модели).
    /// </summary>
    public class GenObject : IGenObject
    {
        /// <summary>
        /// Keyed by name with the default case-sensitive string comparer; GetConstParam reads it
        /// without throwing on a missing key.
        /// </summary>
        private readonly Dictionary<string, ConstParam> _constParams = new Dictionary<string, ConstParam>();
        /// <summary>
        /// Exposed only as an array copy, so callers can remove results while they iterate
        /// CheckResults.
        /// </summary>
        private readonly List<CheckResult> _checkResults = new List<CheckResult>();

        public GenObject(int idInner, string name, string description, int order, GenObjType genObjType, IModesTimeSlice timeSlice, IGenObject owner)
        {
            IdInner = idInner;
            Name = name;
            Description = description;
            Order = order;
            GenObjType = genObjType;
            TimeSlice = timeSlice;
            Owner = owner;
            Children = new List<IGenObject>();
            VarParams = new List<IVarParam>();
        }

        public int IdInner { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public int Order { get; private set; }

        public int MaxPointCount
        {
            // Max throws on an empty sequence, hence the explicit 0. Example: params with 24 and
            // 48 points give 48.
            get { return VarParams.Count == 0 ? 0 : VarParams.Max(n => n.PointCount); }
        }

        public IGenObject Owner { get; private set; }

        public IList<IGenObject> Children { get; private set; }

        public GenObjType GenObjType { get; private set; }

        public IModesTimeSlice TimeSlice { get; private set; }

        public IList<IVarParam> VarParams { get; private set; }

        /// <summary>
        /// Постоянные параметры по имени.
        /// </summary>
        public IDictionary<string, ConstParam> ConstParams
        {
            get { return _constParams; }
        }

        public IEnumerable<CheckResult> CheckResults
        {
            get { return _checkResults.ToArray(); }
        }

        public IEnumerable<IGenObject> GetFlatList()
        {
            // Pre-order, depth-first: the object itself, then each child subtree in Children
            // order. It is evaluated lazily, so it reflects Children at enumeration time.
            return new IGenObject[] { this }.Concat(Children.SelectMany(n => n.GetFlatList()));
        }

        public IGenObject GetInfrForObj()
        {
            IGenObject obj = this;
            // Climbs Owner links until the first infrangible type; it returns null if the root is
            // passed without one.
            while (obj != null && !obj.GenObjType.IsInfrangible)
            {
                obj = obj.Owner;
            }
            return obj;
        }

        public IVarParam GetVarParam(string name)
        {
            // Exact, case-sensitive match; with duplicate names the first in VarParams wins.
            return VarParams.FirstOrDefault(n => n.Name == name);
        }

        public ConstParam GetConstParam(string name)
        {
            ConstParam param;
            // A missing name gives null instead of KeyNotFoundException.
            return _constParams.TryGetValue(name, out param) ? param : null;
        }

        public void SetCheckResult(IVarParam varParam, int pointIndex, string message, CheckResultType checkType, int code)
        {
            // Results are appended without duplicate checks, so two identical calls add two
            // entries.
            _checkResults.Add(new CheckResult(message, code, pointIndex, this, varParam, checkType));
        }

        public void ExcludeCheckResult(CheckResult checkResult)
        {
            // Removes only the first equal entry; does nothing if the result is absent.
            _checkResults.Remove(checkResult);
        }

        /// <summary>
        /// Значения параметров объекта (без потомков) - значения слоя со смещением offset
        /// (по точке - из слоя с наибольшим смещением, не большим offset), источник точек - source.
        /// </summary>
        public void ResetValuesToLayer(int offset, ValueSource source)
        {
            // Only parameters whose runtime type is VarParam are reset; other IVarParam
            // implementations are skipped.
            foreach (VarParam varParam in VarParams.OfType<VarParam>())
            {
                varParam.ResetToLayer(offset, source);
            }
        }
    }
}

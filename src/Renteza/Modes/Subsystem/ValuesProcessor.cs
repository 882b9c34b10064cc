/*
 * Turns processed generator objects into saving requests, one per synchronization zone whose layer
 * can be resolved. The public entry point loads the general and local auto-fill rules for the date
 * into fields. It then groups the objects by sync zone, and for each group it resolves the layer,
 * loads the plan model limited to those objects and builds one SavingObj per matched object. Each
 * object keeps its explicit values and gains values that the auto-fill rules derive for params it
 * did not set itself. The auto-fill fields are cleared before returning, so they hold state for
 * one call only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modes;
using Modes.BusinessLogic;
using static Modes.BusinessLogic.ModesAggregateApi;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using ModesApi.PowerPlans;
using ValueSource = Modes.BusinessLogic.ValueSource;


namespace Renteza.Modes.Subsystem 
{
	internal sealed class ValuesProcessor : IValuesProcessor
	{
		/// <summary>
		/// ValuesSaver uses the same model type and value source, so values are read here and
		/// written there against the same model.
		/// </summary>
		private readonly ModelType m_modelType = ModelType.PlanModel;
		private readonly ValueSource m_valueSource = ValueSource.OperativeModel;

		private ModelRepository m_modelRepository;
		private IAutoEditService m_autoEditService;
		private IAutoFill m_autoFill;
        private IAutoFill m_autoFillLocal;
        private LayerProvider m_layerProvider; 
         
		public ValuesProcessor(ModelRepository modelRepository, IAutoEditService autoEditService)
		{
			m_modelRepository = modelRepository;
			m_autoEditService = autoEditService;
		    m_layerProvider = LayerProvider.Current;
		}

		public IList<SavingRequest> PrepareSavingValues(DateTime dt, int? idLayer, IList<ProcessedGenObject> processingGenObjects)
		{
            // Both rule sets are fetched once per call for the date; the last argument matches the
            // isLocal flag that GetAutoFillValues uses to choose between them.
            m_autoFill = m_autoEditService.GetAutofill(m_modelType, dt, false);
            m_autoFillLocal = m_autoEditService.GetAutofill(m_modelType, dt, true);
            var lst = new List<SavingRequest>();
            var grps = processingGenObjects.GroupBy(n => n.Equipment.TimeSlice.SyncZone);
            foreach (var grp in grps)
            {
                ModesLayer layer;
                var objs = PrepareSavingValues(dt, idLayer, grp.Key, grp, out layer);
                // A zone whose layer can't be resolved produces no request, so the result may hold
                // fewer requests than there are zones, or none.
                if (layer != null)
                {
                    lst.Add(new SavingRequest { Dt = dt, IdLayer = layer.Id, SyncZone = grp.Key, Objects = objs });
                }
            }
            // Once cleared, GetAutoFillValues returns empty dictionaries outside this call.
            m_autoFill = null;
            m_autoFillLocal = null;
            return lst;
		}

        private IList<SavingObj> PrepareSavingValues(DateTime dt, int? idLayer, SyncZone syncZone, IEnumerable<ProcessedGenObject> processingGenObjects, out ModesLayer layer)
        {
            layer = GetLayer(dt, idLayer, syncZone);
            var lst = new List<SavingObj>();
            if (layer == null)
            {
                return lst;
            }
            var ids = processingGenObjects.Select(n=>n.Equipment.IdInner).ToList();
            // ToDictionary throws if two objects in the same zone share an IdInner.
            var dctObjs = processingGenObjects.ToDictionary(n => n.Equipment.IdInner);
            var model = m_modelRepository.GetModel(dt, (int)m_modelType, (int)syncZone, m_valueSource, layer.Id, ids, WorkModes.Plan);
            // Only objects found both in the model's flattened tree and in the input are
            // processed. Input objects the model does not return are dropped, and the output order
            // follows the tree.
            var genObjects = model.GenTree.SelectMany(n => n.GetFlatList()).Where(n => dctObjs.ContainsKey(n.IdInner));
            foreach (var genObj in genObjects)
            {
                var obj = dctObjs[genObj.IdInner];
                var sObj = ProcessObject(obj, genObj);
                lst.Add(sObj);
            }
            return lst;
        }

        private SavingObj ProcessObject(ProcessedGenObject obj, IGenObject genObj)
        {
            var values = GetValues(obj);
            // Values are handled per time interval, because derived values are both computed and
            // stored per interval.
            var dctValues = values.GroupBy(n => n.Interval);
            var sObj = new SavingObj
                    {
                        IdInner = genObj.IdInner,
                        Values = new List<SavingValue>()
                    }; 

            var dctParams = genObj.VarParams.ToDictionary(n => n.Name);

            foreach (var intervalValues in dctValues)
            {
                Action<IDictionary<string, object>> fillDerived = null;
                // Throws if one interval has two values for the same param.
                var paramValues = intervalValues.ToDictionary(n => n.IdParam);
                var fillValues = new Dictionary<int, double>();

                // An explicit value whose param is not among the object's VarParams is never
                // added.
                foreach (var vp in genObj.VarParams)
                {
                    var idParam = vp.Id;
                    if (paramValues.ContainsKey(idParam))
                    {
                        var name = vp.Name;
                        object paramValue;
                        if (vp.ValueType == ModesValueType.Enum)
                        {
                            var enums = ((IVarParamEnum)vp).EnumValues;
                            // An enum value arrives as an index into EnumValues and is turned into
                            // the item name, which is what the auto-fill rules are queried with.
                            paramValue = enums[(int)paramValues[idParam].Value].Name;

                        }
                        else
                        {
                            paramValue = paramValues[idParam].Value;
                        }


                        var generalValues = GetAutoFillValues(genObj, name, paramValue, false);
                        var localValues = GetAutoFillValues(genObj, name, paramValue, true);

                        if (fillDerived == null)
                        {
                            // Built once per interval, this maps each returned name to a param of
                            // this object. It skips unknown names and params that already have an
                            // explicit value in this interval. Later writes win, so local results
                            // override general ones and later params override earlier ones.
                            // Example: with explicit A and rules returning {B: 5, A: 7}, only B =
                            // 5 is derived.
                            fillDerived = processingValues =>
                                {
                                    foreach (var pair in processingValues)
                                    {
                                        if (dctParams.ContainsKey(pair.Key))
                                        {
                                            var param = dctParams[pair.Key];
                                            if (!paramValues.ContainsKey(param.Id))
                                            {
                                                fillValues[param.Id] = GetParamValue(param, pair.Value);
                                            }
                                        }
                                    }
                                };
                        }


                        fillDerived(generalValues);
                        fillDerived(localValues);

                        sObj.Values.Add(paramValues[idParam]);

                    }
                }
                // Derived values are appended after all of the interval's explicit values.
                foreach (var kvPair in fillValues)
                {
                    sObj.Values.Add(new SavingValue{IdParam = kvPair.Key, Interval = intervalValues.Key, Value = kvPair.Value});
                }
            }
            return sObj;
        }

	    private ModesLayer GetLayer(DateTime dt, int? idLayer, SyncZone syncZone)
		{
			// Without a layer id, the current layer for the date and zone is used.
			if (!idLayer.HasValue)
			{
                return m_layerProvider.GetCurrentLayer(dt, (int)syncZone);
			}
		    return m_layerProvider.GetLayer(idLayer.Value);
		}


		/// <summary>
		/// Each param's interval-keyed values become one SavingValue per interval.
		/// </summary>
		private IList<SavingValue> GetValues(ProcessedGenObject obj)
		{
			var lst = new List<SavingValue>();
			foreach (var pair in obj.Params)
			{
				foreach (var kvPair in pair.Value.Values)
				{
					lst.Add(new SavingValue
											{
												IdParam = pair.Value.Id,
												Interval = kvPair.Key,
												Value = kvPair.Value
											});
				}
			}
			return lst;
		}

		private IDictionary<string, object> GetAutoFillValues(IGenObject genObj, string paramName, object paramValue, bool isLocal)
		{
			if (isLocal)
			{
				// When no rules are loaded, the result is no derived values rather than an error.
				if (m_autoFillLocal == null)
				{
					return new Dictionary<string, object>();
				}
				return m_autoFillLocal.GetValues(genObj, paramName, paramValue);
			}
			if (m_autoFill == null)
			{
				return new Dictionary<string, object>();
			}
			return m_autoFill.GetValues(genObj, paramName, paramValue);
		}


		private double GetParamValue(IVarParam vp, object value)
		{
			if (vp.ValueType == ModesValueType.Enum)
			{
				// Derived enum values come back as item names and are stored as the item's Id.
				return ((IVarParamEnum)vp).EnumValues[(string)value].Id;
			}
			return Convert.ToDouble(value);
		}

	}
}

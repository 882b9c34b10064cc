/*
 * Runs the automatic acceptance of a 53500 maket on a background worker and wraps check,
 * calculation and autofill modules in covers that implement the same interfaces. The acceptance
 * handler reads the maket header and equipment list, picks the next layer for its area and target
 * time, accepts the maket and raises an accept event. Each cover holds the wrapped module,
 * forwards its calls and its event, then changes the outcome: null-value checking plus removal of
 * local-parameter results, tagging results as local, or logging exceptions instead of throwing.
 * Every cover is built through a static GetCover that returns null for a null module.
 * AutoEditService picks the local or non-local autofill module for a day.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Modes.BusinessLogic;
using Modes.DataAccess;
using Modes.MdModules;
using Modes.NetAccess;
using Modes.Api;
using System.Xml.Serialization;

namespace Modes.BusinessLogic
{
    public partial class ModesAggregateApi : uInterface, IAggregateApi, IApiGateConnect, IApiMaket53500, IApiMaketOffLine, IApiPlan, IApiSchedule, IApiSecurity, IApiZVK, IApiBusinessProcesses
    {
        #region Maket's

        #region Методы для акцепта/отклонения макета

        /// <summary>
        /// Асинхронно выполнить автоакцепт макета
        /// </summary>
        /// <param name="sender">объект вызова</param>
        /// <param name="e">аргументы метода (идентификатор макета)</param>
        private void AutoAcceptMaket_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any argument that is not a Guid is ignored; the worker then finishes without doing
            // anything.
            if (e.Argument is Guid)
            {
                try
                {
                    // Only one maket id is requested, so the code reads only the first header and
                    // the first equipment entry; an empty answer fails on indexing and is caught
                    // below.
                    IList<IMaketHeader> headers = this._managerModel53500.GetMaketHeaders(new Guid[] { (Guid)e.Argument });

                    // Inner ids of every piece of equipment in the maket; they are passed to the
                    // accept call as an array.
                    List<int> idInners = new List<int>();

                    IList<IMaketEquipmentInfo> equipmentInfos = _managerModel53500.GetMaketEquipmentInfo(new List<Guid>(new[] { (Guid)e.Argument }));

                    foreach (IEquipmentInfo info in equipmentInfos[0].EquipmentInfo)
                    {
                        idInners.Add(info.IdInner);
                    }

                    // SpecifyKind only marks DtTarget as UTC without shifting its ticks, so the
                    // stored value is read as UTC when the layer is chosen with the Next offset.
                    var layers = adapterOptions.GetLayersByArea(headers[0].IdArea);
                    var layer = CurrentLayerUtil.GetCurrentLayer(DateTime.SpecifyKind(headers[0].DtTarget, DateTimeKind.Utc), layers, LayerOffset.Next);

                    // With no next layer for the area, nothing is accepted, logged or raised.
                    if (layer != null)
                    {
                        // AcceptMaket53500 is called on the concrete ManagerModel, so a manager of
                        // another type causes an InvalidCastException, which the catch below logs.
                        Guid[] updatedMaketsUids;
                        ((ManagerModel)this._managerModel53500).AcceptMaket53500((Guid)e.Argument, idInners.ToArray(), DateTime.SpecifyKind(headers[0].DtTarget, DateTimeKind.Utc), layer.Id, out updatedMaketsUids, UserInfoRoles.UserId, true);

                        // The date in the message is the target time converted to local HQ time
                        // and cut to the day.
                        string logMessage = String.Format("Автоакцепт макета 53500 на {0}. {1} : слой - {2}. Пользователь - {3}",
                            TimeConverter.SystemToLocalHqEx(headers[0].DtTarget).Date.ToString("dd.MM.yyyy"),
                            ModesUtils.ModesTaskToString((ModesTaskType)headers[0].Id_Task),
                            layer.ToString(),
                            UserInfoRoles.Description
                        );

                        // The accept event is passed straight to the same handler that receives
                        // service events, with a null sender, so local subscribers see it as they
                        // would a service notification.
                        MEventMaket meventMaket = new MEventMaket(Subject.MAKET_ACCEPT);
                        meventMaket.Message = logMessage;

                        meventMaket.Mrid = (Guid)e.Argument;
                        meventMaket.DTTarget = DateTime.SpecifyKind(headers[0].DtTarget, DateTimeKind.Utc);
                        meventMaket.Task = headers[0].Id_Task;
                        meventMaket.Layer = layer.Id;

                        _serviceClient_OnServiceEvent(null, meventMaket);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the worker result is not set and nothing is
                    // rethrown.
                    Logger.LogWrite(ELevel.Error, ETaskType.Maket53500, "Автоакцепт макета 53500: " + ex.ToString());
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Check cover that adds a "value must be filled" check for non-local parameters and then
        /// strips every result on local parameters, both from the returned list and from the
        /// objects themselves.
        /// </summary>
        private class NullValueFix : ICheck
        {
            private ICheck _check = null;

            /// <summary>
            /// A null module gives a null cover, so callers can wrap a module without checking it
            /// first; the private constructor leaves this as the only way to build one.
            /// </summary>
            public static ICheck GetCover(ICheck check)
            {
                if (check == null)
                {
                    return null;
                }

                return new NullValueFix(check);
            }

            private NullValueFix(ICheck check)
            {
                _check = check;
                // The inner check keeps a reference to this cover through the subscription, so the
                // cover lives at least as long as the module it wraps.
                _check.GenObjectChecked += new EventHandler<CheckEventArgs>(_check_GenObjectChecked);
            }

            /// <summary>
            /// Re-raises with the inner sender unchanged; the null test avoids an exception when
            /// nobody is subscribed.
            /// </summary>
            void _check_GenObjectChecked(object sender, CheckEventArgs e)
            {
                if (GenObjectChecked != null)
                {
                    GenObjectChecked(sender, e);
                }
            }

            public event EventHandler<CheckEventArgs> GenObjectChecked;

            #region ICheck Members

            /// <summary>
            /// Order matters: the inner results are copied first, the null check appends to the
            /// same list, and only then are local-parameter results removed, so local parameters
            /// never get a null-value error.
            /// </summary>
            public IList<CheckResult> CheckGenObject(IGenObject genObj, int? timeIndex = null)
            {
                List<CheckResult> result = new List<CheckResult>();

                IList<CheckResult> checkList = _check.CheckGenObject(genObj, timeIndex);

                if (checkList != null)
                {
                    result.AddRange(checkList);
                }

                CheckNull(genObj, result);

                return RemoveLocalParams(result, new IGenObject[] { genObj });
            }

            public IList<CheckResult> CheckGenObjects(IEnumerable<IGenObject> rootObjects, bool ignoreCheckFlags = false, CancellationToken? cTocken = null)
            {
                List<CheckResult> result = new List<CheckResult>();

                IList<CheckResult> checkList = _check.CheckGenObjects(rootObjects, ignoreCheckFlags, cTocken);

                if (checkList != null)
                {
                    result.AddRange(checkList);
                }

                // On cancellation the null check is skipped, but local-parameter results are still
                // removed from what the inner check returned.
                if (cTocken == null || !cTocken.Value.IsCancellationRequested)
                {
                    // GetFlatList expands each root into the objects it contains, so nested
                    // objects are checked as well as the roots.
                    foreach (IGenObject genObj in rootObjects.SelectMany(root => root.GetFlatList()))
                    {
                        CheckNull(genObj, result);
                    }
                }

                // The roots are flattened again here, so objects that the inner check did not
                // report still lose their local-parameter results.
                return RemoveLocalParams(result, rootObjects.SelectMany(root => root.GetFlatList()));
            }

            /// <summary>
            /// i holds the index of the last filled point, or j - 1 after a manually edited empty
            /// point. Trace for values [5, null, null, 7, null]: point 1 is added to the list and
            /// marked, point 2 is only marked on the object, point 4 is added and marked. Empty
            /// points before the first value are not flagged unless they were edited manually.
            /// </summary>
            private void CheckNull(IGenObject igo, List<CheckResult> result)
            {
                int? i;
                object val;

                foreach (var varParam in igo.VarParams)
                {
                    if (!varParam.IsLocal)
                    {
                        i = null;
                        for (int j = 0; j < varParam.PointCount; j++)
                        {
                            val = varParam.GetValue(j);
                            if (val != null)
                            {
                                i = j;
                            }
                            else
                                if (varParam.IsManualyEdited(j))
                                {
                                    // A manually edited empty point sets i to j - 1, so the test
                                    // below treats it as the first gap and adds it to the list,
                                    // even at j = 0 where i becomes -1.
                                    i = j - 1;
                                }
                            if (i != null && val == null)
                            {
                                // Only the first empty point after a value, or a manually edited
                                // one, goes into the returned list, which keeps a run of gaps to
                                // one reported entry per parameter run.
                                if (i == j - 1)
                                {
                                    result.Add(new CheckResult("Значение должно быть заполнено", 1, j, igo, varParam, CheckResultType.Error));
                                }

                                // Every empty point after the first value is marked on the object
                                // itself, including those left out of the list.
                                igo.SetCheckResult(varParam, j, "Значение должно быть заполнено", CheckResultType.Error, 1);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Changes the given list in place and returns the same instance.
            /// </summary>
            private List<CheckResult> RemoveLocalParams(List<CheckResult> result, IEnumerable<IGenObject> checkedObjects)
            {
                int i = 0;

                // The index moves forward only when nothing is removed, so neighbouring local
                // entries are not skipped after a shift.
                while (result.Count > i)
                {
                    if (result[i].GenObjParam != null && result[i].GenObjParam.IsLocal)
                    {
                        result.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }

                // Results stored on the objects are cleared separately from the returned list,
                // because the inner check may have set them directly on the objects.
                foreach (IGenObject genObj in checkedObjects)
                {
                    foreach (CheckResult cr in genObj.CheckResults)
                    {
                        if (cr.GenObjParam != null && cr.GenObjParam.IsLocal)
                        {
                            genObj.ExcludeCheckResult(cr);
                        }
                    }
                }

                return result;
            }

            #endregion
        }

        /// <summary>
        /// Check cover that marks every result from the wrapped check as local and turns an
        /// exception into a logged error attached to the checked object.
        /// </summary>
        private class LocalCheckCover : ICheck
        {
            private ICheck _check = null;

            public static LocalCheckCover GetCover(ICheck check)
            {
                if (check == null)
                {
                    return null;
                }

                return new LocalCheckCover(check);
            }

            private LocalCheckCover(ICheck check)
            {
                _check = check;
                _check.GenObjectChecked += new EventHandler<CheckEventArgs>(_check_GenObjectChecked);
            }

            void _check_GenObjectChecked(object sender, CheckEventArgs e)
            {
                if (GenObjectChecked != null)
                {
                    GenObjectChecked(sender, e);
                }
            }

            public event EventHandler<CheckEventArgs> GenObjectChecked;

            #region ICheck Members

            public IList<CheckResult> CheckGenObject(IGenObject genObj, int? timeIndex = null)
            {
                List<CheckResult> result = new List<CheckResult>();

                try
                {
                    IList<CheckResult> checkList = _check.CheckGenObject(genObj, timeIndex);

                    if (checkList != null)
                    {
                        result.AddRange(checkList);
                    }

                    // The inner results are copied into a new list before tagging, but the
                    // CheckResult objects themselves are shared, so the Local tag is also seen by
                    // anyone holding them.
                    foreach (CheckResult res in result)
                    {
                        res.ExCheckType = CheckResultExType.Local;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWrite(ELevel.Error, ETaskType.UNKNOWN, "LocalCheckCover: " + ex.ToString());

                    // The error is pinned to point 0 of the first parameter, with the short
                    // message on the object and the full exception text in the returned result; an
                    // object with no parameters gets only the log entry.
                    if (genObj != null && genObj.VarParams.Count > 0)
                    {
                        genObj.SetCheckResult(genObj.VarParams.First(), 0, "Внутренняя ошибка (локальная проверка): " + ex.Message, CheckResultType.Error, (int)ProcCheckErrorCodes.AutoCheckExternal);
                        result.Add(new CheckResult("Внутренняя ошибка (локальная проверка): " + ex.ToString(),
                            (int)ProcCheckErrorCodes.AutoCheckExternal,
                            0,
                            genObj,
                            genObj.VarParams.First(),
                            CheckResultType.Error));
                    }
                }

                return result;
            }

            public IList<CheckResult> CheckGenObjects(IEnumerable<IGenObject> rootObjects, bool ignoreCheckFlags = false, CancellationToken? cTocken = null)
            {
                List<CheckResult> result = new List<CheckResult>();

                try
                {
                    IList<CheckResult> checkList = _check.CheckGenObjects(rootObjects, ignoreCheckFlags, cTocken);

                    if (checkList != null)
                    {
                        result.AddRange(checkList);
                    }

                    foreach (CheckResult res in result)
                    {
                        res.ExCheckType = CheckResultExType.Local;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWrite(ELevel.Error, ETaskType.UNKNOWN, "LocalCheckCover: " + ex.ToString());

                    // Only the first root is searched for a place to attach the error.
                    if (rootObjects != null && rootObjects.Count() > 0)
                    {
                        IGenObject firstRoot = rootObjects.First();

                        foreach (IGenObject genObj in firstRoot.GetFlatList())
                        {

                            if (genObj != null && genObj.VarParams.Count > 0)
                            {
                                genObj.SetCheckResult(genObj.VarParams.First(), 0, "Внутренняя ошибка (локальная проверка): " + ex.Message, CheckResultType.Error, (int)ProcCheckErrorCodes.AutoCheckExternal);
                                result.Add(new CheckResult("Внутренняя ошибка (локальная проверка): " + ex.ToString(),
                                        (int)ProcCheckErrorCodes.AutoCheckExternal,
                                        0,
                                        genObj,
                                        genObj.VarParams.First(),
                                        CheckResultType.Error));
                                // Stops at the first flattened object that has parameters, so one
                                // error entry stands for the whole failed run.
                                break;
                            }
                        }
                    }
                }

                return result;
            }

            #endregion
        }

        /// <summary>
        /// Calculation cover that forwards calls and the calculated event, logging any exception
        /// instead of throwing, so callers see no failure other than the log entry.
        /// </summary>
        private class LocalCalcCover : ICalc
        {
            private ICalc _calc = null;
            private LocalCalcCover(ICalc calc)
            {
                _calc = calc;
                _calc.GenObjectCalculated += new EventHandler<CalcEventArgs>(_calc_GenObjectCalculated);
            }

            void _calc_GenObjectCalculated(object sender, CalcEventArgs e)
            {
                if (GenObjectCalculated != null)
                {
                    GenObjectCalculated(sender, e);
                }
            }

            #region ICalc Members

            public event EventHandler<CalcEventArgs> GenObjectCalculated;

            /// <summary>
            /// Cancellation and the ignore flag go to the wrapped module unchanged.
            /// </summary>
            public void Calculate(IEnumerable<IGenObject> rootObjects, bool ignoreCalcFlags = false, CancellationToken? cTocken = null)
            {
                try
                {
                    _calc.Calculate(rootObjects, ignoreCalcFlags, cTocken);
                }
                catch (Exception ex)
                {
                    Logger.LogWrite(ELevel.Error, ETaskType.UNKNOWN, "LocalCalcCover: " + ex.ToString());
                }
            }

            public void Calculate(IGenObject genObj)
            {
                try
                {
                    _calc.Calculate(genObj);
                }
                catch (Exception ex)
                {
                    Logger.LogWrite(ELevel.Error, ETaskType.UNKNOWN, "LocalCalcCover: " + ex.ToString());
                }
            }

            #endregion

            public static ICalc GetCover(ICalc calc)
            {
                if (calc == null)
                {
                    return null;
                }

                return new LocalCalcCover(calc);
            }
        }

        /// <summary>
        /// Autofill cover that logs exceptions from the wrapped module instead of throwing them.
        /// </summary>
        private class LocalAutoFillCover : IAutoFill
        {
            private IAutoFill _fill = null;
            private LocalAutoFillCover(IAutoFill fill)
            {
                _fill = fill;
            }
            #region IAutoFill Members

            public IDictionary<string, object> GetValues(IGenObject obj, string parameterName, object parameterValue)
            {
                try
                {
                    return _fill.GetValues(obj, parameterName, parameterValue);
                }
                catch (Exception ex)
                {
                    Logger.LogWrite(ELevel.Error, ETaskType.UNKNOWN, "LocalAutoFillCover: " + ex.ToString());
                }

                // Reached only after an exception, so a failed autofill leaves the caller with no
                // values to apply; a null from the inner module is still returned as is.
                return new Dictionary<string, object>();
            }
            #endregion

            public static IAutoFill GetCover(IAutoFill fill)
            {
                if (fill == null)
                {
                    return null;
                }

                return new LocalAutoFillCover(fill);
            }
        }

        /// <summary>
        /// Looks up the autofill module for the given day through the aggregate API returned by the
        /// factory.
        /// </summary>
        internal sealed class AutoEditService : IAutoEditService
        {
            #region IAutoEditService Members

            public IAutoFill GetAutofill(ModelType modelType, DateTime dt, bool isLocal)
            {
                // isLocal chooses between the local and the non-local modules adapter; both are
                // asked for the module valid on day dt.
                if (isLocal)
                {
                    return ModesAggregateApiFactory.GetAggregateApi().GetModulesAdapterLocal.GetModuleIAutoFillByDay(dt);
                }

                return ModesAggregateApiFactory.GetAggregateApi().GetModulesAdapter.GetModuleIAutoFillByDay(dt);
            }
            #endregion
        }

        internal sealed partial class CommonModelEditor : ICommonModelEditor
        {
        }
    }
}

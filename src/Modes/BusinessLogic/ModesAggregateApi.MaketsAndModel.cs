/*
 * Serves the maket and model part of the aggregate API. Most methods check
 * ModesAggregateApiFactory.OfflineWork and then do one of two things: forward the call to the
 * remote service client, or in autonomous work answer locally from the maket-list and model
 * managers, or with an empty or fixed result. Calls for 53500 makets go to the 53500 managers and
 * module adapters. Offline-model calls go to _managerModelOffLine and then merge in
 * cross-references fetched from the service. ChangeMaketStateProceed53500 is the one path that
 * rewrites a stored maket locally and then raises the matching service event itself.
 * GetObjectsTreeForDay prunes the equipment tree by the current user's roles, and most other
 * methods are logged pass-throughs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Modes.Api;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using Modes.NetAccess;

namespace Modes.BusinessLogic
{
    public partial class ModesAggregateApi : uInterface, IAggregateApi, IApiGateConnect, IApiMaket53500, IApiMaketOffLine, IApiPlan, IApiSchedule
    , IApiSecurity, IApiZVK, IApiBusinessProcesses
    {
        /// <summary>
        /// Online, the service changes the category. In autonomous work the header row is read and
        /// its state is rebuilt from the stored folder plus the new processing category, then
        /// saved, then announced through the same handler that service events use. If the uid finds
        /// no row, nothing is written or raised, yet Completed is still reported as true.
        /// </summary>
        public Common.ResultOperation ChangeMaketStateProceed53500(Guid maketUid, StateProceed newStateProceed)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, string.Format("Обработка запроса на установку новой категории макета - {0} ...", newStateProceed));
            // Created up front so the catch branch can put its error text on this instance and
            // return it, without the Completed = true object built at the end.
            ResultOperation Result = new ResultOperation();
            if (!ModesAggregateApiFactory.OfflineWork)
            {
                Result = _serviceClient.ChangeMaketStateProceed53500(maketUid, newStateProceed);
            }
            else
            {
                //740 получим макет с данными
                MaketListDataSet ds = _managerMaketList53500.GetMaketHeaders(new Guid[] { maketUid });

                //наполнение данными
                if (ds.MODES_Makets.Rows.Count != 0)
                {

                    //740 макеты 53500 при перемещении не могут менять папку
                    var statePosted = ManagerMaketList.ConvertMaketStateToStatePosted(ds.MODES_Makets[0].state);
                    // The previous processing category is used only to build the error message if
                    // the update fails.
                    var oldStateProceed = ManagerMaketList.ConvertMaketStateToStateProceed(ds.MODES_Makets[0].state);

                    //формируем тело события
                    MEventMaket mEvent = new MEventMaket((int)EEventGenerationServiceMessage.egsmOffIlmmediatelyStart);
                    switch (newStateProceed)
                    {
                        //перевод в принятые
                        case StateProceed.spAccepted:
                            // Accepting the maket raises the offline "maket accepted" message.
                            mEvent.Id = (int)EEventGenerationServiceMessage.egsmOffLineMaketAccepted;
                            break;
                        //перевод в удаленные
                        case StateProceed.spRemoved:
                            // Removing the maket raises the offline "maket removed" message.
                            mEvent.Id = (int)EEventGenerationServiceMessage.egsmOffLineMaketRemoved;
                            break;
                    }

                    //740 обновим запись в базе данных
                    try
                    {
                        // The folder part read from the stored state is combined with the new
                        // category and written back into the same row. Only the processing part of
                        // the integer state changes before UpdateMakets saves the dataset.
                        ds.MODES_Makets[0].state = ManagerMaketList.ConvertMaketStateToInt(statePosted, newStateProceed);
                        _managerMaketList53500.UpdateMakets(ds, null, null);
                    }
                    catch (Exception exception)
                    {
                        // On a failed save the method returns here, before the event is raised.
                        // The caller gets the message naming both categories and the exception
                        // text.
                        Result.CompletedMessage =
                            string.Format(
                                "Ошибка перевода макета 53500 из категории {0} в категорию {1} : {2}",
                                ModesUtils.StateProceedToString(oldStateProceed),
                                ModesUtils.StateProceedToString(newStateProceed),
                                exception.Message);
                        // The failure is logged under the data-access task type, apart from the
                        // service-provider entries around it.
                        Logger.LogWrite(ELevel.levError, ETaskType.tskDataAccess, Result.CompletedMessage);
                        return Result;
                    }

                    //740 вызываем событие
                    //создадим данные
                    mEvent.Mrid = maketUid;
                    // SpecifyKind only relabels the stored target date as UTC. The ticks are kept
                    // as read from the database, with no time-zone conversion.
                    mEvent.DTTarget = DateTime.SpecifyKind(ds.MODES_Makets[0].dtTarget, DateTimeKind.Utc); 
                    // Task and layer are set to zero for this locally raised event.
                    mEvent.Task = 0;
                    mEvent.Layer = 0;
                    //740 вызываем событие
                    _serviceClient_OnServiceEvent(null, mEvent);
                }
                // Reached both after the event is raised and when no header row was found, so
                // Completed alone does not show that a row was changed.
                Result = new ResultOperation() { Completed = true };
            }
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, string.Format("Обработка запроса на установку новой категории макета завершена. Результат : {0}", Result.Completed));
            return Result;
        }

        /// <summary>
        /// Delegates to the 53500 model manager; the meaning of WhichHas is decided there.
        /// </summary>
        public HashSet<Guid> GetGuidRgt(Guid[] mridMakets, bool WhichHas)
        {
            return _managerModel53500.GetGuidRgt(mridMakets, WhichHas);
        }

        /// <summary>
        /// Online, all three arrays go to the service unchanged. In autonomous work each maket gets
        /// the answer and comment at its own index.
        /// </summary>
        public void SetGateMaketAnswers(Guid[] mridMakets, string[] Answers, string[] comments)
        {
            if (!ModesAggregateApiFactory.OfflineWork)
                serviceClient.SetGateMaketAnswers(mridMakets, Answers, comments);
            else
            {
                // A null maket array does nothing in autonomous mode.
                if (mridMakets != null)
                {
                    // Answers and comments may be null or shorter than the maket array. For
                    // example, with three makets and two answers, the third maket is stored with a
                    // null answer.
                    for (int i = 0; i < mridMakets.Length; i++)
                    {
                        ((ManagerMaketList)_managerMaketList53500).SetMaketGateAnswer(mridMakets[i],
                            Answers != null && i < Answers.Length ? Answers[i] : null,
                            comments != null && i < comments.Length ? comments[i] : null);
                    }
               
                }
            }
        }

        /// <summary>
        /// Delegates to the 53500 model manager, keyed by maket mrid.
        /// </summary>
        public Dictionary<Guid, IMaketEquipmentInfo> GetMaketsInfragibleObjects(Guid[] mridMakets)
        {
            return _managerModel53500.GetMaketsInfragibleObjects(mridMakets);
        }

        /// <summary>
        /// Generation uses the calculation module valid on dtTarget, so makets for different dates
        /// may be built by different module versions.
        /// </summary>
        public XmlDocument GenerateMaket(IGenObject IGO, DateTime dtTarget, ModesTaskType IdTask, ParamSource[] paramSources, bool backMaket, SyncZone SyncZone)
        {
            return _managerModel53500.GenerateMaket(_modulesAdapter53500.GetModuleICalcByDay(dtTarget),
                                                    IGO,
                                                    dtTarget, IdTask, paramSources, SyncZone);
        }
        /// <summary>
        /// получить макет оригинального формата
        /// </summary>
        /// <param name="DtTarget">Целевая дата</param>
        /// <param name="Type">Тип оригинального формата</param>
        /// <returns></returns>
        public string GetMaketOriginal(DateTime DtTarget, OriginalStorageType Type, DateTime dt)
        {
            // Originals are only available from the service; callers in autonomous work must
            // handle a null string.
            if (ModesAggregateApiFactory.OfflineWork)
                return null;
            return serviceClient.GetMaketOriginal(DtTarget, Type, dt);
        }

        /// <summary>
        /// Получить последний макет по параметрам из служебной информации заголовка 
        /// </summary>
        /// <param name="ClientId">идентификатор подразделения объемного планирования</param>
        /// <param name="Task">Идентификатор задачи</param>
        /// <param name="dtTarget">Целевая дата</param>
        /// <param name="MaketFolder">Папка макета</param>
        /// <returns></returns> 
        public Guid? GetLastMaketByParam(string ClientId, ModesTaskType Task, DateTime dtTarget, StatePosted MaketFolder)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Обработка запроса GetLastMaketByParam ");
            // Stays null in autonomous work, because only the service is asked for the last maket.
            Guid? result = null;
                    if (!ModesAggregateApiFactory.OfflineWork)
                    {
                        // Task and folder enums are sent to the service as their integer values.
                        result = _serviceClient.GetLastMaketByParam(ClientId, (int)Task, dtTarget, (int)MaketFolder);
                    }   
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Обработка запроса GetLastMaketByParam");
            return result;
        } 

        public ResultOperation DeleteMakets(Guid[] makets)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Обработка запроса на удаление макетов данных ");
            // Assigned on both branches, so the Completed read in the closing log line always has
            // an object.
            ResultOperation result = null;
            // Deletion is refused in autonomous work with a not-completed result and a message,
            // rather than by throwing.
            if (ModesAggregateApiFactory.OfflineWork)
                result = new ResultOperation() { Completed = false, CompletedMessage = "В автономной работе удаление макетов не поддерживается." };
            else
                result = _serviceClient.DeleteMaketOffLine(makets, ModelType.Mode535_00);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, string.Format("Обработка запроса на удаление макетов данных завершена. Результат : {0}", result.Completed));
            return result;
        }

        public string[] GetStationUnSendMaketByDate(DateTime DtTarget, ModesTaskType Task, int? idArea)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Обработка запроса получения списка станций, по которым не отправлены макеты");
            string[] lstResult = null;
            if (!ModesAggregateApiFactory.OfflineWork)
            {
                lstResult = _serviceClient.GetStationUnSendMaketByDate(DtTarget, (int)Task, idArea);
            }
            else
            {
                // In autonomous work an empty array is returned instead of null, so callers can
                // enumerate the result directly.
                lstResult = new string[] { };
            }
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Обработка запроса получения списка станций, по которым не отправлены макеты.");
            return lstResult;
        }


        /// <summary>
        /// Same lookup as GetGuidRgt, run against the offline-model manager.
        /// </summary>
        public HashSet<Guid> GetGuidRgtOffLine(Guid[] mridMakets, bool WhichHas)
        {
            return _managerModelOffLine.GetGuidRgt(mridMakets, WhichHas);
        }

        
        public IList<IMaketHeader> GetMaketOffLineHeaders(Guid[] maketsUid)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Получение списка заголовков макетов данных автономной работы по идентификаторам...");
            IList<IMaketHeader> result = null;
            // Headers are read from the offline-model manager only when OfflineWork is false;
            // otherwise the list starts empty.
            if (!ModesAggregateApiFactory.OfflineWork)
                result = _managerModelOffLine.GetMaketHeaders(maketsUid);
            else result = new List<IMaketHeader>();

            // Cross-references are fetched from the service in both modes and keyed by offline
            // maket uid. ToDictionary throws if the service returns two entries with the same
            // MaketOffline.
            Dictionary<Guid, MaketMaketOffLineCross> crossByMaket = serviceClient.GetMaketMaketOffLineCross(maketsUid).ToDictionary(cross => cross.MaketOffline);
            
            // Each header with a cross entry gets that entry's Cross value; headers without one
            // keep their CrossMaket as loaded.
            foreach (var item in result)
            {
                if (crossByMaket.ContainsKey(item.Mrid))
                    item.CrossMaket = crossByMaket[item.Mrid].Cross;
            }
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Получение списка заголовков макетов данных автономной работы по идентификаторам завершено..");            
            return result;
        }

        /// <summary>
        /// Извлечение списка наименований заголовков из архива.
        /// </summary>
        /// <param name="dt1">Дата/время начала интервала формирования</param>
        /// <param name="dt2">Дата/время окончания интервала формирования</param>
        /// <returns>Заголовок из архива за указанную дату</returns>
        public IList<IMaketHeader> GetMaketOffLineHeaders(DateTime dt1, DateTime dt2)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Получение списка заголовков макетов данных автономной работы в интервале времени от " + dt1.ToString() + " до " + dt2.ToString() + "...");

            // Headers come from the manager in both modes; the interval is passed through
            // unchanged.
            IList<IMaketHeader> result = _managerModelOffLine.GetMaketHeaders(dt1, dt2);

            // The cross lookup is built from the mrids of exactly the headers just loaded, so
            // every key asked for belongs to this result.
            Dictionary<Guid, MaketMaketOffLineCross> crossByMaket = serviceClient.GetMaketMaketOffLineCross(result.Select(header => header.Mrid).ToArray()).ToDictionary(cross => cross.MaketOffline);

            foreach (var item in result)
            {
                if (crossByMaket.ContainsKey(item.Mrid))
                    item.CrossMaket = crossByMaket[item.Mrid].Cross;
            }
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Получение списка заголовков макетов данных автономной работы в интервале времени от " + dt1.ToString() + " до " + dt2.ToString() + " завершено.");
            return result;
        }

        public IList<IMaketEquipmentInfo> GetMaketOffLineEquipmentInfo(IList<Guid> mrid) 
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Получение списка идентификаторов оборудования для макетов данных автономной работы с признаком акцептования");
            // Has no OfflineWork branch and always reads from the offline-model manager.
            IList<IMaketEquipmentInfo> result = _managerModelOffLine.GetMaketEquipmentInfo(mrid);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Получение идентификаторов оборудования для макетов данных автономной работы с признаком акцептования завершено.");
            return result;
        }
        /// <summary>
        /// Извлечение макета из архива.
        /// </summary>
        /// <param name="mrid">Идентификаторы макетов</param>
        /// <returns>Оборудование макетов из архива</returns>
        public IList<IMaketEquipment> GetMaketOffLineEquipment(IList<Guid> mrid)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Извлечения макета данных автономной работы из хранилища...");
            IList<IMaketEquipment> result = null;
            // Equipment is loaded only when OfflineWork is false; in autonomous work an empty list
            // is returned.
            if (!ModesAggregateApiFactory.OfflineWork)

                result = _managerModelOffLine.GetMaketEquipment(mrid);
            else
                result = new List<IMaketEquipment>();
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Извлечения макета данных автономной работы из хранилища завершено.");
            return result;
        }

        public ResultOperation AcceptMaketOffLine(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Акцепт макета данных автономной работы... Дата:" + dt.ToString() + "; Смещение слоя:" + idLayer.ToString());
            ResultOperation Result;
            // In autonomous work acceptance is reported as completed without contacting anything.
            if (ModesAggregateApiFactory.OfflineWork)
                Result = new ResultOperation() { Completed = true };
            else
                Result = _serviceClient.AcceptMaketOffLine(maketUid, objInners, dt, idLayer, partialAccept);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Акцепт макета данных автономной работы завершен.");
            return Result;
        }

        public ResultOperation CancelAcceptMaketOffLine(Guid maketUid)
        {
             Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Отмена акцепта макета данных автономной работы...");
             // Cancellation always goes through the service client, with no OfflineWork branch.
             ResultOperation Result = _serviceClient.CancelAcceptMaketOffLine(maketUid);
             Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Отмена акцепта макета данных автономной работы завершена.");
             return Result;
        }
        /// <summary>
        /// Изменение категории обработки макета.
        /// </summary>
        /// <param name="maketUid">УИД макета</param>
        /// <param name="newStateProceed">Новая категория обработки</param>
        /// <returns>Результат (успех или нет)</returns>
        public ResultOperation ChangeMaketStateProceedOffLine(Guid maketUid, StateProceed newStateProceed)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, string.Format("Обработка запроса на установку новой категории макета данных автономной работы - {0} ...", newStateProceed));
            // Always goes through the service client. The closing log reads Result.Completed, so
            // the service must return a result object.
            ResultOperation Result = _serviceClient.ChangeMaketStateProceedOffLine(maketUid, newStateProceed);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, string.Format("Обработка запроса на установку новой категории макета данных автономной работы завершена. Результат : {0}", Result.Completed));
            return Result;
        }

        public ResultOperation DeleteMaketsOffLine(Guid[] makets)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Обработка запроса на удаление макетов данных автономной работы - {0} ...");

            // The same service deletion as DeleteMakets, but with ModelType.OfflineModel, so the
            // service targets offline-model makets.
            ResultOperation Result = _serviceClient.DeleteMaketOffLine(makets, ModelType.OfflineModel);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, string.Format("Обработка запроса на удаление макетов данных автономной работы завершена. Результат : {0}", Result.Completed));
            return Result; 
        }

        public Dictionary<Guid, IMaketEquipmentInfo> GetMaketsOffLineInfragibleObjects(Guid[] mridMakets) 
        {
            // Delegates to the offline-model manager, keyed by maket mrid.
            return _managerModelOffLine.GetMaketsInfragibleObjects(mridMakets); 
        }

        #region Editor
        /// <summary>
        /// Предоставление объектов генерации на указанную дату.
        /// </summary>
        /// <param name="dt">Дата</param>
        /// <param name="idArea">Идентификатор синхронной зоны</param>
        /// <returns>Объекты генерации на указанную дату</returns>
        public IModesTimeSlice GetGenObjectsForDay(DateTime dt, int idArea, bool fillData, int treeKind = 0, int? idGate = null)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление объектов генерации на указанную дату. Дата : " + dt.ToString() + "...");
            // The time slice is loaded first, because the modules for that day are then attached
            // to it.
            IModesTimeSlice result = _managerModel53500.GetModesTimeSlice(dt, idArea, fillData, treeKind, idGate);
            // The service-wide checker is wrapped by NullValueFix.GetCover. Calculator, autofill
            // and uneditable autofill are attached as the adapter returns them.
            result.Checker = NullValueFix.GetCover(_modulesAdapter53500.GetModuleICheckByDay(dt));
            result.Calculator = _modulesAdapter53500.GetModuleICalcByDay(dt);
            result.AutoFill = _modulesAdapter53500.GetModuleIAutoFillByDay(dt);
            result.UneditableAutoFill = _modulesAdapter53500.GetModuleIUneditableAutoFillByDay(dt);

            // The local module set comes from the separate local adapter, each module wrapped in
            // its own cover type. There is no local uneditable autofill.
            result.LocalChecker = LocalCheckCover.GetCover(_modulesAdapter53500Local.GetModuleICheckByDay(dt));
            result.LocalCalculator = LocalCalcCover.GetCover(_modulesAdapter53500Local.GetModuleICalcByDay(dt));
            result.LocalAutoFill = LocalAutoFillCover.GetCover(_modulesAdapter53500Local.GetModuleIAutoFillByDay(dt));      

            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление объектов генерации на указанную дату завершено. Дата : " + dt.ToString() + ".");

            return result;
        }
        #region Объекты генерации
        /// <summary>
        /// Извлечение дерева объектов генерации за указанную дату
        /// </summary>
        /// <param name="dtStart">Дата</param>
        /// <param name="idArea">Синхронная зона</param>
        /// <returns>Дерево объектов генерации на указанную дату</returns>
        public IList<HeaderEquipments> GetObjectsTreeForDay(DateTime dtStart, int? idArea, out DateTime dtFrom, out DateTime? dtTo, int treeKind = 0, bool ByRight = true)
        {
            // dtFrom and dtTo are set by the manager; pruning by rights only removes nodes and
            // does not change them.
            IList<HeaderEquipments> tree = _managerModel53500.GetObjectsTreeForDay(dtStart, idArea, out dtFrom, out dtTo, treeKind);
            // With ByRight false the full tree is returned regardless of the user's roles.
            if (ByRight)
                CutByRight(tree);
            return tree;
        }

        /// <summary>
        /// Prunes the list in place and returns how many items remain. An infrangible node is
        /// removed when the user lacks the Acceptor role for its IdInner; its children are not
        /// examined. Any other node is pruned recursively and removed when nothing is left beneath
        /// it, including a node that had no children. For example, a group holding two infrangible
        /// units where the user is Acceptor for one keeps that unit and stays with count 1.
        /// </summary>
        private int CutByRight(IList<HeaderEquipments> items)
        {
            int i = 0;
            while (items.Count > i)
            {
                // i advances only when an item is kept, because RemoveAt shifts the next item into
                // position i.
                if (
                    (items[i].Infrangible && !UserInfoRoles.IsRoles( items[i].IdInner, AuthRoles.Acceptor))
                     || 
                    (!items[i].Infrangible && CutByRight(items[i].Children) == 0)
                    )
                    items.RemoveAt(i);
                else
                    i++;
            }
            // Returns the remaining count, which the recursive call uses to decide whether the
            // parent survives.
            return items.Count;
        }
        #endregion
        /// <summary>
        /// Получение данных актуальных на переданную дату по переданным инн-ам объектов.
        /// </summary>
        /// <param name="objInners">Идентификаторы внутренние объекта</param>
        /// <returns>Информация по объекту.</returns>
        // Производственная дата -> Системное время            
        public ObjectDataSlice GetObjectData(IList<int> objInners, DateTime dtFromLocal, DateTime dtToLocal)
        {
            // One dataset per calendar day, in date order.
            List<DataDataSet> dataSets = new List<DataDataSet>();
            // Both ends are inclusive: from the 1st to the 3rd gives three datasets. Each local
            // production date is converted to system time before the lookup, and a start after the
            // end gives an empty array.
            for (DateTime dt = dtFromLocal; dt <= dtToLocal; dt = dt.AddDays(1))
                dataSets.Add(_managerData53500.GetActualDataForObjects(objInners, TimeConverter.LocalHqToSystemEx(dt), 0, 0, null));
            // The slice is anchored at dtFromLocal, so dataset k belongs to dtFromLocal plus k
            // days.
            return new ObjectDataSlice(dtFromLocal, dataSets.ToArray());
        }

        #region Методы для оборудования
        /// <summary>
        /// Предоставление корневого оборудования по ссылке на синхронную зону
        /// </summary>
        /// <param name="idArea">Идентификатор синхронной зоны</param>
        /// <returns></returns>
        public IList<HeaderEquipments> GetHeaderEquipments(int? idArea, DateTime? dtTarget = null, DateTime? dtStart = null, DateTime? dtEnd = null)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, string.Format("Предоставление корневого оборудования по синхронной зоне {0}...", idArea.HasValue ? idArea.Value.ToString() : "null"));
            // Passes the target date and interval bounds straight to the model manager.
            IList<HeaderEquipments> result = _managerModel53500.GetHeaderEquipments(idArea, dtTarget, dtStart, dtEnd);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление корневого оборудования выполнено");
            return result;
        }

        public IList<HeaderEquipments> GetHeaderEquipments(int? idArea, int? idType = null, DateTime? dtStart = null, DateTime? dtEnd = null)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, string.Format("Предоставление корневого оборудования2 по синхронной зоне {0}...", idArea.HasValue ? idArea.Value.ToString() : "null"));
            // This overload filters by object type instead of a target date; everything else is
            // passed through as given.
            IList<HeaderEquipments> result = _managerModel53500.GetHeaderEquipments(idArea, idType, dtStart, dtEnd);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление корневого оборудования2 выполнено");
            return result;
        }
        #endregion
        #endregion

        #region Метаданные
        /// <summary>
        /// Предоставление описания метаданных на указанную дату
        /// </summary>
        /// <param name="dt">Дата</param>
        /// <returns>Описание метаданных</returns>
        public IGenObjectTypeCollection GetObjectTypeParams(DateTime dt, int idArea)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление описания метаданных на дату " + dt.ToString() + "...");
            // Metadata comes from the metadata adapter, not from the 53500 model manager.
            IGenObjectTypeCollection result = adapterMetadata.GetObjectTypeCollection(dt, idArea);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление описания метаданных выполнено.");
            return result;
        }

        /// <summary>
        /// Предоставление описания параметров
        /// </summary>
        /// <returns>Описание параметров</returns>
        public List<IParamDefinition> GetAllParams()
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление описания параметров...");
            // Returns whatever list the adapter builds, with no filtering here.
            List<IParamDefinition> result = adapterMetadata.GetAllParams();
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление описания параметров выполнено.");
            return result;
        }


        public ResultOperation AddVarParam(int idObjectType, int idParam, bool const_, DateTime dt1, DateTime? dt2, bool input, bool required, int? defSource, string defVal, int idSource, int order, string description, List<int> idAreas, int step, List<int> idTasks)
        {
            // The area and task lists are converted to arrays for the service call, so neither
            // list may be null.
            return serviceClient.AddVarParam(idObjectType, idParam, const_, dt1, dt2, input, required, defSource, defVal, idSource, order, description, idAreas.ToArray(), step, idTasks.ToArray());
        }

        public ResultOperation AddParam(string paramName, int paramIdValueType, string paramXmlTag)
        {
            // Parameter definitions are created only through the service; nothing is stored
            // locally.
            return serviceClient.AddParam(paramName, paramIdValueType, paramXmlTag); 
        }
        public ResultOperation DelParam(int id)
        {
            // Removes a parameter definition by id through the service.
            return serviceClient.DelParam(id); 
        }

        public ResultOperation DelVarParam(int idObjectTypeParam)
        {
            // Removes one object-type parameter binding by its id through the service.
            return serviceClient.DelVarParam(idObjectTypeParam); 
        }
        public ResultOperation EditVarParam(VarParamPropertyes[] VarReincornations)
        {
            // Sends all edited bindings to the service in one call.
            return serviceClient.EditVarParam(VarReincornations); 
        }

        public List<VarParamPropertyes> GetAllVarReincarnations(int idObjectType, string paramName, int idArea)
        {
           // Read from the metadata adapter, filtered by object type, parameter name and area.
           return adapterMetadata.GetAllVarReincarnations(idObjectType, paramName, idArea);
        }

        /// <summary>
        /// Получение актуальной версии метаданных на переданную синхронную зону.
        /// </summary>
        /// <param name="idArea"></param>
        /// <returns>Актуальная версия метаданных</returns>
        public DateTime GetVersionMetadata(int idArea)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление версии метаданных...");
            // The version is a date, taken from the model manager for the given synchronous zone.
            DateTime result = _managerModel53500.GetActualVersionMetadata(idArea);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление версии метаданных выполнено. Версия - " + result.ToString());
            return result;
        }
        #endregion

        #region MeasureModules
        /// <summary>
        /// Получение "версии" конкретного модуля
        /// </summary>
        /// <param name="module"></param>
        /// <returns>Дата модуля</returns>
        public DateTime GetVersionModule(ModesModule module)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление версии модуля " + module.ToString() + "...");

            // A module's version is the date the 53500 modules manager reports for it.
            DateTime result = _managerModules53500.GetVersionModule(module);

            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление версии модуля выполнено. Версия - " + result.ToString());
            return result;
        }

        /// <summary>
        /// Получение списка модулей на переданную дату.
        /// </summary>
        /// <param name="module"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public List<ModuleDate> GetModuleFromDate(ModesModule module, DateTime dt)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление модулей " + module.ToString() + ", на дату: " + dt.ToString() + "...");
            // Returns the module entries the modules manager finds for the given date.
            List<ModuleDate> result = _managerModules53500.GetModuleFromDate(module, dt);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставлениt модулей выполнено.");
            return result;
        }

        #endregion

        #region Metadata
        public MetadataDataSet GetMetadataByDay(DateTime dt, int idArea)
        {
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление метаданных с " + dt.ToString() + "; Идентификатор синхронной зоны:" + idArea.ToString() + "...");
            // Reads the metadata dataset for the day and zone from the 53500 metadata manager.
            MetadataDataSet result = _managerMetadata53500.GetMetadataByDay(dt, idArea);
            Logger.LogWrite(ELevel.levInformation, ETaskType.tskServiceProvider, "Предоставление метаданных с " + dt.ToString() + "по синхронной зоне:" + idArea.ToString() + " выполнено.");
            return result;
        }
        #endregion

        #region Modules
        public ModulesDataSet GetRawLocalModules(bool isLocalModules)
        {
            // isLocalModules selects which module set the service returns as a raw dataset.
            ModulesDataSet result = serviceClient.GetRawLocalModules(isLocalModules);
            return result; 
        }

        public ResultOperation UpdateRawLocalModules(ModulesDataSet modules, bool isLocalModules, bool IsIdentity = false)
        {
            // Sends the whole dataset back through the service; IsIdentity is passed through
            // unchanged.
            return serviceClient.UpdateRawLocalModules(modules, isLocalModules, IsIdentity);
        }

        public EnumValueType[] GetLocalEnumTypes()
        {
            // Local enumeration types are read from the service.
            return serviceClient.GetLocalEnumTypes();
        }
        
        public ResultOperation SetLocalEnumTypes(EnumValueType[] eTypes)
        {
            // Local enumeration types are written through the service; the service returns the
            // result.
            return serviceClient.SetLocalEnumTypes(eTypes);
        }
        #endregion
    }

    public partial class ModesAggregateApi
    {
        /// <summary>
        /// Получить список объектов, которые являются неделимыми
        /// </summary>
        /// <param name="genObjs">Исходный массив, для поиска</param>
        /// <returns></returns>
        private IList<IGenObject> GetInfrObjFlatLst(IEnumerable<IGenObject> genObjs)
        {// Групировка в случае, если на неделимый объект ссылаются 2 станции... 
            // Keeps objects that have an infrangible object, then keeps one object per infrangible
            // IdInner and flattens each kept object. For example, stations A and B pointing to
            // infrangible object 7 and station C pointing to 9 yield the flat lists of A and C
            // only.
            IGenObject[] res = genObjs
                .Where(n => !(n.GetInfrForObj() == null))
                .GroupBy(n => n.GetInfrForObj().IdInner)
                .Select(n => n.First()).SelectMany(n => n.GetFlatList()).ToArray();
            return res;
        }

    }
}

  /*
   * Exposes the aggregate API's notification events and a set of thin data services that go either
   * to a remote service client or to local fallbacks. Each public event keeps its handlers in a
   * backing field updated by a lock-free compare-and-swap loop, and a private or internal Raise
   * method calls that field, usually logging before and after. Almost every service method first
   * reads ModesAggregateApiFactory.OfflineWork. When it is true, the method returns an empty
   * array, a default object, a local result or a ResultOperation without calling the service.
   * Otherwise reads call serviceClient.GetModelData with a query tagged by a DataModelType and
   * cast the returned array, and writes pass arrays to serviceClient.SetModelData.
   */
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml.Serialization;
  using Modes.Common;
  using Modes.CSV;
  using Modes.DataAccess;
  using Modes.InterLevel;
  using Renteza.Modes.Event.Filtration;
  using Modes.Api;
  using Modes.NetAccess;
  using System.Threading;
  using System.Data.SqlClient;
  using Modes.DataAccess.News;

  namespace Modes.BusinessLogic
  {
    public partial class ModesAggregateApi :
          uInterface
        , IAggregateApi
        , IApiGateConnect
        , IApiMaket53500
        , IApiMaketOffLine
        , IApiPlan
        , IApiSchedule
        , IApiSecurity
        , IApiZVK
        , IApiBusinessProcesses
    {

        #region Общие сервисы
        #region Управляемый объект
        #region Обновяление 53500

        /// <summary>
        /// Custom accessors keep the handler list in field onData53500Modified and update it with a compare-and-swap
        /// loop, so subscribe and unsubscribe from several threads never lose a handler and need no
        /// lock. The same pattern repeats for every event in this class.
        /// </summary>
        public event EventHandler<EventRefreshData53500> OnData53500Modified
        {
            // Delegate.Combine never changes an existing invocation list; it builds a new one.
            // When oldTmp is null the result is value itself, so the first subscriber becomes the
            // whole list.
            add
            {
                // This first read is only a starting snapshot. If another thread changes the field
                // before the swap, the loop below replaces the snapshot.
                EventHandler<EventRefreshData53500> tmp = onData53500Modified;
                EventHandler<EventRefreshData53500> oldTmp;
                EventHandler<EventRefreshData53500> newTmp;

                // If another thread replaced onData53500Modified between the read and the swap, CompareExchange
                // returns that newer list; the loop then combines again onto it and retries until
                // its own snapshot is the one replaced.
                do
                {
                    oldTmp = tmp;
                    // Combine returns Delegate, so the result is cast back to the event's handler
                    // type before it is stored.
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventRefreshData53500>;
                    // The new list is written only if the field still holds oldTmp. Either way the
                    // call returns the value it found, which the loop condition compares with
                    // oldTmp.
                    tmp = System.Threading.Interlocked.CompareExchange(ref onData53500Modified, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
            // Mirrors add, but with Delegate.Remove. Removing the only handler gives null, so the
            // field returns to null and the raise method sees no subscribers.
            remove
            {
                EventHandler<EventRefreshData53500> tmp = onData53500Modified;
                EventHandler<EventRefreshData53500> oldTmp;
                EventHandler<EventRefreshData53500> newTmp;

                do
                {
                    oldTmp = tmp;
                    // If value is not subscribed, Remove returns oldTmp unchanged; the swap then
                    // writes the same reference and the loop ends after one pass.
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventRefreshData53500>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onData53500Modified, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
        }

        /// <summary>
        /// Raises with no subscribers do nothing. onData53500Modified is copied to a local first, so the check and
        /// the call are made on one snapshot.
        /// </summary>
        private void RaiseEventRefreshData53500(object sender, EventRefreshData53500 e)
        {
            var handler = onData53500Modified;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors as OnData53500Modified, here over onPlanListDataChanged.
        /// </summary>
        public event EventHandler<EventPlanDataChanged> OnPlanListDataChanged
        {
            add
            {
                EventHandler<EventPlanDataChanged> tmp = onPlanListDataChanged;
                EventHandler<EventPlanDataChanged> oldTmp;
                EventHandler<EventPlanDataChanged> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventPlanDataChanged>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onPlanListDataChanged, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
            remove
            {
                EventHandler<EventPlanDataChanged> tmp = onPlanListDataChanged;
                EventHandler<EventPlanDataChanged> oldTmp;
                EventHandler<EventPlanDataChanged> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventPlanDataChanged>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onPlanListDataChanged, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
        }

        /// <summary>
        /// Converts the incoming MEventPG into the public EventPlanDataChanged, and only when at
        /// least one handler is attached, so nothing is built or logged with no subscribers.
        /// </summary>
        private void RaisePlanListDataChanged(MEventPG evtPG)
        {
            if (onPlanListDataChanged != null)
            {
                // Copies five values from evtPG in constructor order: Type, Day, Version, idGate
                // and clientId.
                EventPlanDataChanged evt = new EventPlanDataChanged(evtPG.Type, evtPG.Day, evtPG.Version, evtPG.idGate, evtPG.clientId);
                
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Генерируем событие получения ПГ...");
                // Handlers receive a null sender, unlike the other raise methods, which pass on
                // the sender they were given.
                onPlanListDataChanged(null, evt);
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Сгенерировали событие");
            }
            
        }

        public event EventHandler<EventRefreshJournalMaket53500> OnMaketJournal53500Modified
        {
            add
            {
                EventHandler<EventRefreshJournalMaket53500> tmp = onMaketJournal53500Modified;
                EventHandler<EventRefreshJournalMaket53500> oldTmp;
                EventHandler<EventRefreshJournalMaket53500> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventRefreshJournalMaket53500>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onMaketJournal53500Modified, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
            remove
            {
                EventHandler<EventRefreshJournalMaket53500> tmp = onMaketJournal53500Modified;
                EventHandler<EventRefreshJournalMaket53500> oldTmp;
                EventHandler<EventRefreshJournalMaket53500> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventRefreshJournalMaket53500>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onMaketJournal53500Modified, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
        }

        /// <summary>
        /// Builds and logs a list of the affected maket ids, then calls the handlers. Nothing is
        /// logged when no handler is attached.
        /// </summary>
        private void RaiseEventRefreshJournalMaket53500(object sender, EventRefreshJournalMaket53500 e)
        {
            if (onMaketJournal53500Modified != null)
            {
                string message = "Генерация события по факту обновления макетов : '";
                // Each id is appended followed by a semicolon. For ids A and B the message ends
                // with ": 'A;B;".
                foreach(Guid id in e.makets)
                    message = string.Format("{0}{1};", message, id);
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, message);
                
                // The "done" log line after the call is written only after every handler returns.
                // An exception from a handler propagates out of this method and skips that line.
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Генерируем событие...");
                onMaketJournal53500Modified(sender, e);
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Сгенерировали событие");
            }

           
        }
		
		#endregion Обновяление 53500

		#region Обновление НСИ

        /// <summary>
        /// Same compare-and-swap accessors as OnData53500Modified, here over onUpdateNsi.
        /// </summary>
        public event EventHandler<EventUpdateNsi> OnUpdateNsi
		{
			add
			{
                EventHandler<EventUpdateNsi> tmp = onUpdateNsi;
                EventHandler<EventUpdateNsi> oldTmp;
                EventHandler<EventUpdateNsi> newTmp;

				do
				{
                    oldTmp = tmp;
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventUpdateNsi>;
					tmp = System.Threading.Interlocked.CompareExchange(ref onUpdateNsi, newTmp, oldTmp);
				} while (!ReferenceEquals(tmp, oldTmp));
			}
			remove
			{
                EventHandler<EventUpdateNsi> tmp = onUpdateNsi;
                EventHandler<EventUpdateNsi> oldTmp;
                EventHandler<EventUpdateNsi> newTmp;

				do
				{
                    oldTmp = tmp;
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventUpdateNsi>;
					tmp = System.Threading.Interlocked.CompareExchange(ref onUpdateNsi, newTmp, oldTmp);
				} while (!ReferenceEquals(tmp, oldTmp));
			}
		}

        /// <summary>
        /// Logs under ETaskType.ReceiveV_53500, then invokes onUpdateNsi with the given sender.
        /// Both log lines are skipped entirely when nobody is subscribed.
        /// </summary>
        private void RaiseEventUpdateNSI(object sender, EventUpdateNsi e)
		{
            if (onUpdateNsi != null)
			{
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Генерация события по факту обновления НСИ Системы...");
                onUpdateNsi(sender, e);
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Генерация события по факту обновления НСИ Системы выполнено");
			}
		}

		#endregion

        #region Обновление слоев

        /// <summary>
        /// Same compare-and-swap accessors as OnData53500Modified, here over onUpdateLayers.
        /// </summary>
        public event EventHandler<EventUpdateLayers> OnUpdateLayers
        {
            add
            {
                EventHandler<EventUpdateLayers> tmp = onUpdateLayers;
                EventHandler<EventUpdateLayers> oldTmp;
                EventHandler<EventUpdateLayers> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventUpdateLayers>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onUpdateLayers, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
            remove
            {
                EventHandler<EventUpdateLayers> tmp = onUpdateLayers;
                EventHandler<EventUpdateLayers> oldTmp;
                EventHandler<EventUpdateLayers> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventUpdateLayers>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onUpdateLayers, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
        }

        /// <summary>
        /// Same shape as RaiseEventUpdateNSI: log, call onUpdateLayers with the caller's sender,
        /// log again, all only when a handler is attached.
        /// </summary>
        private void RaiseEventUpdateLayers(object sender, EventUpdateLayers e)
        {
            if (onUpdateLayers != null)
            {
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Генерация события по факту обновления слоев Системы...");
                onUpdateLayers(sender, e);
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Генерация события по факту обновления слоев Системы выполнено");
            }
        }

        #endregion

        #region Смена статуса подключения

        /// <summary>
        /// Same compare-and-swap accessors as OnData53500Modified, here over onConnectionChange.
        /// </summary>
        public event EventHandler<EventConnection> OnConnectionChange
        {
            add
            {
                EventHandler<EventConnection> tmp = onConnectionChange;
                EventHandler<EventConnection> oldTmp;
                EventHandler<EventConnection> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventConnection>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onConnectionChange, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
            remove
            {
                EventHandler<EventConnection> tmp = onConnectionChange;
                EventHandler<EventConnection> oldTmp;
                EventHandler<EventConnection> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventConnection>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onConnectionChange, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
        }

        /// <summary>
        /// Internal, so other classes in the assembly can signal a connection change. After the
        /// handlers run, it resets the factory's IsInitialized flag.
        /// </summary>
        internal void RaiseConnectionChange(object sender, EventConnection e)
        {
            if (onConnectionChange != null)
            {
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Генерация события по факту изменения статуса подключения...");
                onConnectionChange(sender, e);
                Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Генерация события по факту изменения статуса подключения выполнено");
            }
			// Runs outside the null check, so IsInitialized is cleared even when no handler is
			// subscribed. If a handler throws, the exception leaves the method before this line.
			ModesAggregateApiFactory.IsInitialized = false;
        }

        #endregion

        #region ПРАВА ПОЛЬЗОВАТЕЛЯ ИЗМЕНИЛИСЬ

        /// <summary>
        /// The backing field is spelled onUserRightChange while the event and its args type use
        /// "Rigth". Both spellings must be kept as they are, since other code refers to them.
        /// </summary>
        public event EventHandler<EventUserRigthChange> OnUserRigthChange
        {
            add
            {
                EventHandler<EventUserRigthChange> tmp = onUserRightChange;
                EventHandler<EventUserRigthChange> oldTmp;
                EventHandler<EventUserRigthChange> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventUserRigthChange>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onUserRightChange, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
            remove
            {
                EventHandler<EventUserRigthChange> tmp = onUserRightChange;
                EventHandler<EventUserRigthChange> oldTmp;
                EventHandler<EventUserRigthChange> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventUserRigthChange>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onUserRightChange, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
        }

        /// <summary>
        /// The only work is a plain call to onUserRightChange when it is non-null, with no logging.
        /// </summary>
        private void RaiseEventUserRigthChange(object sender, EventUserRigthChange e)
        {
            if (onUserRightChange != null)
                onUserRightChange(sender, e);
        }

        #endregion ПРАВА ПОЛЬЗОВАТЕЛЯ ИЗМЕНИЛИСЬ

        #region ПЕРЕКЛЮЧЕНИЕ СЛОЕВ

        /// <summary>
        /// The event's handlers receive EventNotifyGateClosing arguments, stored through the same
        /// compare-and-swap accessors over onLayerNotify.
        /// </summary>
        public event EventHandler<EventNotifyGateClosing> OnLayerNotify
        {
            add
            {
                EventHandler<EventNotifyGateClosing> tmp = onLayerNotify;
                EventHandler<EventNotifyGateClosing> oldTmp;
                EventHandler<EventNotifyGateClosing> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventNotifyGateClosing>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onLayerNotify, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
            remove
            {
                EventHandler<EventNotifyGateClosing> tmp = onLayerNotify;
                EventHandler<EventNotifyGateClosing> oldTmp;
                EventHandler<EventNotifyGateClosing> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventNotifyGateClosing>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onLayerNotify, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
        }

        /// <summary>
        /// Calls onLayerNotify with the caller's sender and arguments when it is non-null, without
        /// logging.
        /// </summary>
        private void RaiseEventLayerNotify(object sender, EventNotifyGateClosing e)
        {
            if (onLayerNotify != null)
                onLayerNotify(sender, e);
        }
        #endregion

        #endregion Управляемый объект

        #endregion Общие сервисы

        #region Интерфейс IApiMaketOffLine реализация методов

        /// <summary>
        /// Same compare-and-swap accessors as OnData53500Modified, here over
        /// onMaketJournalOffLineModified.
        /// </summary>
        public event EventHandler<EventRefreshJournalMaketOffLine> OnMaketJournalOffLineModified
        {
            add
            {
                EventHandler<EventRefreshJournalMaketOffLine> tmp = onMaketJournalOffLineModified;
                EventHandler<EventRefreshJournalMaketOffLine> oldTmp;
                EventHandler<EventRefreshJournalMaketOffLine> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Combine(oldTmp, value) as EventHandler<EventRefreshJournalMaketOffLine>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onMaketJournalOffLineModified, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
            remove
            {
                EventHandler<EventRefreshJournalMaketOffLine> tmp = onMaketJournalOffLineModified;
                EventHandler<EventRefreshJournalMaketOffLine> oldTmp;
                EventHandler<EventRefreshJournalMaketOffLine> newTmp;

                do
                {
                    oldTmp = tmp;
                    newTmp = Delegate.Remove(oldTmp, value) as EventHandler<EventRefreshJournalMaketOffLine>;
                    tmp = System.Threading.Interlocked.CompareExchange(ref onMaketJournalOffLineModified, newTmp, oldTmp);
                } while (!ReferenceEquals(tmp, oldTmp));
            }
        }

        /// <summary>
        /// Calls onMaketJournalOffLineModified directly, without logging, when at least one handler
        /// is attached.
        /// </summary>
        private void RaiseEventRefreshJournalMaketOffLine(object sender, EventRefreshJournalMaketOffLine e)
        {
            if (onMaketJournalOffLineModified != null)
            {
                onMaketJournalOffLineModified(sender, e);
            }
        }

        #endregion Интерфейс IApiMaketOffLine реализация методов

        #region Интерфейс IApiEvents реализация методов

        /// <summary>
        /// Passes straight through to ManagerEvent.GetEventsModel. Unlike most methods here, it
        /// does not check OfflineWork.
        /// </summary>
        public CatDescription[] GetEventsModel()
        {
            return ManagerEvent.GetEventsModel();
        }

        /// <summary>
        /// Online, it returns the collection held by adapterEvents. Offline, it returns a newly
        /// constructed EventCategoryCollecton on each call, so callers never share that offline
        /// instance.
        /// </summary>
        public IEventCategoryCollecton GetEventsDefinition()
        {
            Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Предоставление коллекции категорий...");
            IEventCategoryCollecton ret = null;
            if (ModesAggregateApiFactory.OfflineWork == false)
            {
                ret = adapterEvents.EventCategoryCollection;
            }
            else
            {
                ret = new EventCategoryCollecton();
            }
            Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Предоставление коллекции категорий выполнено.");
            return ret;
        }

        /// <summary>
        /// Has no offline branch and always asks adapterEvents. The logged range uses
        /// DateTime.ToString, so its format follows the current culture.
        /// </summary>
        public List<MEvent> GetEventsByFilter(int[] idsEvent, EventRequestType reuestType, DateTime dtFrom, DateTime dtTo)
        {
            Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Предоставление списка событий от " + dtFrom.ToString() + " до " + dtTo.ToString() + " с учетом фильтра...");
            List<MEvent> ret = adapterEvents.GetEventsByFilter(idsEvent, reuestType, dtFrom, dtTo);
            Logger.LogWrite(ELevel.INFORM, ETaskType.ReceiveV_53500, "Предоставление списка событий выполнено.");
            
            return ret;
        }

        /// <summary>
        /// Chooses where a new event goes. Offline, it is always handed to the local
        /// _serviceClient_OnServiceEvent handler. Online with BlockReciveError set, only the ids
        /// listed below go locally. Everything else is sent to _serviceClient. For example, id 955
        /// with BlockReciveError true stays local, while id 956 is sent on.
        /// </summary>
        public void GenerateEvent(MEvent newEvent)
        {
            /// Проверка на оффлайн режим
            if (ModesAggregateApiFactory.OfflineWork == true)
            {
                // Генерация события
                _serviceClient_OnServiceEvent(null, newEvent);
                // The early return keeps an offline event from also reaching
                // _serviceClient.GenerateEvent.
                return;
            }
            
            else if (ModesAggregateApiFactory.BlockReciveError == true)
            {
                // Any id not listed falls out of the switch and reaches the remote call below. The
                // offline check above takes priority over this list.
                switch (newEvent.Id)
                {
                    case 855:
                    case 864:
                    case 955:
                    case 960:
                    case 1202:
                    case 1205:
                    case 1209:
                        _serviceClient_OnServiceEvent(null, newEvent);
                        return;
                }
            }
            // Reached online either when BlockReciveError is false or when the id is not in the
            // list above.
            _serviceClient.GenerateEvent(newEvent);
        }

        #endregion Интерфейс IApiEvents реализация методов
        
        #region Методы IApiSecurity

        /// <summary>
        /// Never returns null. Offline, or when the service returns null or an empty array, the
        /// result is an empty EventFilter array.
        /// </summary>
        public Modes.Common.EventFilter[] GetEventFilters()
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new Modes.Common.EventFilter[] { };
            var eventFilters = serviceClient.GetModelData(new DataQuery() { ModelType = DataModelType.EventFilter });
            if (eventFilters == null || eventFilters.Length == 0)
                return new Modes.Common.EventFilter[] { };
            // LINQ Cast throws InvalidCastException if any returned element is not an EventFilter.
            return eventFilters.Cast<Modes.Common.EventFilter>().ToArray();
        }
        
        /// <summary>
        /// Offline, this setter reports Completed = true without sending anything, while the export
        /// and mapping setters below report Completed = false with a message.
        /// </summary>
        public ResultOperation SetEventFilters(Modes.Common.EventFilter[] filters)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ResultOperation() { Completed = true };
            return serviceClient.SetModelData(filters);
        }

        #endregion Методы IApiSecurity

        #region Методы IApiExport
        
        /// <summary>
        ///  Запрос на формирование экспорта
        /// </summary>
        /// <param name="date"></param>
        /// <param name="exportType"></param>
        public ResultOperation ExportDataToCK(DateTime date, ExportToCKDataType exportType, string ClientId, int[] Types)
        {
            // Offline, it returns a failed ResultOperation whose message says the client works in
            // offline mode, and no export request is sent.
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ResultOperation() { Completed = false, CompletedMessage = "Клиент работает в автономном режиме" };
            return serviceClient.ExportDataToCK(date, exportType, ClientId, Types);
        }

        /// <summary>
        /// Сохранение параметров объектов, необходимые для маппинга при экспорте в ЦКТМ
        /// </summary>
        /// <param name="Params">Параметры отображения</param>
        public ResultOperation SetExportObjectMapping(Modes.Common.ExportObjectMapping[] Params)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ResultOperation() { Completed = false, CompletedMessage = "Клиент работает в автономном режиме" };
            // The mapping array is passed as is to SetModelData.
            return serviceClient.SetModelData(Params);
        }

        /// <summary>
        /// Сохранение параметров объектов, необходимые для маппинга при экспорте в ЦКТМ
        /// </summary>
        /// <param name="Params">Параметры отображения</param>
        public ResultOperation SetExportParamMapping(Modes.Common.ExportParamMapping[] Params)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ResultOperation() { Completed = false, CompletedMessage = "Клиент работает в автономном режиме" };
            // ToArray copies the array before sending. A null Params throws ArgumentNullException
            // from LINQ rather than reaching the service.
            return serviceClient.SetModelData(Params.ToArray());
        }

        /// <summary>
        /// Сохранение шаблона.
        /// </summary>
        /// <param name="Templates">Шаблон</param>
        public ResultOperation SetExportTemplates(CSVTemplate[] Templates)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ResultOperation() { Completed = false, CompletedMessage = "Клиент работает в автономном режиме" };
            return serviceClient.SetModelData(Templates);
        }

        /// <summary>
        /// Follows the read pattern: empty array offline or when nothing comes back, otherwise each
        /// element cast to ExportObjectMapping.
        /// </summary>
        public ExportObjectMapping[] GetExportObjectMapping()
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ExportObjectMapping[] { };
            var models = serviceClient.GetModelData(new DataQuery() { ModelType = DataModelType.ExportObjectMapping });
            if (models == null || models.Length == 0)
                return new ExportObjectMapping[] { };
            return models.Cast<ExportObjectMapping>().ToArray();
        }

        /// <summary>
        /// Same read pattern as GetExportObjectMapping, with model type ExportParamMapping.
        /// </summary>
        public ExportParamMapping[] GetExportParamMapping()
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ExportParamMapping[] { };
            var models = serviceClient.GetModelData(new DataQuery() { ModelType = DataModelType.ExportParamMapping });
            if (models == null || models.Length == 0)
                return new ExportParamMapping[] { };
            return models.Cast<ExportParamMapping>().ToArray();
        }

        public CSVTemplate[] GetExportTemplates(int[] Ids)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new CSVTemplate[] { };
            // The requested Ids are passed in a DataQueryIds, so the service filters them; the
            // client does not.
            var models = serviceClient.GetModelData(new DataQueryIds() { ModelType = DataModelType.Templates, Ids = Ids });
            if (models == null || models.Length == 0)
                return new CSVTemplate[] { };
            return models.Cast<CSVTemplate>().ToArray();
        }

        #endregion Методы IApiExport

        #region Методы IApiNSI

        /// <summary>
        /// Получить список параметров для обеспечения межуровневого обмена (какие параметры куда кидать).
        /// </summary>
        public InterLevelAbonent[] GetInterLevelAbonents()
        {
            // Empty array offline or when the service returns nothing, otherwise each element cast
            // to InterLevelAbonent.
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new InterLevelAbonent[] { };
            var models = serviceClient.GetModelData(new DataQuery() { ModelType = DataModelType.InterlevelAbonent });
            if (models == null || models.Length == 0)
                return new InterLevelAbonent[] { };
            return models.Cast<InterLevelAbonent>().ToArray();
        }

        /// <summary>
        /// Сохранение параметров, необходимых для межуровневого обмена(Монитор)
        /// </summary>
        public ResultOperation SetInterLevelAbonents(InterLevelAbonent[] Params)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ResultOperation() { Completed = false, CompletedMessage = "Клиент работает в автономном режиме" };
            // The Cast over an InterLevelAbonent array changes no types; with ToArray it only
            // yields a copy to send.
            return serviceClient.SetModelData(Params.Cast<InterLevelAbonent>().ToArray());
        }

        /// <summary>
        /// Looks up originals by id. The two flags travel as ParamA (withData) and ParamB
        /// (withCorrespondents) of the query.
        /// </summary>
        public OriginalData[] GetОriginals(int[] ids, bool withData,  bool withCorrespondents)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new OriginalData[] { };
            var models = serviceClient.GetModelData(new DataQueryIds() {Ids = ids, ParamA = withData, ParamB = withCorrespondents , ModelType = DataModelType.Original});
            if (models == null || models.Length == 0)
                return new OriginalData[] { };
            return models.Cast<OriginalData>().ToArray();
        }

        /// <summary>
        /// Same as the id overload but filtered by date. The nullable bounds are passed through
        /// unchanged, so null is left for the service to interpret.
        /// </summary>
        public OriginalData[] GetОriginals(DateTime? from, DateTime? to, bool withData, bool withCorrespondents)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new OriginalData[] { };
            var models = serviceClient.GetModelData(new DataQueryDate() {From = from, To = to, ParamA = withData, ParamB = withCorrespondents, ModelType = DataModelType.Original});
            if (models == null || models.Length == 0)
                return new OriginalData[] { };
            return models.Cast<OriginalData>().ToArray();
        }
        #endregion Методы IApiNSI

        #region Методы IApiSchedule

        /// <summary>
        /// Returns a single schedule object. Offline, or when nothing is returned, it is a newly
        /// constructed default CKExportShedule.
        /// </summary>
        public Modes.Common.CKExportShedule GetCKExportShedule()
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new Modes.Common.CKExportShedule();
            var models = serviceClient.GetModelData(new DataQuery() { ModelType = DataModelType.CKExportShedule });
            if (models == null || models.Length == 0)
                return new Modes.Common.CKExportShedule();
            // Only the first returned element is used. Because of `as`, the result is null if that
            // element is not a CKExportShedule.
            return models[0] as Modes.Common.CKExportShedule;
        }

        public Modes.Common.ResultOperation SetCKExportShedule(Modes.Common.CKExportShedule shedule)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new ResultOperation() { Completed = false, CompletedMessage = "Клиент работает в автономном режиме" };
            // The single schedule is wrapped in a one-element array, because SetModelData takes
            // arrays.
            return serviceClient.SetModelData(new Modes.Common.CKExportShedule[] { shedule });
        }
        #endregion Методы IApiSchedule

        #region Реализация интерфейса IApiNews

        /// <summary>
        /// Получить список новостей
        /// </summary>
        public Modes.Common.News[] GetNews(DateTime dtFrom, DateTime? dtTo)
        {
            // Offline, news comes from the local _managerNews for the login in UserInfoRoles
            // instead of an empty array.
            if (ModesAggregateApiFactory.OfflineWork == true)
                return _managerNews.GetNewsByUser(UserInfoRoles.Login, dtFrom, dtTo).Cast<Modes.Common.News>().ToArray();

            // The online query carries only the model type and the date range; no login is passed.
            var models = serviceClient.GetModelData(new DataQueryDate() { ModelType = DataModelType.News, From = dtFrom, To = dtTo });
            if (models == null || models.Length == 0)
                return new Modes.Common.News[] { };
            return models.Cast<Modes.Common.News>().ToArray();
        }

        /// <summary>
        /// Получить список последних версий новостей для пользователя
        /// </summary>
        public Modes.Common.NewsVersion[] GetNewsVersions(string clientId)
        {
            // Offline, the latest versions come from _managerNews for both UserInfoRoles.Login and
            // clientId.
            if (ModesAggregateApiFactory.OfflineWork == true)
                return _managerNews.GetNewsVersionsByLogin(UserInfoRoles.Login, clientId).Cast<Modes.Common.NewsVersion>().ToArray();

            // Online, only clientId is sent, as the Param of a DataQueryString. An empty or null
            // result becomes an empty array.
            var models = serviceClient.GetModelData(new DataQueryString() { ModelType = DataModelType.GetLastNewsVersion, Param = clientId });
            if (models == null || models.Length == 0)
                return new Modes.Common.NewsVersion[] { };
            return models.Cast<Modes.Common.NewsVersion>().ToArray();
        }

        #endregion Реализация интерфейса IApiNews
    }
  }

/*
 * Exposes one API object over the MODES server connection or a local store, choosing between them
 * by the dataSource field or the factory's OfflineWork switch. Constructors and ReInitialize take
 * a set of managers and adapters, and the layer, options and maintenance queries delegate to them
 * or to the service client. Service events arrive through _serviceClient_OnServiceEvent, which
 * clears adapter caches, sets the Sync flags, raises typed events and then forwards every event to
 * OnServiceEvent subscribers. User roles and dispatch-centre info are cached lazily and cleared on
 * reinitialisation or on an offline rights change.
 */
using System;
using System.Collections;
using System.Linq;
using Modes.DataAccess;
using Modes.Api;
using Modes.MaintainDB;
using Modes.DataAccess.News;
using Modes.DataAccess.GraphInitialization;
using Modes.NetAccess;
using Modes.MdModules;
using Modes.Common;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;
using System.Threading;

namespace Modes.BusinessLogic {
	public partial class ModesAggregateApi : uInterface, IAggregateApi, IApiGateConnect, IApiMaket53500, IApiMaketOffLine, IApiPlan, IApiSchedule, IApiSecurity, IApiZVK, IApiBusinessProcesses {

		/// <summary>
		/// Cached dispatch-centre info. GetLocalCCInfo fills it on first use, and ReInitialize or
		/// an offline rights-change event sets it back to null so the next call reloads it.
		/// </summary>
		private LocalCCInfo localCCInfo;
		private DataSource dataSource;
		#region Private fields
		internal IServiceClient _serviceClient;
		private IManagerEquipment _managerEquipments53500;
		private IManagerModel _managerModel53500;
		private IManagerMetadata _managerMetadata53500;
		private IManagerModules _managerModules53500;
		private IManagerModules _managerModules53500Local;
		private AdapterOptions adapterOptions;
		private AdapterPlan _adapterPlans;
		private IManagerOptions _managerOptions;
		private AdapterSdc _adapterSdc;
		private AdapterModules _modulesAdapter53500, _modulesAdapter53500Local;
		private ManagerGI _managerGI;
		private AdapterMetadata adapterMetadata;
		private IManagerModel _managerModelOffLine;
		private AdapterEvents adapterEvents;
		private ManagerNews _managerNews;
		private GateWayManagerCe _managerGW;
		private AdapterImportSO _adapterImportSO;
		private ManagerBack53500Ce _managerBack;
		private IManagerMaketList _managerMaketList53500;
		private IManagerData _managerData53500;
		private ModesApi.PowerPlans.PowerSettingPlansSubsystem m_powerPlansSubsystem;
		private AdapterSchedule _adapterSchedule;
		private System.Threading.Thread CESyncThread;
		/// <summary>
		/// Set to true only by the full constructor when the source is DataSource.all.
		/// </summary>
		private bool synchronizeCache;
		#endregion

		/// <summary>
		/// Lock object paired with the timer and the per-equipment date map below.
		/// </summary>
		private object lockerEquipments53500 = new object();
		/// <summary>
		/// Ticks every 60 seconds into lockerEquipments53500Timer_Elapsed, but only when the
		/// factory is not in offline mode.
		/// </summary>
		private System.Timers.Timer lockerEquipments53500Timer = new System.Timers.Timer();

		private Dictionary<int, List<DateTime>> lstLockEquipments53500 = new Dictionary<int, List<DateTime>>();

		/// <summary>
		/// These flags start true, ReInitialize sets them all back to true, and each service event
		/// category sets its own flag to true. SyncUsers is the exception and may be set to false.
		/// </summary>
		private bool SyncNSI = true;
		private bool SyncData = true;
		private bool SyncMaket = true;
		private bool SyncGate = true;
		private bool SyncUsers = true;
		private bool PrepareCash = true;

		/// <summary>
		/// Инициализация 
		/// </summary>
		internal ModesAggregateApi(DataSource dataSource,
			IManagerModel managerModel53500, IManagerMaketList managerMaketList53500,
			IManagerData managerData53500, AdapterOptions adapterOptions, AdapterPlan adapterPlans, IManagerEquipment managerEquipments53500,
			IManagerMetadata managerMetadata53500, AdapterEvents adapterEvents, AdapterModules modulesAdapter53500, AdapterModules modulesAdapter53500Local,
			IManagerOptions managerOptions, IManagerModules managerModules53500, IManagerModules managerModules53500Local, AdapterSchedule adapterSchedule,
			IManagerModel managerModelOffLine, AdapterImportSO adapterImportSO, ManagerNews managerNews, Modes.DataAccess.GraphInitialization.ManagerGI managerGI, AdapterSdc adapterSdc
			, GateWayManagerCe managerGW, ManagerBack53500Ce managerBack
			) {
				// Every dependency is stored as given. _serviceClient is read from
				// managerModel53500, so that argument must not be null even for offline use, or
				// the constructor throws NullReferenceException.
				_managerBack = managerBack;
			_managerGW = managerGW;
			_adapterSdc = adapterSdc;
			_adapterImportSO = adapterImportSO;
			_managerModel53500 = managerModel53500;
			_serviceClient = managerModel53500.ServiceClient;

			_managerMaketList53500 = managerMaketList53500;
			_managerData53500 = managerData53500;
			this.adapterOptions = adapterOptions;
			_adapterPlans = adapterPlans;
			_managerEquipments53500 = managerEquipments53500;
			_managerMetadata53500 = managerMetadata53500;
			this.adapterEvents = adapterEvents;
			_modulesAdapter53500 = modulesAdapter53500;
			_modulesAdapter53500Local = modulesAdapter53500Local;
			_managerOptions = managerOptions;
			_managerModules53500 = managerModules53500;
			_managerModules53500Local = managerModules53500Local;
			this.dataSource = dataSource;
						_adapterSchedule = adapterSchedule;
			_managerNews = managerNews;
			_managerGI = managerGI;
			adapterMetadata = new AdapterMetadata(managerMetadata53500);
			_managerModelOffLine = managerModelOffLine;
			// Subscribes only when a client exists. Disconnect later removes these handlers before
			// closing.
			if (_serviceClient != null) {
				_serviceClient.OnServiceEvent += _serviceClient_OnServiceEvent;
				_serviceClient.OnClose += _serviceClient_OnClose;
			}
			if (!ModesAggregateApiFactory.OfflineWork) {
				lockerEquipments53500Timer.Elapsed += new System.Timers.ElapsedEventHandler(lockerEquipments53500Timer_Elapsed);
				lockerEquipments53500Timer.Interval = 60 * 1000;
				lockerEquipments53500Timer.Start();
			}
			if (dataSource == DataSource.all) { //Если мы подключаемся по TCP, событие синхронизации срабатывает при подключении
				synchronizeCache = true;
			}
				
		}

		/// <summary>
		/// Переинициализация
		/// </summary>
		internal void ReInitialize(
			DataSource dataSource, IManagerModel managerModel53500, IManagerMaketList managerMaketList53500,
			IManagerData managerData53500, AdapterOptions adapterOptions, AdapterPlan adapterPlans,
			IManagerEquipment managerEquipments53500, IManagerMetadata managerMetadata53500, AdapterEvents adapterEvents,
			AdapterModules modulesAdapter53500, AdapterModules modulesAdapter53500Local,
			IManagerOptions managerOptions, IManagerModules managerModules53500, IManagerModules managerModules53500Local,
			AdapterSchedule adapterSchedule, IManagerModel managerModelOffLine,
			AdapterImportSO adapterImportSO, ManagerNews managerNews, ManagerGI managerGI, AdapterSdc adapterSdc
			, GateWayManagerCe managerGW, ManagerBack53500Ce managerBack
			) {	
			 // Swaps in a new set of dependencies on the same object, so existing subscribers to
			 // this object's events stay attached.
			 _managerGW = managerGW;
			_managerBack = managerBack;
			_adapterImportSO = adapterImportSO;
			_managerModel53500 = managerModel53500;
			_serviceClient = managerModel53500.ServiceClient;

			_managerMaketList53500 = managerMaketList53500;
			_managerData53500 = managerData53500;
			this.adapterOptions = adapterOptions;
			_adapterPlans = adapterPlans;
			_managerEquipments53500 = managerEquipments53500;
			_managerMetadata53500 = managerMetadata53500;
			this.adapterEvents = adapterEvents;
			_modulesAdapter53500 = modulesAdapter53500;
			_modulesAdapter53500Local = modulesAdapter53500Local;
			_managerOptions = managerOptions;
			_managerModules53500 = managerModules53500;
			_managerModules53500Local = managerModules53500Local;
			this.dataSource = dataSource;
			_adapterSchedule = adapterSchedule;
			_managerNews = managerNews;
			_managerGI = managerGI;
			_adapterSdc = adapterSdc;
			adapterMetadata = new AdapterMetadata(managerMetadata53500);
			_managerModelOffLine = managerModelOffLine;
			// Clears both lazy caches so that UserInfoRoles and GetLocalCCInfo reload from the new
			// sources instead of returning data from the previous connection.
			userInfoRoles = null; localCCInfo = null;
			if (_serviceClient != null) {
				_serviceClient.OnServiceEvent += _serviceClient_OnServiceEvent;
				_serviceClient.OnClose += _serviceClient_OnClose;
			}
			// As in the constructor the timer runs only online; its one Elapsed handler is attached again.
			lockerEquipments53500Timer.Elapsed -= new System.Timers.ElapsedEventHandler(lockerEquipments53500Timer_Elapsed);
			lockerEquipments53500Timer.Stop();
			if (!ModesAggregateApiFactory.OfflineWork) {
				lockerEquipments53500Timer.Elapsed += new System.Timers.ElapsedEventHandler(lockerEquipments53500Timer_Elapsed);
				lockerEquipments53500Timer.Interval = 60 * 1000;
				lockerEquipments53500Timer.Start();
			}
			// Marks every category as needing synchronisation, as on first start.
			SyncNSI = SyncData = SyncMaket = SyncGate = SyncUsers = PrepareCash = true;
		}

		/// <summary>
		/// Конструктор для работы с авторизацией пользователя
		/// </summary>
		/// <param name="managerModel53500">Модель сервера в ОДУ</param>
		/// <param name="managerMaketList53500">Магнит списка заявок в ОДУ</param>
		/// <param name="managerData53500">Менеджер данных в ОДУ</param>
		/// <param name="managerOptions">Менеджер настроек в ОДУ</param>
		/// <param name="adapterOptions">Адаптер настроек</param>
		internal ModesAggregateApi(IManagerData managerData53500, IManagerModel managerModel53500, IManagerMaketList managerMaketList53500,
			AdapterModules modulesAdapter53500, AdapterModules modulesAdapter53500Local, IManagerOptions managerOptions, AdapterOptions adapterOptions, AdapterSdc adapterSdc) {
			// Lightweight variant that assigns only the listed dependencies. The source is forced
			// to local, no service events are subscribed and no timer starts. Any other reference
			// field stays null, so members that use those fields are not usable on an instance
			// built this way.
			_managerData53500 = managerData53500;
			_managerModel53500 = managerModel53500;
			_managerMaketList53500 = managerMaketList53500;
			_modulesAdapter53500 = modulesAdapter53500;
			_modulesAdapter53500Local = modulesAdapter53500Local;
			_managerOptions = managerOptions;
			this.adapterOptions = adapterOptions;
			dataSource = DataSource.local;
			_adapterSdc = adapterSdc;
		}

		#region Adapters
		/// <summary>
		/// Адаптер для работы с настройками
		/// </summary>
		/// <returns></returns>
		public AdapterOptions GetAdapterOptions {
			get { return adapterOptions; }
		}

		/// <summary>
		/// Адаптер для работы с модулями - загрузка, выгрузка, обновление
		/// </summary>
		/// <returns></returns>
		public AdapterModules GetModulesAdapter {
			get { return _modulesAdapter53500; }
		}
		/// <summary>
		/// Адаптер для работы с модулями - загрузка, выгрузка, обновление
		/// </summary>
		/// <returns></returns>
		public AdapterModules GetModulesAdapterLocal {
			get { return _modulesAdapter53500Local; }
		}

		public ManagerGI GetManagerGI {
			get { return _managerGI; }
		}

		public IServiceClient serviceClient {
			get { return _serviceClient; }
		}

		/// <summary>
		/// Falls back to a fixed offline label when no service client exists, for example after
		/// Disconnect or when built offline.
		/// </summary>
		public string ServerName {
			get {
				string name = null;
				if (_serviceClient != null) {
					name = _serviceClient.ServerName;
				} else {
					name = "Автономная работа";
				}
				return name;
			}
		}


		private ModesUserInfo userInfoRoles;
		/// <summary>
		/// Lazily loads the roles and keeps them. A local source reads them from the local cache
		/// for the factory's ReUserLogin and disposes the cache right away. Otherwise they come
		/// from the service client. With no client and a non-local source the result stays null,
		/// and the next read tries again.
		/// </summary>
		public ModesUserInfo UserInfoRoles {
			get {
				if (userInfoRoles != null) {
					return userInfoRoles;
				}
				if (dataSource == DataSource.local) {
					using (ManagerLocalCash managerLocalCash = new ManagerLocalCash()) {
						userInfoRoles = managerLocalCash.GetUserInfo(ModesAggregateApiFactory.ReUserLogin);
					}
				}
				else if (serviceClient != null) {
					userInfoRoles = serviceClient.UserInfoRoles;
				}
				return userInfoRoles;
			}
		}
		#endregion

		/// <summary>
		/// Offline this returns an empty list without running checks. Online the work goes to an
		/// AdapterMaketsAnalitic built from the factory's current APIs.
		/// </summary>
		public IList<CheckResult> CheckObjectDataByZVK(IGenObject genObj, IZVKHeader zvk, IList<IZVKParamsMapItem> zvkParamMap) {
			if (ModesAggregateApiFactory.OfflineWork) {
				return new List<CheckResult>();
			}
			List<CheckResult> res = new List<CheckResult>();
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, string.Format("Предоставление результата проверки заявок по объектам..."));
			AdapterMaketsAnalitic adapter = new AdapterMaketsAnalitic(ModesAggregateApiFactory.GetAggregateApi(), ModesAggregateApiFactory.GetApiMaket53500());
			try {
				res = adapter.CheckObjectDataByZVK(genObj, zvk, zvkParamMap);
			}
			catch (Exception ex) {
				if ((genObj != null)) {
					if ((genObj.VarParams.Count > 0)) {
						res.Add(new CheckResult("Проверка заявок: " + ex.ToString(), 117, 0, genObj, genObj.VarParams.First(), CheckResultType.Error, false));
					}
				}
			}
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, string.Format("Предоставление результата проверки заявок по объектам"));
			return res;
		}

		public IList<ModesLayer> GetLayersByArea(int idArea) {
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, string.Format("Предоставление списка слоев данных для зоны {0}...", idArea));
			IList<ModesLayer> lst = adapterOptions.GetLayersByArea(idArea);
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, string.Format("Предоставление списка слоев данных для зоны {0} завершено", idArea));
			return lst;
		}

		/// <summary>
		/// Offline this refuses the command with Completed false. Online it passes straight through
		/// to the service.
		/// </summary>
		public ResultOperation ExecuteMaintainDB() {
			if (ModesAggregateApiFactory.OfflineWork) {
				return new ResultOperation { Completed = false, CompletedMessage = "В автономном режиме команда ExecuteMaintainDB недопустима" };
			}
			return serviceClient.ExecuteMaintainDB();
		}

		/// <summary>
		/// 4.7. Методы получения данных по слоям
		/// Получение списка слоев данных
		/// </summary>
		/// <returns></returns>
		public IList<ModesLayer> GetLayers() {
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Предоставление списка всех слоев данных...");
			IList<ModesLayer> lst = adapterOptions.GetLayers();
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Предоставление списка всех слоев данных завершено.");
			return lst;
		}

		/// <summary>
		/// Получение действующего слоя данных
		/// </summary>
		/// <param name="dayPlanning">Дата планирования</param>
		/// <param name="idArea">Идентификатор центра</param>
		/// <param name="layerOffsetType">Карта смещений слоя</param>
		public ModesLayer GetCurrentLayer(DateTime dayPlanning, int idArea, LayerOffset layerOffsetType) {
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Предоставление действующего слоя данных на дату " + dayPlanning.ToString() + "...");
			ModesLayer currLayer = CurrentLayerUtil.GetCurrentLayer(dayPlanning, this.adapterOptions.GetLayersByArea(idArea), layerOffsetType);
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Предоставление действующего слоя данных на дату " + dayPlanning.ToString() + " завершено.");
			return currLayer;
		}
		/// <summary>
		/// Same as the overload above, with the moment to check passed explicitly as verifyDate.
		/// </summary>
		public ModesLayer GetCurrentLayer(DateTime verifyDate, DateTime dayPlanning, int idArea, LayerOffset layerOffsetType) {
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, string.Format("Предоставление действующего слоя данных на дату {0} для времени {1}...", dayPlanning.ToString(), verifyDate));
			ModesLayer currLayer = CurrentLayerUtil.GetCurrentLayer(verifyDate, dayPlanning, this.adapterOptions.GetLayersByArea(idArea), layerOffsetType);
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Предоставление действующего слоя данных на дату " + dayPlanning.ToString() + " завершено.");
			return currLayer;
		}

		/// <summary>
		/// Проверка активности слоя данных
		/// </summary>
		/// <param name="dayPlanning">Дата планирования</param>
		/// <param name="idArea">Идентификатор центра</param>
		/// <param name="idLayaer">Идентификатор слоя данных</param>
		/// <param name="layerOffsetType">Тип слоя данных</param>
		public bool IsLayerActive(DateTime dayPlanning, int idArea, int idLayaer, LayerOffset layerOffsetType) {
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Проверка активности слоя.");
			bool isLayerActive = false;
			// Linear search by id. When ids repeat, the first match wins.
			List<ModesLayer> layers = this.adapterOptions.GetLayersByArea(idArea);
			ModesLayer layer = null;
			foreach (ModesLayer l in layers) {
				if (l.Id == idLayaer) {
					layer = l;
					break;
				}
			}
			if (layer != null) {
				ModesLayer currentLayer = CurrentLayerUtil.GetCurrentLayer(dayPlanning, layers, layerOffsetType);
				if (currentLayer != null) {
					// Example: with local offsets, a current layer at 2 and a requested layer at 3
					// gives active (2 <= 3). A requested layer at 1 gives closed.
					if (layerOffsetType == LayerOffset.localTime) {
						isLayerActive = currentLayer.OffsetLocal <= layer.OffsetLocal;
					} else {
						isLayerActive = currentLayer.OffsetSystem <= layer.OffsetSystem;
					}
				}
			}
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, 
				layer == null ? "Проверка активности слоя завершена." : string.Format("Слой {0} на {1} {2}. Проверка завершена", layer.Name, dayPlanning.ToString(), isLayerActive ? "активен" : "закрыт")
				);
			return isLayerActive;
		}

		/// <summary>
		/// Offline the info comes from the options adapter for the current login, so UserInfoRoles
		/// must be non-null there. Online it comes from the service. A null result is not cached
		/// and is fetched again on the next call.
		/// </summary>
		public LocalCCInfo GetLocalCCInfo() {
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Предоставление информации о диспетчерском центре...");
			if (localCCInfo == null) {
				if (ModesAggregateApiFactory.OfflineWork) {
					localCCInfo = adapterOptions.GetLocalCCInfo(UserInfoRoles.Login);
				}
				else {
					localCCInfo = serviceClient.GetLocalCCInfo();
				}
			}
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Предоставление информации о диспетчерском центре завершено.");
			return localCCInfo;
		}

		/// <summary>
		/// Falls back to the id as text. For example, an unknown id 42 returns "42".
		/// </summary>
		public string GetTaskDescription(int idTask) {
			ModesTask modesTask = adapterOptions.GetModesTaskById(idTask);
			if (modesTask != null) {
				return modesTask.Name;
			}
			return idTask.ToString();
		}

		/// <summary>
		/// Same fallback as GetTaskDescription, using the layer id.
		/// </summary>
		public string GetLayerDescription(int idLayer) {
			ModesLayer modesLayer = adapterOptions.GetModesLayerById(idLayer);
			if (modesLayer != null) {
				return modesLayer.Name;
			}
			return idLayer.ToString();
		}
		/// <summary>
		/// A local source requires _managerOptions to be the concrete ManagerOptions class. Any
		/// other implementation makes the cast throw InvalidCastException.
		/// </summary>
		public IDictionary<string, string> GetSystemOptions(string[] Options) {
			if (dataSource == DataSource.local) {
				return ((ManagerOptions)_managerOptions).GetSystemOptions(Options);
			}
			return serviceClient.GetSystemOptions(Options);
		}

		/// <summary>
		/// Locally the boolean result of the store is wrapped in a ResultOperation without a
		/// message.
		/// </summary>
		public ResultOperation SetSystemOptions(IDictionary<string, string> Options) {
			if (dataSource == DataSource.local) {
				return new ResultOperation { Completed = ((ManagerOptions)_managerOptions).SetSystemOptions(Options) };
			}
			return serviceClient.SetSystemOptions(Options);
		}
		/// <summary>
		/// Checks the data source, not the OfflineWork switch, so any local source refuses the
		/// change.
		/// </summary>
		public ResultOperation ModesLayerChange(ModesLayerChange[] Change) {
			if (dataSource == DataSource.local) {
				return new ResultOperation { Completed = false, CompletedMessage = "В автономном режиме не работает" };
			}
			return serviceClient.SetLayersChange(Change);
		}

		/// <summary>
		/// Offline, or when the server returns no data, this gives a new empty state object.
		/// Otherwise the first returned model is cast with "as", which yields null if it is a
		/// different model type.
		/// </summary>
		public MaintainDB.MaintainDB GetMaintainDBState() {
			if (ModesAggregateApiFactory.OfflineWork) {
				return new MaintainDB.MaintainDB();
			}
			DataModel[] dmArr = serviceClient.GetModelData(new DataQuery { ModelType = DataModelType.Maintain });
			if (dmArr == null || dmArr.Length == 0) {
				return new MaintainDB.MaintainDB();
			}
			return (dmArr[0] as Modes.MaintainDB.MaintainDB);

		}
		public ResultOperation SetMaintainDBState(MaintainDB.MaintainDB mdb) {
			if (ModesAggregateApiFactory.OfflineWork) {
				return new ResultOperation { Completed = false, CompletedMessage = "Клиент работает в автономном режиме" };
			}
			return serviceClient.SetModelData(new DataModel[] { mdb });
		}

		#region IApiSubscriber Members
		/// <summary>
		/// Handles each server event in one switch. Each branch may clear caches, set a Sync flag
		/// and raise a typed event. After the switch, every event, handled or not, is forwarded
		/// through RaiseServiceEvent.
		/// </summary>
		private void _serviceClient_OnServiceEvent(object sender, MEvent serviceEvent) {
			switch (serviceEvent.Id) {
				#region Обновился 53500
				case EventMaket53500Update:
					List<int> lstEquipment = new List<int>();
					// Keeps only the equipment ids that the current user controls. When none
					// match, no refresh event is raised and SyncData is not touched.
					foreach (int idEquipment in ((MEventDataInfo)serviceEvent).Equipments) {
						if (UserInfoRoles.ControlledStations.Contains(idEquipment)) {
							lstEquipment.Add(idEquipment);
						}
					}
					if (lstEquipment.Count > 0) {
						Dictionary<DateTime, List<int>> dict = new Dictionary<DateTime, List<int>>();
					
						MEventDataInfo mEventDataInfo = (MEventDataInfo)serviceEvent;
						// The refresh map holds exactly one entry: the event's target date mapped
						// to the matching ids.
						dict.Add(mEventDataInfo.DTTarget, lstEquipment);
						RaiseEventRefreshData53500(null, new EventRefreshData53500(dict, mEventDataInfo.User));
						SyncData = true;
					}
					break;
				#endregion
				#region Обновился журнал заявок: Информация о новой заявке
				// All these journal event ids produce the same refresh event. The target time is
				// only labelled as UTC, not converted, and the original event id travels with it
				// so subscribers can tell the cases apart.
				case 201:
				case 202:
				case 203:
				case 204:
				case 205:
				case 206:
				case 207:
				case 208:
				case 209:
				case 210:
				case 220:
				case 221:
					RaiseEventRefreshJournalMaket53500(null, new EventRefreshJournalMaket53500(((MEventMaket)serviceEvent).Mrid, DateTime.SpecifyKind(((MEventMaket)serviceEvent).DTTarget, DateTimeKind.Utc), (ModesTaskType)((MEventMaket)serviceEvent).Task, serviceEvent.Id));
					SyncMaket = true;
					break;
				#endregion
				#region Обновились списки локальной работы
				// Offline-list events refresh only the one affected record and set no Sync flag.
				case 251:
				case 252:
				case 253:
				case 254:
				case 258:
				case 259:
					#region Список заявок информационных оперативных
					RaiseEventRefreshJournalMaketOffLine(null, new EventRefreshJournalMaketOffLine(new Guid[] { ((MEventMaket)serviceEvent).Mrid }));
					break;
				#endregion
				#endregion
				#region Обновилась НСИ
				case EventNSI:
					MEventNSIInfo mEventNSIInfo = (MEventNSIInfo)serviceEvent;
					// Cache resets come first, so handlers of the events raised below read fresh
					// data. A modUnit change also clears the import adapter cache, which can be
					// null.
					if (mEventNSIInfo.Type == NSIType.modUnit) {
						_modulesAdapter53500.RefreshCach();
						if(_adapterImportSO != null)
							_adapterImportSO.ResetCash();
					}
					if (mEventNSIInfo.Type == NSIType.modUnitCalc) {
						_modulesAdapter53500Local.RefreshCach();
					}
					else if (mEventNSIInfo.Type == NSIType.modesLayer) {
						adapterOptions.ResetCash();
					}
					else if (mEventNSIInfo.Type == NSIType.md) {
							adapterMetadata.ResetCollectionData();
						if(_adapterImportSO != null)
							_adapterImportSO.ResetCash();
					 }
					// A second switch on the same type chooses the notification. Layer changes
					// raise a layer update, and model and unit types raise an NSI update for the
					// target date. Each listed type, including the remaining reference types, sets
					// SyncNSI without any event.
					switch (mEventNSIInfo.Type) {
						case NSIType.modesLayer:
							RaiseEventUpdateLayers(null, new EventUpdateLayers());
							SyncNSI = true;
							break;
						case NSIType.md:
						case NSIType.constructionRgen:
						case NSIType.modUnit:
						case NSIType.modUnitCalc:
							RaiseEventUpdateNSI(null, new EventUpdateNsi(mEventNSIInfo.DTTarget, Modes.DataAccess.ModelType.AdminDataStd));
							 SyncNSI = true;
							if(_adapterImportSO != null)
								_adapterImportSO.ResetCash();
							break;
						case NSIType.equipment:
						case NSIType.analitprm:
						case NSIType.planningSource:
						case NSIType.stationKoef:
						case NSIType.owner:
						case NSIType.organization:
							SyncNSI = true;
							break;
					}
					break;
				#endregion
				// Raised only when the payload really is an MEventLayerNotify. Any other payload
				// type is passed on to general subscribers only.
				case EventNotifyGateClosing:
					MEventLayerNotify mEventLayerNotify = serviceEvent as MEventLayerNotify;
					if (mEventLayerNotify != null) {
						RaiseEventLayerNotify(null, new EventNotifyGateClosing(mEventLayerNotify.dtTarget, mEventLayerNotify.Task, mEventLayerNotify.Area, mEventLayerNotify.MinutesRemain,mEventLayerNotify.Date));
					}
					break;

				#region Плана: диаппроксимация СНЯБ, корректировка, синхронизация
				// The plan change notification is sent after SyncGate is set. The cast throws if
				// the payload is not an MEventPG.
				case ModesPlanListDataChanged:
					SyncGate = true;
					RaisePlanListDataChanged((MEventPG)serviceEvent);
					break;
				#endregion

				// This event id only marks the gate data for synchronisation.
				case 951:
					SyncGate = true;
					break;

				#region Изменения Прав пользователя для конкретного  оборудования или Организации
				case EventEquipmentPrmChanged:
					MEventUserAccess eventUserAccess = serviceEvent as MEventUserAccess;
					// SyncUsers is true only when the rights change concerns the logged-in user; a
					// non-MEventUserAccess event sets it to false.
					SyncUsers = eventUserAccess != null && ModesAggregateApiFactory.GetAggregateApi().UserInfoRoles.Login.Equals(eventUserAccess.UserAffected);
					// Offline, both caches are cleared so that the UserInfoRoles read on the next
					// line reloads the changed rights before they go into the event.
					if (ModesAggregateApiFactory.OfflineWork) {
						localCCInfo = null;
						userInfoRoles = null;
					}
					RaiseEventUserRigthChange(null, new EventUserRigthChange(UserInfoRoles));
					break;
				#endregion
			}
			// Sender is always null here, as with the other events raised by this class.
			RaiseServiceEvent(serviceEvent);
		}
		#endregion

		/// <summary>
		/// Закрывает подключение к серверу
		/// </summary>
		public void Disconnect() {
			// Handlers are removed before the close call, so the closing client cannot raise
			// events back into this object. If any step throws, the exception is swallowed and the
			// client reference is still dropped, while IsInitialized keeps its previous value.
			if (serviceClient != null) {
				try {
					_serviceClient.OnServiceEvent -= _serviceClient_OnServiceEvent;
					_serviceClient.OnClose -= _serviceClient_OnClose;
					_serviceClient.DisСonnect();
					ModesAggregateApiFactory.IsInitialized = false;
					_serviceClient = null;
				}
				catch {
					_serviceClient = null;
				}
			}
		}

		public event EventHandler OnClose;

		/// <summary>
		/// Runs when the service reports that it has closed. It logs, asks the factory to
		/// disconnect, then notifies OnClose subscribers with a null sender and null arguments.
		/// </summary>
		public void _serviceClient_OnClose(object sender, EventArgs e) {
			Logger.LogWrite(ELevel.Info, ETaskType.Unknown, "Получено событие об отключении Сервиса 'MODES'");
			ModesAggregateApiFactory.Disconnect();
			if (OnClose != null) {
				OnClose(null, null);
			}
		}

		public event EventHandler<MEvent> OnServiceEvent;
		/// <summary>
		/// The null check avoids an exception when nobody has subscribed to OnServiceEvent.
		/// </summary>
		private void RaiseServiceEvent(MEvent e) {
			if (OnServiceEvent != null) {
				OnServiceEvent(null, e);
			}
		}

	}
}

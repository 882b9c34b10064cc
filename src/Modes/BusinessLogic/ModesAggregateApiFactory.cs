/*
 * Holds one shared aggregate API object and hands it out through typed getters that cast it to the
 * interface the caller asks for. The object is built either on a remote service client (online) or
 * on a local cached database (offline). Every Initialize overload stores the server, login,
 * password, compression and auth kind in static fields, so ReInitialize and SwithToOffLine can
 * rebuild later without arguments. Each build creates a fresh set of managers and adapters. It
 * then re-initializes the existing instance, or creates one and subscribes its close event, and
 * finally raises a connection-change event. SetWrapper can swap the stored object for an
 * interception proxy that parks failing calls until the internal IsInitialized setter wakes them
 * for a retry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Practices.Unity.InterceptionExtension;
using Modes.Api;
using Modes.Common;
using Modes.DataAccess;
using Modes.DataAccess.News;
using Modes.NetAccess;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Windows.Threading;
using Modes.BusinessLogic.SOInteraction;
using Modes.DataAccess.Sdc;

namespace Modes.BusinessLogic
{
    public static class ModesAggregateApiFactory
    {
        /// <summary>
        /// These values come from the last Initialize call and are reused by ReInitialize and
        /// SwithToOffLine. ReAuthTypeAD picks the Active Directory connect branch over the
        /// login/password one.
        /// </summary>
        private static string ReServerName;
        private static bool ReAuthTypeAD;
        /// <summary>
        /// This is also the login that the offline data source is built for.
        /// </summary>
        internal static string ReUserLogin;
        private static bool UseCompress;
        /// <summary>
        /// Kept as given, so the login/password branch of ReInitialize can connect again.
        /// </summary>
        private static string ReUserPassword;

        /// <summary>
        /// This is a cached flag. The IsInitialized getter can drop it to false, and Initialize,
        /// ReInitialize, SwithToOffLine and the internal setter raise it again.
        /// </summary>
        private static bool isInitialized = false;
        /// <summary>
        /// Typed as object because after SetWrapper it holds the interception proxy instead of the
        /// ModesAggregateApi instance; it is null until the first successful build.
        /// </summary>
        private static object _aggregateApi = null;
        /// <summary>
        /// Used by ReInitialize. Only the overload that takes a CommunicationType changes it; the
        /// other overloads leave the last value, which defaults to Full.
        /// </summary>
        private static ClientType clientType = ClientType.Full;
        private static bool offlineWork = false;
        /// <summary>
        /// Backing delegate for OnClose. The event accessors replace it atomically.
        /// </summary>
        private static EventHandler onClose;

        /// <summary>
        /// Получает признак инициализации фабрики
        /// </summary>
        /// <returns>true - фабрика инициализирована</returns>
        public static bool IsInitialized
        {
            // The getter re-checks liveness on every read while the flag is true. It stays true
            // only if an API object exists and its service client is either null (the offline
            // build) or has an active channel. Once the flag drops to false, it stays false until
            // some initialization raises it.
            get
            {
                if (isInitialized)
                {
                    isInitialized = _aggregateApi != null && (GetMAPI().serviceClient == null || GetMAPI().serviceClient.ChannelActive);
                }
                return isInitialized;
            }
            // The assigned value is ignored, so any assignment marks the factory initialized.
            internal set
            {
                isInitialized = true;
                // This reads back through the getter, so waiters are woken only if the channel is
                // really active. Parked calls are released here so that they retry against the
                // reconnected service.
                if (_interceptor != null && IsInitialized)
                {
                    _interceptor.ResumeExceptedExecution();
                }
            }
        }

        /// <summary>
        /// Returns the concrete instance even when _aggregateApi holds the proxy. In that case the
        /// as-cast gives null and the instance wrapped by the interceptor is used instead. It
        /// returns null only when nothing has been built or wrapped yet.
        /// </summary>
        private static ModesAggregateApi GetMAPI()
        {
            if (_aggregateApi == null & _interceptor == null)
            {
                return null;
            }
            return _aggregateApi as ModesAggregateApi ?? _interceptor.MApi;
        }

        #region Взаимодействие

        /// <summary>
        /// Получает входную точку, предоставляющую доступ к интерфейсу IAggregateApi
        /// </summary>
        /// <returns>интерфейс IAggregateApi</returns>
        public static IAggregateApi GetAggregateApi()
        {
            // Each getter returns null before the first build. Otherwise it casts the stored
            // object directly, so an object that does not implement the requested interface raises
            // InvalidCastException instead of returning null.
            if (_aggregateApi != null)
            {
                return (IAggregateApi)_aggregateApi;
            }
            return null;
        }

        /// <summary>
        /// Получает входную точку, предоставляющую доступ к интерфейсу IApiBusinessProcesses
        /// </summary>
        /// <returns>интерфейс IApiBusinessProcesses</returns>
        public static IApiBusinessProcesses GetApiBusinesProcess()
        {
            if (_aggregateApi != null)
            {
                return (IApiBusinessProcesses)_aggregateApi;
            }
            return null;
        }

        /// <summary>
        /// Получает входную точку, предоставляющую доступ к интерфейсу IApiMaketOffLine
        /// </summary>
        /// <returns>интерфейс IApiMaketOffLine</returns>
        public static IApiMaketOffLine GetApiMaketOffLine()
        {
            if (_aggregateApi != null)
            {
                return (IApiMaketOffLine)_aggregateApi;
            }
            return null;
        }


        /// <summary>
        /// Получает входную точку, предоставляющую доступ к интерфейсу IApiMaket53500
        /// </summary>
        /// <returns>интерфейс IApiMaket53500</returns>
        public static IApiMaket53500  GetApiMaket53500()
        {
            if (_aggregateApi != null)
            {
                return (IApiMaket53500)_aggregateApi;
            }
            return null;
        }
        /// <summary>
        /// Получает входную точку, предоставляющую доступ к интерфейсу IApiPlan
        /// </summary>
        /// <returns>интерфейс IApiPlan</returns>
        public static IApiPlan GetApiPlan()
        {
            if (_aggregateApi != null)
            {
                return (IApiPlan)_aggregateApi;
            }
            return null;
        }

        /// <summary>
        /// Same pattern as the other getters: null before initialization, otherwise a direct cast
        /// of the stored object.
        /// </summary>
        public static IApiGateConnect GetApiGateConnect()
        {
            if (_aggregateApi != null)
            {
                return (IApiGateConnect)_aggregateApi;
            }
            return null;
        }

        /// <summary>
        /// Получает входную точку, предоставляющую доступ к интерфейсу IApiZVK
        /// </summary>
        /// <returns>интерфейс IApiZVK</returns>
        public static IApiZVK GetApiZVK()
        {
            if (_aggregateApi != null)
            {
                return (IApiZVK)_aggregateApi;
            }
            return null;
        }

        /// <summary>
        /// Same pattern: null before initialization, otherwise a direct cast to the security
        /// interface.
        /// </summary>
        public static IApiSecurity GetApiSecurity()
        {
            if (_aggregateApi != null)
            {
                return (IApiSecurity)_aggregateApi;
            }
            return null;
        }

        /// <summary>
        /// Получает входную точку, предоставляющую доступ к интерфейсу IApiSchedule
        /// </summary>
        /// <returns>интерфейс IApiSchedule</returns>
        public static IApiSchedule GetApiShedule()
        {
            if (_aggregateApi != null)
            {
                return (IApiSchedule)_aggregateApi;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Событие об отключении сервиса
        /// </summary>
        public static event EventHandler OnClose
        {
            // This is a lock-free add. It combines the handler into the current list and swaps it
            // in only if the field still holds the list it started from. If another thread changed
            // the field meanwhile, it retries with the newer list.
            add
            {
                EventHandler comparand;
                EventHandler current = onClose;
                do
                {
                    comparand = current;
                    EventHandler updated = (EventHandler)Delegate.Combine(comparand, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref onClose, updated, comparand);
                }
                while (!ReferenceEquals(current, comparand));
            }
            // The remove side uses the same compare-and-swap retry loop, so concurrent add and
            // remove calls do not lose each other's changes.
            remove
            {
                EventHandler comparand;
                EventHandler current = onClose;
                do
                {
                    comparand = current;
                    EventHandler updated = (EventHandler)Delegate.Remove(comparand, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref onClose, updated, comparand);
                }
                while (!ReferenceEquals(current, comparand));
            }
        }

        /// <summary>
        /// Subscribed to the aggregate API's close event when the instance is created. It forwards
        /// the event with null sender and null args. If nobody has subscribed, it only logs a
        /// warning.
        /// </summary>
        private static void _aggregateApi_OnClose(object sender, EventArgs e)
        {
            if (onClose != null)
            {
                onClose(null, null);
            }
            else
                Logger.LogWrite(ELevel.Warn, ETaskType.modes, "!!!Не указаны обработчики события об отключении Сервиса 'MODES'");
        }

        #region Methods

        #region Initialize

        /// <summary>
        /// This connects to the service by the chosen auth kind and checks that the user has roles.
        /// It then builds the service-backed data source, marks the factory initialized and
        /// announces the connection. On any exception nothing after the failing step runs, so the
        /// connection-change event is not raised.
        /// </summary>
        public static void Initialize(string serverName, CommunicationType communicationType, string userName, string password, bool useCompress, ClientType client = ClientType.Full)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentNullException(serverName, "Имя сервера не может быть пустым");
            }
            offlineWork = false;
            ReServerName = serverName;
            UseCompress = useCompress;
            clientType = client;
            // The previous connection is closed before a new client is created. The old instance
            // is kept and reused later by PrepareServiceDataSource.
            if (GetMAPI() != null)
            {
                GetMAPI().Disconnect();
            }

            ServiceClient serviceClient;
            if (communicationType == CommunicationType.ActiveDirectory)
            {
                string domain = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).Identity.Name;
                Logger.LogWrite(ELevel.debug, ETaskType.modes,
                    string.Format("Пользователь: {0} (domain: {1}),ARM: {2}, Server: {3}", "AD", domain, Environment.MachineName, serverName));
                ReAuthTypeAD = true;
                ReUserLogin = (Environment.UserDomainName + "\\" + Environment.UserName).ToLower();
                serviceClient = new ServiceClient();
                serviceClient.LocalADConnect(serverName, client, useCompress);
            }
            else if (communicationType == CommunicationType.MODES)
            {
                // Login/password branch. The credentials are stored before connecting, so a later
                // ReInitialize repeats this same login.
                ReUserLogin = userName;
                ReUserPassword = password;
                ReAuthTypeAD = false;
                string domain = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).Identity.Name;
                Logger.LogWrite(ELevel.debug, ETaskType.modes,
                    string.Format("Пользователь: {0} (domain: {1}),ARM: {2}, Server: {3}",userName, domain, Environment.MachineName, serverName));
                serviceClient = new ServiceClient();
                serviceClient.LocalMODESConnect(serverName, client, userName, password, UseCompress);
            }
            else
            {
                // Any other communication type is rejected before a data source is touched.
                throw new ArgumentNullException(serverName, "Указанный тип подключения к сервису MODES-Centre не поддерживается.");
            }
            // A client without roles is rejected here, before PrepareServiceDataSource. The stored
            // API keeps its previous managers, although it was already disconnected above.
            if (serviceClient.UserInfoRoles == null)
            {
                throw new ModesCommonExeption("Отсутствуют права доступа к Системе");
            }
            PrepareServiceDataSource(serviceClient);
            if (!isInitialized)
            {
                isInitialized = true;
            }
            // Subscribers learn of the new connection only after the data source is built and the
            // flag is set.
            GetMAPI().RaiseConnectionChange(_aggregateApi, new EventConnection(true));
        }

        /// <summary>
        /// Exceptions from disconnecting are swallowed, so the flag is always cleared. That makes
        /// the IsInitialized getter report false afterwards.
        /// </summary>
        public static void Disconnect()
        {
            try
            {
                if (GetMAPI() != null)
                {
                    GetMAPI().Disconnect();
                }
            }
            catch { }
            isInitialized = false;
        }

        /// <summary>
        /// Shared start of the two overloads that take an online flag. It validates the server name
        /// and closes any existing connection, but does not build anything.
        /// </summary>
        private static void _Initialize(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentNullException(serverName, "Имя сервера не может быть пустым");
            }
            if (GetMAPI() != null)
            {
                GetMAPI().Disconnect();
            }
        }



        /// <summary>
        /// Builds proxy managers that all share the one service client and wraps them in adapters.
        /// It then injects them into the aggregate API. The time conversion goes first, so a
        /// missing zone config throws before any manager exists.
        /// </summary>
        static void PrepareServiceDataSource(IServiceClient serviceClient)
        {
            InitializeTimeConv(serviceClient);
            var manMeta = new ManagerMetadataProxy(serviceClient, ModelType.ModelARM);
            var manEquip = new ManagerEquipmentsProxy(serviceClient, ModelType.ModelARM);
            var manData = new ManagerDataProxy(serviceClient, ModelType.ModelARM);
            var manMakets = new ManagerMaketListProxy(serviceClient, ModelType.ModelARM);
            var manOptions = new ManagerOptionsProxy(serviceClient);
            var managerEvents = new ManagerEventProxy(serviceClient);
            var manScheduleOptions = new ManagerOptionsProxy(serviceClient);
            var adapterEvents = new AdapterEvents(managerEvents);
            var manModel = new ManagerModel(manMeta, manEquip, manData, manMakets, manOptions, serviceClient, null, ModelType.ModelARM);
            // The two module managers differ only in the final flag. Each gets its own adapter.
            var manModules = new ManagerModulesProxy(serviceClient, ModelType.ModelARM, false);
            var manModulesLocal = new ManagerModulesProxy(serviceClient, ModelType.ModelARM, true);
            var manPlans = new ManagerPlansProxy(serviceClient);
            var sdcManager = new ManagerSdcProxy(serviceClient);
            var adapterModules = new AdapterModules(manModules);
            var adapterModulesLocal = new AdapterModules(manModulesLocal);
            var adapterOptions = new AdapterOptions(manOptions);
            var adapterPlans = new AdapterPlan(manPlans);
            var adapterSchedule = new AdapterSchedule(manScheduleOptions);
            var adapterSdc = new AdapterSdc(sdcManager);
            // A second model is built with a maket list of ModelType.ModelImport. It is passed in
            // the offline-model slot of the aggregate API.
            var manModelOffLine = new ManagerModel(manMeta, manEquip, manData, new ManagerMaketListProxy(serviceClient, ModelType.ModelImport), manOptions, serviceClient, null, ModelType.ModelARM);

            // An existing instance is re-initialized rather than replaced. This keeps the proxy,
            // the external references and the single OnClose subscription made at creation. When
            // the proxy is stored, GetMAPI points this at the wrapped instance.
            if (_aggregateApi != null)
            {

                GetMAPI().ReInitialize(DataSource.Service, manModel, manMakets, manData, adapterOptions, adapterPlans, manEquip, manMeta,
                    adapterEvents, adapterModules, adapterModulesLocal, manOptions, manModules, manModulesLocal, adapterSchedule, manModelOffLine
                    , null, null, null, adapterSdc, null, null);


            }
            else
            {
                _aggregateApi = new ModesAggregateApi(DataSource.Service, manModel, manMakets, manData, adapterOptions, adapterPlans, manEquip, manMeta,
                    adapterEvents, adapterModules, adapterModulesLocal, manOptions, manModules, manModulesLocal, adapterSchedule, manModelOffLine
                    , null, null, null, adapterSdc, null, null);
                GetMAPI().OnClose += _aggregateApi_OnClose;

            }
            // The gate manager is optional. When set, it receives the plan, option, equipment and
            // SDC managers, plus small adapters over the service client, on every rebuild.
            if (GateInteractionManager != null)
            {
                GateInteractionManager.SetManagers(manPlans, new backProxy(serviceClient), manOptions, null, null, manEquip, null, null, new gateProxy(serviceClient), sdcManager, _aggregateApi as IApiGateConnect);
            }
        }

        /// <summary>
        /// Loads the site and client time-zone conversion settings from the service. An absent or
        /// empty config is an error here.
        /// </summary>
        private static void InitializeTimeConv(IServiceClient serviceClient)
        {
            var timeZoneInfo = serviceClient.GetSyncZoneConfig();
            if (timeZoneInfo == null || timeZoneInfo.Count == 0)
            {
                throw new Exception("Не удалось инициализировать настройки перевода поясного времени(transitCfg)");
            }

            if (timeZoneInfo != null)
            {
                // Each zone's text is written into a memory stream for TimeConverter. Flush moves
                // the writer's buffered text into the stream before the call. The stream is
                // disposed right after, so it is only usable during InitializeTimeConv. A missing
                // or null zone entry is skipped.
                if (timeZoneInfo.ContainsKey(SyncZone.Site))
                {
                    string str = timeZoneInfo[SyncZone.Site];
                    if (str != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (StreamWriter sw = new StreamWriter(ms))
                            {
                                sw.Write(str);
                                sw.Flush();
                                TimeConverter.InitializeTimeConv(SyncZone.Site, ms);
                            }
                        }
                    }
                }

                if (timeZoneInfo.ContainsKey(SyncZone.Client))
                {
                    string str = timeZoneInfo[SyncZone.Client];
                    if (str != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (StreamWriter sw = new StreamWriter(ms))
                            {
                                sw.Write(str);
                                sw.Flush();
                                TimeConverter.InitializeTimeConv(SyncZone.Client, ms);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This overload uses Active Directory only. Online, it connects as a full client. Offline,
        /// it validates the local cache for this server and Windows user, then builds the local
        /// data source.
        /// </summary>
        public static void Initialize(string serverName, bool online, bool useCompress)
        {
            offlineWork = !online;
			_Initialize(serverName);
            ReAuthTypeAD = true;
            ReUserLogin = (Environment.UserDomainName + "\\" + Environment.UserName).ToLower();
            UseCompress = useCompress;
            if (online)
            {
                string domain = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).Identity.Name;
                Logger.LogWrite(ELevel.debug, ETaskType.modes,
                    string.Format("Пользователь: {0} (domain: {1}),ARM: {2}, Server: {3}", "AD", domain, Environment.MachineName, serverName));
                ServiceClient serviceClient = new ServiceClient();
                serviceClient.LocalADConnect(serverName, ClientType.Full, useCompress);
                // Here the data source is prepared before the roles check. If the check fails, the
                // aggregate API is already rebuilt on the new client, but the flag is not set and
                // no event is raised.
                PrepareServiceDataSource(serviceClient);
                if (serviceClient.UserInfoRoles == null)
                {
                    throw new ModesCommonExeption("Отсутствуют права доступа к Системе");
                }
            }
            else
            {
                //проверка кэша локальной базы
                using (var mlc = new ManagerLocalCash())
                {

                    // The offline checks run in order: cache check, database integrity, whether
                    // the cache was filled from this server, and whether the lowercased Windows
                    // login is a known user. A non-empty message from the server check is thrown
                    // as the error text.
                    mlc.TryCheckWithRevers();
                    
                    //проверить целостность БД
                    if (!mlc.CheckDB())
                    {
                        throw new Exception("Локальная база данных не корректна");
                    }

                    //база данных заполнилась некоректно(не от нужного сервера)
                    var msgStr = mlc.IsServerInDBCe(serverName);
                    if (!string.IsNullOrWhiteSpace(msgStr))
                    {
                        throw new Exception(msgStr);
                    }
                    var users = mlc.GetUsers();
                    if (!users.ContainsKey((Environment.UserDomainName + "\\" + Environment.UserName).ToLower()))
                    {
                        //не нашлось такого пользователя в локальной базе
                        throw new Exception("Пользователь не зарегистрирован в системе MODES-Centre.");
                    }
                }

                // PrepareCeDataSource opens its own cache manager. The one above is disposed when
                // the using block ends.
                PrepareCeDataSource(serverName, (Environment.UserDomainName + "\\" + Environment.UserName).ToLower());
                offlineWork = true;
            }
            // The server name is stored only after a successful build on this path. The other
            // overloads store it before connecting.
            ReServerName = serverName;
            if (!isInitialized)
            {
                isInitialized = true;
            }
            GetMAPI().RaiseConnectionChange(_aggregateApi, new EventConnection(true));
        }

        /// <summary>
        /// This overload uses login and password. The credentials and server are stored before
        /// connecting, and ReAuthTypeAD is set false only on the online path. Offline, the password
        /// is checked against the cached hash.
        /// </summary>
        public static void Initialize(string serverName, string userName, string password, bool online, bool useCompress)
        {
            offlineWork = false;
            _Initialize(serverName);
            ReServerName = serverName;
            ReUserLogin = userName;
            ReUserPassword = password;
            UseCompress = useCompress;
            if (online)
            {
                string domain = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).Identity.Name;
                Logger.LogWrite(ELevel.debug, ETaskType.modes,
                    string.Format("Пользователь: {0} (domain: {1}),ARM: {2}, Server: {3}",userName, domain, Environment.MachineName, serverName));
                var serviceClient = new ServiceClient();
                ReAuthTypeAD = false;
                serviceClient.LocalMODESConnect(serverName, ClientType.Full, userName, password,UseCompress);


                PrepareServiceDataSource(serviceClient);

                if (serviceClient.UserInfoRoles == null)
                {
                    throw new ModesCommonExeption("Отсутствуют права доступа к Системе");
                }

            }
            else
            {
                //проверка кэша локальной базы
                using (var mlc = new ManagerLocalCash())
                {
                    mlc.TryCheckWithRevers();
                    //проверить целостность БД
                    if (!mlc.CheckDB())
                    {
                        throw new Exception("Локальная база данных не корректна");
                    }

                    //база данных заполнилась некоректно(не от нужного сервера)
                    var msgStr = mlc.IsServerInDBCe(serverName);
                    if (!string.IsNullOrWhiteSpace(msgStr))
                    {
                        throw new Exception(msgStr);
                    }
                    var users = mlc.GetUsers();
                    // The user must exist under the lowercased login, and the MD5 hex of the
                    // password must equal the stored string exactly. The comparison is ordinal, so
                    // the stored hash has to be lowercase hex, as GetHashS produces.
                    if (!users.ContainsKey(userName.ToLower()) || !string.Equals(GetHashS(password), users[userName.ToLower()]))
                    {
                        //не нашлось такого пользователя в локальной базе
                        throw new Exception("Пользователь не зарегистрирован в системе MODES-Centre.");
                    }
                }


                // The local data source gets the login as typed, not lowercased, even though the
                // lookup above used the lowercased form.
                PrepareCeDataSource(serverName, ReUserLogin);
                offlineWork = true;

            }
            if (!isInitialized)
            {
                isInitialized = true;
            }
            GetMAPI().RaiseConnectionChange(_aggregateApi, new EventConnection(true));
        }

        /// <summary>
        /// Reconnects with the stored server, auth kind, client type, credentials and compression,
        /// then rebuilds the service data source. Unlike Initialize, it does not disconnect first
        /// or check roles. Before any Initialize call, ReServerName is null.
        /// </summary>
        public static void ReInitialize()
        {
            ServiceClient serviceClient = new ServiceClient();
            if (ReAuthTypeAD)
            {
                string domain = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).Identity.Name;
                Logger.LogWrite(ELevel.debug, ETaskType.modes,
                    string.Format("Пользователь: {0} (domain: {1}),ARM: {2}, Server: {3}",
                        "AD", domain, Environment.MachineName, ReServerName));
                serviceClient.LocalADConnect(ReServerName, clientType, UseCompress);
                PrepareServiceDataSource(serviceClient);
            }
            else
            {
                string domain = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).Identity.Name;
                Logger.LogWrite(ELevel.debug, ETaskType.modes,
                    string.Format("Пользователь: {0} (domain: {1}),ARM: {2}, Server: {3}",
                        ReUserLogin, domain, Environment.MachineName, ReServerName));
                serviceClient.LocalMODESConnect(ReServerName, clientType, ReUserLogin, ReUserPassword, UseCompress);
                PrepareServiceDataSource(serviceClient);
            }
            if (!isInitialized)
            {
                isInitialized = true;
            }

            GetMAPI().RaiseConnectionChange(_aggregateApi, new EventConnection(true));
        }

        /// <summary>
        /// Switches to the local cache using the stored server and login, with none of the user
        /// checks that the offline Initialize paths perform.
        /// </summary>
        public static void SwithToOffLine()
        {
            PrepareCeDataSource(ReServerName, ReUserLogin);
            if (!isInitialized)
            {
                isInitialized = true;
            }
            GetMAPI().RaiseConnectionChange(_aggregateApi, new EventConnection(true));
        }


        /// <summary>
        /// Hashes the UTF-16 (Encoding.Unicode) bytes of the string with MD5. Each of the 16 hash
        /// bytes is written as two lowercase hex digits, giving a 32-character string; for example,
        /// byte 0x0A becomes "0a". This is the form compared against the cached user table.
        /// </summary>
        static string GetHashS(string s)
        {
            //переводим строку в байт-массим  
            byte[] bytes = Encoding.Unicode.GetBytes(s);
            //создаем объект для получения средств шифрования  
            var md5 = new MD5CryptoServiceProvider();
            //вычисляем хеш-представление в байтах  
            byte[] byteHash = md5.ComputeHash(bytes);
            string hash = string.Empty;
            //формируем одну цельную строку из массива  
            foreach (byte b in byteHash)
                hash += string.Format("{0:x2}", b);
            return hash;
        }

        /// <summary>
        /// Set only by SetWrapper. GetMAPI uses it to reach the wrapped instance, and the
        /// IsInitialized setter uses it to release parked calls.
        /// </summary>
        private static interceptor _interceptor;
        #endregion

        /// <summary>
        /// Optional. When set, it receives a fresh set of managers each time an online or offline
        /// data source is built.
        /// </summary>
        public static SOInteractionManager GateInteractionManager
        {
            get;
            set;
        }

        #endregion

        #region от успешного подключения и смена интерфейса на доступ к  прокси сервера

        public static bool BlockReciveError = false;
        public static bool OfflineWork
        {
            get
            {
                return offlineWork;
            }
        }
        /// <summary>
        /// Blocks the calling thread until one of the cached connection end points answers, and
        /// returns that end point. It sleeps 10 seconds after each end point that is blank or dead,
        /// and 20 more after each full pass. With two dead end points, a round takes 40 seconds.
        /// With none alive it never returns, and an empty list just repeats 20-second sleeps.
        /// </summary>
        public static string LoopToOnLine()
        {
            ICollection<string> endPoints;
            using (var mlc = new ManagerLocalCash())
            {
                endPoints = mlc.GetConnectionEndPoins();
            }

            var cli = new ServiceClient();
             do
            {
                foreach (var item in endPoints)
                {
                    if (!string.IsNullOrWhiteSpace(item) && cli.IsServerAlive(item,false))
                    {
                        return item;
                    }
                    Thread.Sleep(10000);
                }
                Thread.Sleep(20000);
            }
            while (true);
            
        }

        /// <summary>
        /// Builds the offline data source on the local database. The cache manager is disposed only
        /// when the integrity check fails. On success it is kept, because every manager built here
        /// uses its DatabaseStorage.
        /// </summary>
        private static void PrepareCeDataSource(string serverName, string login)
        {
            offlineWork = true;

            var mlc = new ManagerLocalCash();
            mlc.TryCheckWithRevers();

            //проверка Кэша на целостность
            if (!mlc.CheckDB())
            {
                mlc.Dispose();
                throw new Exception("Локальная база данных не корректна");
            }

            // The offline start time is recorded in UTC before the managers are built.
            mlc.SetStartOfflineTime(DateTime.UtcNow);
            mlc.FixIdentityBug();

            // This overload tolerates a missing zone config, unlike the service version.
            InitializeTimeConv(mlc);



            var manMeta = new ManagerMetadataCe(mlc.DatabaseStorage, ModelType.ModelARM);
            var manEquip = new ManagerEquipmentsCe(mlc.DatabaseStorage, ModelType.ModelARM, login);

            IManagerData manData = new ManagerData(mlc.DatabaseStorage, ModelType.ModelARM);
             

            var manMakets = new ManagerMaketList(mlc.DatabaseStorage, ModelType.ModelARM, login);
            // Headers for the last three days and makets for one freshly generated id are
            // requested on the local maket list. Both return values are discarded.
            manMakets.GetMaketHeaders(DateTime.UtcNow.AddDays(-3),DateTime.UtcNow);
            manMakets.GetMakets(new Guid[] { Guid.NewGuid() },true);

            var manOptions = new ManagerOptionsCe(mlc.DatabaseStorage);

            #region частично инициализируем манагеры ресурсов системы
            // The model gets no service client, only the local storage, so the IsInitialized
            // getter treats this build as live.
            var manModel = new ManagerModel(manMeta, manEquip, manData, manMakets, manOptions, null, mlc.DatabaseStorage, ModelType.ModelARM);
            
            var manModules = new ManagerModulesCe(mlc.DatabaseStorage, ModelType.ModelARM, false);
            var manModulesLocal = new ManagerModulesCe(mlc.DatabaseStorage, ModelType.ModelARM, true);
            
            var adapterModules = new AdapterModules(manModules);
            var adapterModulesLocal = new AdapterModules(manModulesLocal);
             
            var manPlans = new ManagerPlansCe(mlc.DatabaseStorage);
            var adapterPlans = new AdapterPlan(manPlans);
            var adapterSchedule = new AdapterSchedule(new ManagerOptionsCe(mlc.DatabaseStorage));
             
            var adapterOptions = new AdapterOptions(manOptions);
            // The import adapter is built from the local managers, with several slots left null.
            var adapterImportSO = new AdapterImportSO(null, manMakets, manOptions, adapterModules, new Modes.DataAccess.OriginalsArchive.ManagerOriginalsArchiveCE(mlc.DatabaseStorage), null, manEquip, manMeta, manPlans, null);

            var manNews = new ManagerNews(true, mlc.DatabaseStorage);

            var giManager=new Modes.DataAccess.GraphInitialization.ManagerGI(mlc.DatabaseStorage);

            var manGates = new GateWayManagerCe(mlc.DatabaseStorage);
            var manBacks = new ManagerBack53500Ce(mlc.DatabaseStorage);
            //место для переинициализации
            #endregion
            if (_aggregateApi != null)
            {
                GetMAPI().ReInitialize(DataSource.LocalOflline, manModel, manMakets, manData, adapterOptions, adapterPlans
                    , manEquip, manMeta, null, adapterModules, adapterModulesLocal, manOptions, manModules, 
                    manModulesLocal, adapterSchedule, null, adapterImportSO,manNews,giManager,null,manGates,manBacks);
                }
            else
            {

                _aggregateApi = new ModesAggregateApi(DataSource.LocalOflline, manModel, manMakets, manData, adapterOptions, adapterPlans
                    , manEquip, manMeta, null, adapterModules, adapterModulesLocal, manOptions, manModules
                    , manModulesLocal, adapterSchedule, null, adapterImportSO,manNews, giManager,null, manGates, manBacks);
                GetMAPI().OnClose += _aggregateApi_OnClose;
            }
            if (GateInteractionManager != null)
            {
                // The gate manager gets the local managers, with no SDC manager.
                GateInteractionManager.SetManagers(manPlans, manBacks, manOptions, manNews, giManager, manEquip, manMeta, manModules, manGates,null,_aggregateApi as IApiGateConnect);
            }
        }

        /// <summary>
        /// Same zone loading as the service version, but here a null config, or one without a zone,
        /// just skips that zone instead of throwing.
        /// </summary>
        private static void InitializeTimeConv(ManagerLocalCash mlc)
        {
            var timeZoneInfo = mlc.GetSyncZoneConfig();
            if (timeZoneInfo != null)
            {
                if (timeZoneInfo.ContainsKey(SyncZone.Site))
                {
                    string str = timeZoneInfo[SyncZone.Site];
                    if (str != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (StreamWriter sw = new StreamWriter(ms))
                            {
                                sw.Write(str);
                                sw.Flush();
                                TimeConverter.InitializeTimeConv(SyncZone.Site, ms);
                            }
                        }
                    }
                }
                if (timeZoneInfo.ContainsKey(SyncZone.Client))
                {
                    string str = timeZoneInfo[SyncZone.Client];
                    if (str != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (StreamWriter sw = new StreamWriter(ms))
                            {
                                sw.Write(str);
                                sw.Flush();
                                TimeConverter.InitializeTimeConv(SyncZone.Client, ms);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Adapts the service client to IManagerGate for the gate interaction manager on the online
        /// path.
        /// </summary>
        private class gateProxy : IManagerGate
        {
            private IServiceClient _serviceClient;

            public gateProxy(IServiceClient serviceClient)
            {
                _serviceClient = serviceClient;
            }
            public Modes.DataAccess.GateConnectionParam[] GetConnectionParams()
            {
                return _serviceClient.GetConnectionParams();
            }

            public Modes.DataAccess.GateWay[] GetGates()
            {
                return _serviceClient.GetGates();
            }

            public GateInteractionOptions GetGateOptions()
            {
                var models = _serviceClient.GetModelData(new DataQueryIds { ModelType = DataModelType.GateOpts });
                // Used when the service returns no gate-options model. These defaults select the
                // document library send type, SMTP port 25, both checks enabled, and reset values
                // 5 and 10.
                if (models == null || models.Length == 0)
                {
                    return new GateInteractionOptions
                    {
                        SendType = SendType.DocumentLibrary,
                        MaketMailSMTPPort = 25,
                        PGCheck = true,
                        BackCheck = true,
                        PGReset = 5,
                        BackReset = 10,
                    };
                }
                // Takes the first returned model. Cast throws if that element is not a
                // GateInteractionOptions.
                return models.Cast<GateInteractionOptions>().ToArray()[0];
            }


        }


        /// <summary>
        /// Adapts the service client to IManagerBack. It asks for versions by day, passing null as
        /// the second argument.
        /// </summary>
        private class backProxy : IManagerBack
        {
            private IServiceClient _serviceClient;

            public backProxy(IServiceClient serviceClient)
            {
                _serviceClient = serviceClient;
            }

            public GateTaskVersion[] GetVersions(DateTime dt)
            {
                return _serviceClient.GetBackVersionByDay(dt, null);
            }
        }

        /// <summary>
        /// Wraps the live online instance in a Unity interface proxy whose behavior retries failed
        /// calls. Offline instances and already-wrapped proxies fail the as-cast, so the call does
        /// nothing for them, including a second call. The dispatcher should be the UI dispatcher,
        /// since parked UI-thread calls are released through it.
        /// </summary>
        public static void SetWrapper(Dispatcher dispatcher)
        {
            var instance = _aggregateApi as ModesAggregateApi;
            if (instance != null && instance._serviceClient != null)
            {
                _aggregateApi = Intercept.ThroughProxy<uInterface>(instance, new InterfaceInterceptor(), new[] { _interceptor = new interceptor(instance, dispatcher) });
            }
        }

        /// <summary>
        /// Unity interception behavior. When a call fails while the factory is not initialized, it
        /// parks the calling thread until a reconnect signals it, then repeats the call.
        /// </summary>
        private class interceptor : IInterceptionBehavior, IDisposable
        {
            public interceptor(ModesAggregateApi mApi, Dispatcher dispatcher)
            {
                MApi = mApi;
                _locker = new object();
                _dispatcher = dispatcher;
                _frames = new List<DispatcherFrame>();
            }

            /// <summary>
            /// Walks interfaces recursively. Because GetInterfaces already includes inherited
            /// interfaces, the same type may be yielded more than once.
            /// </summary>
            public static IEnumerable<Type> allInterfaces(Type target)
            {
                foreach (var item in target.GetInterfaces())
                {
                    yield return item;
                    foreach (var inner in allInterfaces(item))
                    {
                        yield return inner;
                    }
                }
            }

            /// <summary>
            /// Unity adds these interfaces to the proxy, so the factory's typed getters can cast
            /// the proxy as they cast the instance.
            /// </summary>
            public IEnumerable<Type> GetRequiredInterfaces()
            {
                return allInterfaces(typeof(ModesAggregateApi));
            }

            /// <summary>
            /// The dispatcher whose thread uses nested frames; other threads wait on the monitor of
            /// _locker.
            /// </summary>
            private Dispatcher _dispatcher;
            private object _locker;
            /// <summary>
            /// Frames pushed on the dispatcher thread. They are touched only on that thread: here,
            /// and in releaseFrames through BeginInvoke.
            /// </summary>
            private List<DispatcherFrame> _frames;

            /// <summary>
            /// A success is returned at once. A failure is logged the first time and returned
            /// unchanged if the factory is still initialized, so only failures during a lost
            /// connection are retried. Otherwise the thread waits for a reconnect and tries again.
            /// Attempts run with count 0, 1, 2 and 3, so at most four calls are made before the
            /// last failure is returned.
            /// </summary>
            public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
            {
                int count = 0;
                while (true)
                {
                    var result = getNext()(input, getNext);
                    if (result.Exception == null)
                    {
                        return result;
                    }
                    // Only the first failure is logged, with the method name, each argument and
                    // the exception text.
                    if (count == 0)
                    {
                        var sb = new StringBuilder();
                        sb.AppendFormat("{0} (exeption): {1}", count, input.MethodBase.Name);
                        for (int i = 0; i < input.Arguments.Count; i++)
                        {
                            sb.AppendLine();
                            sb.AppendFormat("\t\t\t\t\t{0}: {1}", input.Arguments.ParameterName(i), input.Arguments[i]);
                        }
                        sb.AppendLine();
                        sb.Append(result.Exception.ToString());
                        Logger.LogWrite(ELevel.Error, ETaskType.modes, sb.ToString());
                    }
                    if (ModesAggregateApiFactory.IsInitialized)
                    {
                        return result;
                    }
                    if (count == 3)
                    {
                        Logger.LogWrite(ELevel.Error, ETaskType.modes, string.Format("Три попытки выполнения запроса. " + input.MethodBase.Name));
                        return result;
                    }

                    // On the dispatcher thread, PushFrame runs a nested message loop, so the UI
                    // keeps responding until releaseFrames ends the frame. Other threads block in
                    // Monitor.Wait until PulseAll.
                    if (_dispatcher.CheckAccess())
                    {
                        var frame = new DispatcherFrame();
                        _frames.Add(frame);
                        Dispatcher.PushFrame(frame);
                    }
                    else
                    {
                        lock (_locker)
                        {
                            // the reconnect may have pulsed before this thread came to wait
                            if (!_isDisposed && !ModesAggregateApiFactory.IsInitialized)
                                Monitor.Wait(_locker);
                        }
                    }

                    // After disposal the loop stops retrying and returns the last failed result.
                    if (_isDisposed)
                    {
                        return result;
                    }
                    count++;
                }
            }

            /// <summary>
            /// Always true, so the behavior is always part of the interception pipeline.
            /// </summary>
            public bool WillExecute
            {
                get { return true; }
            }

            /// <summary>
            /// Same waiting policy as Invoke, expressed with exceptions. The exception is rethrown
            /// when the factory is initialized, after the attempt with count 3, or after disposal.
            /// A normal return means the caller may retry.
            /// </summary>
            protected void onException(long pNumber, System.Reflection.MethodInfo method, object[] arguments, int count, Exception ex)
            {
                if (ModesAggregateApiFactory.IsInitialized)
                {
                    throw ex;
                }
                if (count == 3)
                {
                    Logger.LogWrite(ELevel.Error, ETaskType.modes, string.Format("Три попытки выполнения запроса. " + method.Name));
                    throw ex;
                }

                if (_dispatcher.CheckAccess())
                {
                    var frame = new DispatcherFrame();
                    _frames.Add(frame);
                    Dispatcher.PushFrame(frame);
                }
                else
                {
                    try
                    {
                        lock (_locker)
                        {
                            // the reconnect may have pulsed before this thread came to wait
                            if (!_isDisposed && !ModesAggregateApiFactory.IsInitialized)
                                Monitor.Wait(_locker);
                        }
                    }
                    catch { }
                }

                if (_isDisposed)
                {
                    throw ex;
                }
            }


            /// <summary>
            /// Marks the behavior disposed before waking the waiters, so each woken call sees
            /// _isDisposed and returns its failure instead of retrying.
            /// </summary>
            public void Dispose()
            {
                if (!_isDisposed)
                {
                    _isDisposed = true;
                    ResumeExceptedExecution();
                }
            }


            /// <summary>
            /// Wakes every thread waiting on the monitor at once. Frame release is queued to the
            /// dispatcher because _frames is used only on its thread; a parked UI call resumes
            /// after the queued action runs.
            /// </summary>
            public void ResumeExceptedExecution()
            {
                lock (_locker)
                {
                    Monitor.PulseAll(_locker);
                }

                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            releaseFrames();
                        }));

            }

            /// <summary>
            /// Setting Continue to false makes each PushFrame return once its loop sees the change.
            /// The list is then emptied, so a frame is never released twice.
            /// </summary>
            private void releaseFrames()
            {
                foreach (var item in _frames)
                {
                    item.Continue = false;
                }
                _frames.Clear();
            }

            /// <summary>
            /// Once set, this stays true. Both Invoke and onException read it after waking to
            /// decide whether to stop.
            /// </summary>
            bool _isDisposed;

            /// <summary>
            /// The concrete instance behind the proxy. GetMAPI reads it while _aggregateApi holds
            /// the proxy.
            /// </summary>
            public ModesAggregateApi MApi
            {
                get;
                private set;
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Modes;
using Modes.Api;
using Modes.Common;
using Modes.DataAccess;
using Modes.Sdc;
using Modes.NetAccess;
using ResultOperation = Modes.Common.ResultOperation;


namespace Modes.BusinessLogic
{
    /// <summary>
    /// Представляет класс агрегации программных интерфейсов сервера.
    /// Данный класс обеспечивает доступ к функциям сервера.
    /// <para>
    /// <example> Пример получения агреггированного API для работы с локальным сервером:
    /// <code>
    ///    /const int Port = 50808;
    ///    string servPipe = ModesAggregateApiFactory.GetPipeName(Port);
    ///    // создание подключения к локальному серверу можно сделать статическим методом из имени канала
    ///    using (ModesAggregateApi api = ModesAggregateApiFactory.CreateApiByServerName(servPipe))
    ///    {
    ///       api.Login("system", "system");
    ///       api.SetUsers(users.ToArray());
    ///       
    ///       api.CheckConnect();
    ///       //и.т.д. обращаемся к он.ю агрегированному <c>api</c> для обращения к серверу.
    ///    }
    ///</code>
    ///</example>
    ///</para>
    /// </summary>
    public partial class ModesAggregateApi : uInterface, IAggregateApi, IApiGateConnect, IApiMaket53500, IApiMaketOffLine, IApiPlan, IApiSchedule, IApiSecurity, IApiZVK, IApiBusinessProcesses
    {
        /// <summary>
        /// Получить список ролей.
        /// </summary>
        /// <returns>Список ролей.</returns>
        public CardRole[] GetAllRoles()
        {
            // This method does not check offline mode and always calls the server.
            return serviceClient.GetAllRoles();
        }

        /// <summary>
        /// Получить список пользователей.
        /// </summary>
        /// <returns>Список пользователей.</returns>
        public CardUser[] GetAllUsers()
        {
            // Offline, null is returned here, unlike the other getters, which return empty
            // collections. Callers must check for null.
            if (ModesAggregateApiFactory.OfflineWork) // Режим оффлайнового приложения.
                return null;

            return serviceClient.GetAllUsers();
        }

        /// <summary>
        /// Получить полный список пользователей с указанными логинами.
        /// </summary>
        /// <param name="logins">Список указанных имен пользователей.</param>
        /// <returns>Список пользователей.</returns>
        public CardUser[] GetUsersByLogin(string[] logins)
        {
            // Offline, the server is not queried and the logins argument is ignored. A single user
            // built from the current session's login, roles, controlled stations and excluded
            // roles is returned.
            if (ModesAggregateApiFactory.OfflineWork) 
            {
                // Режим оффлайнового приложения. Отбираем логин пользователя.
                var user = new CardUser(UserInfoRoles.Login, UserInfoRoles.UserId, UserInfoRoles.Name, UserInfoRoles.Description, "", "", "", null, false);
                foreach (var item in UserInfoRoles.GetAllRoles())
                    user.AddRole(ModesUtils.AuthRolesEnumToString(item));

                foreach (var item in UserInfoRoles.ControlledStations)
                    user.AddControlledStation(item);

                // Excluded roles are kept per key, each key holding a list of role names. Every
                // pair is added one at a time.
                foreach (var item in UserInfoRoles.ExcludeRoles)
                    foreach (string role in item.Value)
                        user.AddExcludeRole(item.Key, role);
                return new CardUser[]{user};
            }
            return serviceClient.GetUsers(logins);
        }

        /// <summary>
        /// Задать список пользователей.
        /// </summary>
        /// <param name="user">Список пользователей.</param>
        public void SetUsers(CardUser[] user)
        {
            // No offline check: the call always goes to the server.
            serviceClient.SetUsers(user);
        }

        /// <summary>
        /// Удалить пользователей. 
        /// </summary>
        /// <param name="ids">Идентификаторы пользователей.</param>
        public void RemoveUsers(string[] ids)
        {
            serviceClient.RemoveUsers(ids);
        }

        /// <summary>
        /// Получить коллекцию объектов, которые описывают соответствия объектов мапинга с объектами МОДЕС.
        /// </summary>
        /// <returns>Коллекция объектов мапинга.</returns>
        public ZVKMapping[] GetZVKMapping()
        {
            // Offline, and also when the server returns nothing, an empty array is returned, so
            // callers never receive null from this method.
            if (ModesAggregateApiFactory.OfflineWork)
                return new ZVKMapping[0];

            var mapping = serviceClient.GetModelData(new DataQuery { ModelType = DataModelType.ZVKMapping });

            if (mapping == null || mapping.Length == 0)
                return new ZVKMapping[0];

            // Cast throws if the server returns any element that is not a ZVKMapping.
            return mapping.Cast<ZVKMapping>().ToArray();
        }

        /// <summary>
        /// Сохранить коллекцию объектов, которые описывают соответствия объектов мапинга с объектами МОДЕС.
        /// </summary>
        /// <param name="mapping">Коллекция объектов мапинга.</param>
        /// <returns>Результат выполнения операции. <value>True</value> в случае успеха, иначе <value>False</value>.</returns>
        public ResultOperation SetZVKMapping(ZVKMapping[] mapping)
        {
            // Offline writes are not queued: the operation reports failure with a message, and
            // nothing is stored.
            if (ModesAggregateApiFactory.OfflineWork)
                return new ResultOperation { Completed = false, CompletedMessage = "Клиент работает в автономном режиме" };
            return serviceClient.SetModelData(mapping);
        }

        /// <summary>
        /// Получить объект, который содержит метаданные для работы со ЗВК.
        /// </summary>
        /// <returns>Объект метаданных.</returns>
        public ZVKMetaData GetZVKMetaData()
        {
            // metadata stays null when offline, when the server returns nothing, or when the first
            // element is not ZVKMetaData. In each of these cases an object with five empty lists
            // is returned instead of null.
            ZVKMetaData metadata = null;

            if (!ModesAggregateApiFactory.OfflineWork)
            {
                var data = serviceClient.GetModelData(new DataQuery { ModelType = DataModelType.MetaDataZVK });
                // Only the first element of the returned data is used.
                if (data != null && data.Length > 0)
                    metadata = data[0] as ZVKMetaData;
            }
            if (metadata == null)
                return new ZVKMetaData(new ZVKRepairType[0], 
                                       new ZVKCategory[0],
                                       new ZVKUserState[0], 
                                       new ZVKWorkState[0], 
                                       new ZVKDeviceType[0]);
            else
                return metadata;
        }

        /// <summary>
        /// Получить перечень записей «Заявка на вывод из рабочего состояния ЗВК» по фильтру: дата создания, тип объекта, id объекта,
        /// состояние пользователя, рабочее состояние, вид проведения работ, состояние устройства.
        /// </summary>
        /// <param name="dtBegin">Период выборки. Начальная дата.</param>
        /// <param name="dtEnd">Период выборки. Конечная дата.</param>
        /// <returns>Перечень заявок на вывод из рабочего состояния.</returns>
        public IList<IZVKHeader> GetZVK53500ByFilter(DateTime dtBegin, DateTime dtEnd)
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new List<IZVKHeader>();

            return ((IApiZVK) this.serviceClient).GetZVK53500ByFilter(dtBegin, dtEnd);
        }

        /// <summary>
        /// Получить заявку на вывод из рабочего состояния по ID.
        /// </summary>
        /// <param name="idZVK">Идентификатор заявки в базе данных.</param>
        /// <returns>Заявка на вывод из рабочего состояния для ЗВК.</returns>
        public IZVK GetZVK(long idZVK)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                // Offline, an empty request is returned that carries only the requested id, so
                // callers get a non-null object even though no data was loaded.
                var zvk = new ZVK();
                zvk.Id = idZVK;
                return zvk;
            }

            return ((IApiZVK)this.serviceClient).GetZVK(idZVK);
        }

        /// <summary>
        /// Получить список ЗВК по фильтру: дата создания, тип объекта, id объекта,
        /// состояние пользователя, рабочее состояние, вид проведения работ, состояние устройства.
        /// </summary>
        /// <param name="dtBegin">Период выборки. Начальная дата.</param>
        /// <param name="dtEnd">Период выборки. Конечная дата.</param>
        /// <param name="objectType">Тип объекта УСВБ (ЦП, УСЧ).</param>
        /// <param name="objectInner">ID объекта из справочника.</param>
        /// <param name="zvkWorkState">Состояние АСУТП.</param>
        /// <param name="zvkUserState">Состояние для пользователя.</param>
        /// <param name="zvkCat">Вид проведения работ.</param>
        /// <param name="repairType">Категория.</param>
        /// <returns> Коллекция заявок на вывод из рабочего состояния.</returns>
        public IList<IZVK> GetZVKByFilter(DateTime dtBegin, DateTime dtEnd, ModelType? objectType, List<int> objectInner, List<int> zvkWorkState, List<int> zvkUserState, List<int> zvkCat, List<int> repairType)
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new List<IZVK>();

            return ((IApiZVK)this.serviceClient).GetZVKByFilter(dtBegin, dtEnd, objectType, objectInner, zvkWorkState,
                                                                zvkUserState, zvkCat, repairType);
        }

        /// <summary>
        /// Добавить новую заявку на вывод из рабочего состояния.
        /// </summary>
        /// <param name="id">Идентификатор заявки. Если 0, то добавление новой заявки, иначе запись существующей заявки.</param>
        /// <param name="idZVKEquipment">Объект УСВБ: ЦП, УСЧ.</param>
        /// <param name="repairType">Вид проведения работ (к ремонту, на замену, на диагностику).</param>
        /// <param name="dtCreate">Дата создания заявки.</param>
        /// <param name="selfNumber">Собственный номер.</param>
        /// <param name="alienNumber">Сторонний номер.</param>
        /// <param name="userState">Состояние соответствия для пользователя.</param>
        /// <param name="workState">Статус работоспособности АСУТП.</param>
        /// <param name="deviceState">Состояние устройства.</param>
        /// <param name="createDate">Дата создания.</param>
        /// <param name="planDateBegin">Плановая дата останова. Начало.</param>
        /// <param name="planDateEnd">Плановая дата останова. Конец.</param>
        /// <param name="NeedRepairDateBegin">Дата заполнения Нарряда на ремонт. Начало.</param>
        /// <param name="NeedRepairDateEnd">Дата заполнения Нарряда на ремонт. Конец.</param>
        /// <param name="permitRepairDateBegin">Дата оформления разрешения. Начало.</param>
        /// <param name="permitRepairDateEnd">Дата оформления разрешения. Конец.</param>
        /// <param name="factRepairDateBegin">Фактическая дата останова. Начало.</param>
        /// <param name="factRepairDateEnd">Фактическая дата останова. Конец.</param>
        /// <param name="enterpriseName">Наименование производителя.</param>
        /// <param name="category">Категория.</param>
        /// <param name="condConstruction">Условное обозначение устройства.</param>
        /// <param name="deviceTypeId">Вид двойки.</param>
        /// <param name="contentWorks">Содержание работ на двойке.</param>
        /// <param name="secureInstructions">Какие приняты меры безопасности.</param>
        /// <param name="relayInstructions">Какие цепи переведены на резервный комплект.</param>
        /// <param name="operationalInstructions">Какие цепи разобраны при подготовке к работе и в каком порядке.</param>
        /// <param name="remainInWork">Какие цепи остаются в работе, не выведены из рабочего состояния. Нельзя…! – переключатели в натурном состоянии.</param>
        /// <param name="derivedFromWork">Какие цепи были выведены из рабочего состояния в порядке выполнения текущей работы Разрешается провести работу на даные цепи.</param>
        /// <param name="power">Мощность.</param>
        /// <param name="powerDown">Снижение мощности.</param>
        /// <param name="gtpgValues">Типы нагрузок ГПВГ.</param>
        /// <param name="childDeviceId">Ведомая двойка.</param>
        /// <param name="idZvkHost">Ведущая двойка.</param>
        /// <returns>Результат выполнения операции. <value>True</value> в случае успеха, иначе <value>False</value>.</returns>
        public ResultOperation AddZVK(int id,
            int idZVKEquipment, int repairType, DateTime dtCreate, int selfNumber, int alienNumber, string userState,
            string workState,
            string deviceState, DateTime createDate, DateTime? planDateBegin, DateTime? planDateEnd,
            DateTime? NeedRepairDateBegin,
            DateTime? NeedRepairDateEnd, DateTime? permitRepairDateBegin, DateTime? permitRepairDateEnd,
            DateTime? factRepairDateBegin, DateTime? factRepairDateEnd, string enterpriseName, int category,
            string condConstruction, int deviceTypeId, string contentWorks, string secureInstructions, string relayInstructions,
            string operationalInstructions, string remainInWork, string derivedFromWork, double power, double powerDown, string gtpgValues,
            int childDeviceId, int idZvkHost)
        {
            // Offline, the request is neither saved nor queued; the failure result carries the
            // reason text.
            if (ModesAggregateApiFactory.OfflineWork)
                return new ResultOperation { Completed = false, CompletedMessage = "Функция AddZVK не активна в автомномном режиме" };

            return ((IApiZVK)this.serviceClient).AddZVK(id, 
                idZVKEquipment, repairType, dtCreate, selfNumber, alienNumber, userState, workState, 
                deviceState, createDate,  planDateBegin, planDateEnd, NeedRepairDateBegin, 
                NeedRepairDateEnd, permitRepairDateBegin, permitRepairDateEnd, factRepairDateBegin,
                factRepairDateEnd, enterpriseName, category, condConstruction, deviceTypeId,
                contentWorks, secureInstructions, relayInstructions, operationalInstructions,
                remainInWork, derivedFromWork, power, powerDown, gtpgValues, childDeviceId, idZvkHost);
        }

        /// <summary>
        /// Удалить заявку на вывод из рабочего состояния.
        /// </summary>
        /// <param name="idZVK">Идентификатор заявки в базе данных.</param> 
        /// <returns>Результат выполнения операции. <value>True</value> в случае успеха, иначе <value>False</value>.</returns>
        public ResultOperation DeleteZVK(long idZVK)
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new ResultOperation { Completed = false, CompletedMessage = "Функция DeleteZVK не активна в автомномном режиме" };

            return ((IApiZVK) this.serviceClient).DeleteZVK(idZVK);
        }

        /// <summary>
        /// Получить перечень имен тех. параметров АСУТП типа Значение и электронный адрес (эл. адрес доступа к технологическим настройкам).
        /// </summary>
        /// <returns>Перечень имен тех. параметров АСУТП типа Значение и электронный адрес (эл. адрес доступа к технологическим настройкам).</returns>
        public IList<IZVKParamsMapItem> GetZVKParamsMap()
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new List<IZVKParamsMapItem>();

            return ((IApiZVK) this.serviceClient).GetZVKParamsMap();
        }

        /// <summary>
        /// Получить перечень справочных ЦП, УСЧ.
        /// </summary>
        /// <returns>Перечень ЦП/УСЧ.</returns>
        public IList<IZVKObjectMap> GetZVKObjectsMap()
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new List<IZVKObjectMap>();

            return ((IApiZVK) this.serviceClient).GetZVKObjectsMap();
        }

        /// <summary>
        /// Записать константы с именем справочника и справочник ЦП/УСЧ.
        /// </summary>
        /// <param name="zvkObjectsMap">Список справочных ЦП, УСЧ.</param>
        /// <returns>Результат выполнения операции. <value>True</value> в случае успеха, иначе <value>False</value>.</returns>
        public ResultOperation SetZVKObjectsMap(IList<IZVKObjectMap> zvkObjectsMap)
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new ResultOperation { Completed = false, CompletedMessage = "Функция SetZVKObjectsMap не активна в автомномном режиме" };

            return ((IApiZVK) this.serviceClient).SetZVKObjectsMap(zvkObjectsMap);
        }

        /// <summary>
        /// Синхронизировать с АСУТП словарь ЗВК интеграции.
        /// </summary>
        /// <returns>Результат выполнения операции. <value>True</value> в случае успеха, иначе <value>False</value>.</returns>
        public ResultOperation ZVKSyncDictionary()
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new ResultOperation { Completed = false, CompletedMessage = "Функция ZVKSyncDictionary не активна в автомномном режиме" };

            return ((IApiZVK) this.serviceClient).ZVKSyncDictionary();
        }

        /// <summary>
        /// Получить список оборудования для ЗВК.
        /// </summary>
        /// <returns>Перечень оборудования.</returns>
        public IList<IZVKEquipment> ZVKGetEquipments()
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new List<IZVKEquipment>();
            return ((IApiZVK)this.serviceClient).ZVKGetEquipments();
        }

        /// <summary>
        /// Получить из базы данных REST запросы на контроллеры.
        /// </summary>
        /// <returns>Список REST запросы на контроллеры.</returns>
        public IList<IZVKTransferItem> ZVKGetHistoryTransfer()
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new List<IZVKTransferItem>();
            return ((IApiZVK) this.serviceClient).ZVKGetHistoryTransfer();
        }

        /// <summary>
        /// Получить REST запрос на ЦП/УСЧ.
        /// </summary>
        /// <param name="id">Id заявки ЗВК.</param>
        /// <param name="idZvkHost">Id-ключ из справочника ЦП/УСЧ.</param>
        /// <returns>REST запрос на ЦП/УСЧ в формате JSON.</returns>
        public string ZVKGetTransferItem(int id, int idZvkHost)
        {
            // Offline, an empty string is returned in place of the JSON request text.
            if (ModesAggregateApiFactory.OfflineWork)
                return string.Empty;
            return ((IApiZVK) this.serviceClient).ZVKGetTransferItem(id, idZvkHost);
        }

        /// <summary>
        /// Получить статус выполнения REST запроса на ЦП/УСЧ.
        /// </summary>
        /// <param name="id">Id заявки ЗВК.</param>
        /// <param name="idZvkHost">Id-ключ из справочника ЦП/УСЧ.</param>
        /// <returns>Статус выполнения REST запроса на ЦП/УСЧ.</returns>
        public ResultOperation ZVKResetStatusTransferItem(int id, int idZvkHost)
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new ResultOperation { Completed = false, CompletedMessage = "Функция ZVKResetStatusTransferItem не активна в автомномном режиме"};
            return ((IApiZVK) this.serviceClient).ZVKResetStatusTransferItem(id, idZvkHost);
        }
        /// <summary>
        /// Удалить REST запрос на ЦП/УСЧ c данным idZvkHost.
        /// </summary>
        /// <param name="id">Id заявки ЗВК.</param>
        /// <param name="idZvkHost">Id-ключ из справочника ЦП/УСЧ.</param>
        /// <returns>Статус выполнения операции.</returns>
        public ResultOperation ZVKDeleteTransferItem(int id, int idZvkHost)
        {
            if (ModesAggregateApiFactory.OfflineWork)
                return new ResultOperation { Completed = false, CompletedMessage = "Функция ZVKDeleteTransferItem не активна в автомномном режиме" };

            return ((IApiZVK) this.serviceClient).ZVKDeleteTransferItem(id, idZvkHost);
        }

        
        public ResultOperation<SdcListItem[]> GetSdcList(DateTime dt1, DateTime dt2, string[] gouIds)
        {
            // The SDC methods do not check offline mode. They call the adapter directly, and only
            // log the start and end of each call.
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Предоставление списка СДК...");
            ResultOperation<SdcListItem[]> result = _adapterSdc.GetSdcList(dt1, dt2, gouIds);
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Предоставление списка СДК выполнено.");
            return result;
        }

        public ResultOperation<SdcPackAgrInfo[]> GetSdcPackAgrInfo(DateTime day, int idGate)
        {
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Предоставление списка пакетов СДК...");
            var result = _adapterSdc.GetSdcPackAgrInfo(day, idGate);
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Предоставление списка пакетов СДК выполнено.");
            return result;
        }

        public Modes.Sdc.ResultOperation SetSdcProceedState(SdcListItem[] items, Guid sdcPackUid)
        {
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Установка статусов согласования СДК...");
            // The pack is first marked Accepted with the current UTC time and the user's name. The
            // per-item approval states are written only if that succeeds; otherwise the
            // delivery-state failure is returned as is.
            Modes.Sdc.ResultOperation result = _adapterSdc.SetSdcPackDeliveryState(sdcPackUid, SdcPackDeliveredState.Accepted, DateTime.UtcNow, null, UserInfoRoles.Name);
            if (result.Completed)
                result = _adapterSdc.SetSdcProceedState(items, UserInfoRoles.Name);
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Установка статусов согласования СДК выполнена.");
            return result;
        }

        public Modes.Sdc.ResultOperation SetSdcPackProceedState(SdcPackAgrInfo sdcPack)
        {
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Установка статуса согласования для пакета СДК...");
            // Same order as for item lists: delivery state Accepted first, then the pack approval
            // state, and the second step is skipped when the first fails.
            Modes.Sdc.ResultOperation result = _adapterSdc.SetSdcPackDeliveryState(sdcPack.Mrid, SdcPackDeliveredState.Accepted, DateTime.UtcNow, null, UserInfoRoles.Name);
            if (result.Completed)
                result = _adapterSdc.SetSdcPackProceedState(sdcPack, UserInfoRoles.Name);
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Установка статуса согласования для пакета СДК выполнена.");
            return result;
        }

        public ResultOperation<SdcListItem[]> GetSdcByUid(IList<Guid> uids)
        {
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Получение СДК...");
            ResultOperation<SdcListItem[]> result = _adapterSdc.GetSdcByUid(uids);
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Получение СДК выполнено.");
            return result;
        }

        public ResultOperation<SdcPackAgrInfo> GetSdcPackAgrInfoByUid(Guid uid)
        {
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Получение пакета согласования...");
            ResultOperation<SdcPackAgrInfo> result = _adapterSdc.GetSdcPackAgrInfoByUid(uid);
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Получение пакета согласования выполнено.");
            return result;
        }

        public GateTaskVersion[] GetSdcVersionByDay(DateTime dt, SdcPurpose purpose, string clientId)
        {
            // In offline mode no versions are returned rather than calling the adapter.
            if (ModesAggregateApiFactory.OfflineWork) return new GateTaskVersion[0];

            return _adapterSdc.GetSdcVersionByDay(dt, purpose, clientId);
        }

        public Modes.Sdc.ResultOperation SetSdcPackDeliveryState(Guid packUid, SdcPackDeliveredState state, DateTime dt, string message)
        {
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Установка статуса доставки для пакета СДК...");
            Modes.Sdc.ResultOperation res = _adapterSdc.SetSdcPackDeliveryState(packUid, state, dt, message, UserInfoRoles.Name);
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Установка статуса доставки для пакета СДК выполнена.");
            return res;
        }

        public ResultOperation<SdcChangeInfo[]> GetSdcHistoryByUid(IList<Guid> uids)
        {
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Получение СДК...");
            ResultOperation<SdcChangeInfo[]> result = _adapterSdc.GetSdcHistoryByUid(uids);
            Logger.LogWrite(ELevel.l_debug, ETaskType.SDC, "Получение СДК выполнено.");
            return result;
        }

        /// <summary>
        /// Пытаемся синронизировать кэша.
        /// </summary>
        /// <param name="acknowledge">функция квитирования данных</param>
        /// <returns>true - успешно или quit, false - ошибка</returns>
        private bool Sync(Func<bool, ResultOperation> acknowledge, ref int waitTime)
        {
            // первое применение
            ResultOperation result = acknowledge(false);
            if (!result.Completed)
            {
                System.Threading.Thread.Sleep(2000);
                // второе применение
                result = acknowledge(false);
                if (!result.Completed)
                {
                    System.Threading.Thread.Sleep(10000);
                    // третье последнее применение
                    result = acknowledge(true);
                    if (!result.Completed)
                    {
                        // After all three attempts fail, waitTime is set to 15 for the caller; on
                        // success it is left as passed in.
                        waitTime = 15;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Возможно далее можно включить кэш.
        /// </summary>
        /// <returns>пустая строка или текст предупреждения</returns>
        public string CanEnableChash()
        {
            // Returns null when the cache may be reused without warnings, and a warning text
            // otherwise. The cache object is disposed on every path because of the using block.
            using (Modes.DataAccess.ManagerLocalCash cache = new Modes.DataAccess.ManagerLocalCash())
            {
                // проверка что данные в кэше загружены этим же сервером
                if (String.Equals(cache.GetSqlUid(), serviceClient.UserInfoRoles.SqlDataBaseUID.ToString().ToLower()))
                {
                    // установка адреса сервера
                    cache.SetConnectionEndPoin(ServerName);

                    // дошло до рабочего места
                    // может быть один из 3 вариантов
                    // 1. нет автономности                         - все норм
                    // 2. неоказия автономность, данные загрузили: - проверяем нуню версию и наличие пользователя, если все ок - все норм
                    // 3.неоказия автономность, данные удалили:    - до загрузки данных автономности пользователя работал с другим сервером, все норм
                    string warning = null;
                    // 1.
                    if (cache.GetStartOffline() != null)
                    {
                        // 2.
                        Dictionary<string, string> users = cache.GetUsers();

                        // если нет такого пользователя в кэше
                        if (!users.ContainsKey(serviceClient.UserInfoRoles.Login))
                            warning += "Пользователь не участвовал в автономной работе.\nЧасть данных может быть утеряна.\n";

                        // или истек срок кэш данных
                        if (warning == null)
                        {
                            // Cached metadata versions are keyed by model name. Only the two keys
                            // tested below are checked, and any other keys are ignored.
                            Dictionary<string, DateTime> cachedVersions = cache.GetVersionNSI(serviceClient.UserInfoRoles.Login);

                            foreach (var item in cachedVersions)
                            {
                                if (item.Key.Equals("db.model_sz0"))
                                {
                                    // A server version newer than the cached one means the offline
                                    // data was made against older metadata. The loop stops at the
                                    // first such model, so the warning is added only once.
                                    if (serviceClient.GetMetaDataVersion((int)SyncZone.Central) > item.Value)
                                    {
                                        warning += "На сервере версия метаданных старше. Обновите метаданые. В противном случае часть данных автономной работы может быть утеряна.\n";
                                        break;
                                    }
                                }
                                else if (item.Key.Equals("db.model_sz1"))
                                {
                                    // The same check for model 1; break keeps the message from
                                    // repeating when both models are stale.
                                    if (serviceClient.GetMetaDataVersion((int)SyncZone.Inner) > item.Value)
                                    {
                                        warning += "На сервере версия метаданных старше. Обновите метаданые. В противном случае часть данных автономной работы может быть утеряна.\n";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Only null or a warning can be returned here; callers treat null as "all
                    // fine".
                    return warning;
                }
                else if (cache.GetStartOffline() != null)
                    return "Кэш данных проинициализирован другим сервером.\nДанные автономной работы будут утеряны.\n";
            }

            // все хорошо 
            return null;
        }

    }
}

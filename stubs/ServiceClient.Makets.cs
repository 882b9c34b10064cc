// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Makets.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
// Makets 53500 and makets of offline work live in the maket tables (ManagerMaketList), originals in
// MODES_Originals (ManagerOriginalsArchiveCE); accepting writes values through this server's data
// members, so clients hear of the saved data as after SetData53500.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Text;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.DataAccess.OriginalsArchive;
using Modes.MdModules;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
        // Коды событий журнала макетов 53500, которые сервер рассылает сам (остальные - MEventMaket из кода клиента).
        private const int EventMaketReceived = 201;
        private const int EventMaketAccepted = 202;
        private const int EventMaketAcceptCanceled = 203;
        private const int EventMaketDeleted = 207;
        private const int EventMaketDraft = 123;
        // Получен плановый график.
        private const int EventPlanReceived = 851;

        // Коды событий журнала макетов автономной работы.
        private const int EventOffLineMaketChanged = (int)EEventGenerationServiceMessage.egsmOffIlmmediatelyStart;
        private const int EventOffLineMaketDeleted = 254;

        private ManagerMaketList MaketList(ModelType modelType)
        {
            return new ManagerMaketList(Db, modelType, Login);
        }

        /// <summary>
        /// Модель сервера для макетов: значения пишутся через Update этого сервера.
        /// </summary>
        private ManagerModel MaketModel(ModelType modelType)
        {
            return new ManagerModel(new ManagerMetadataCe(Db, ModelType.ModelARM), new ManagerEquipmentsCe(Db, ModelType.ModelARM, Login),
                new ManagerDataProxy(this, ModelType.ModelARM), MaketList(modelType), new ManagerOptions(Db), this, Db, ModelType.ModelARM);
        }

        private AdapterImportSO ImportSO()
        {
            return new AdapterImportSO(this, MaketList(ModelType.ModelARM), new ManagerOptions(Db), null, new ManagerOriginalsArchiveCE(Db), null,
                new ManagerEquipmentsCe(Db, ModelType.ModelARM, Login), new ManagerMetadataCe(Db, ModelType.ModelARM), new ManagerPlansCe(Db), null);
        }

        private void RaiseMaketEvent(int id, MaketListDataSet.MODES_MaketsRow maket, int layer, string message)
        {
            RaiseServiceEvent(new MEventMaket(id)
            {
                Mrid = maket.mrid,
                DTTarget = DateTime.SpecifyKind(maket.dtTarget, DateTimeKind.Utc),
                Task = maket.idTask,
                Layer = layer,
                Sender = maket.sender,
                Message = message,
                User = Login
            });
        }

        private static ResultOperation Failed(string message)
        {
            return new ResultOperation { Completed = false, CompletedMessage = message };
        }

        public ResultOperation SaveOriginal(DateTime dtTarget, int type, int idGate, DateTime dt, byte[] data, byte[] soResponse, string sender)
        {
            new ManagerOriginalsArchiveCE(Db).Save(dtTarget, type, idGate, dt, data, soResponse, sender, null, null, null);
            return new ResultOperation { Completed = true, CompletedMessage = "Оригинал сохранен" };
        }

        /// <summary>
        /// Сохраняет оригинал от имени импортировавшего и разбирает его (ImportOriginalData).
        /// </summary>
        public ResultOperation ImportOriginal(DateTime dtTarget, int type, DateTime dt, byte[] data, byte[] soResponse, Guid importer, Guid autor, int autorNumber)
        {
            int id = new ManagerOriginalsArchiveCE(Db).Save(dtTarget, type, 0, dt, data, soResponse, null, importer, autor, autorNumber);
            return ImportOriginalData(id);
        }

        /// <summary>
        /// Разбор сохраненного оригинала: макет (коды 100-102) становится макетом 53500, плановый график (0-24) - графиком.
        /// </summary>
        public ResultOperation ImportOriginalData(int id)
        {
            OriginalData original = new ManagerOriginalsArchiveCE(Db).GetOriginals(new[] { id }, null, null, true, true).FirstOrDefault();
            if (original == null)
            {
                return Failed("Оригинал " + id + " не найден");
            }
            try
            {
                if (original.Type >= 0 && original.Type <= 24)
                {
                    PlanType planType = default(PlanType);
                    var plan = (ResultOperationSaveOriginal)ImportSO().importPBR(original.DtTarget, (OriginalStorageType)original.Type, original.IdGate, original.Dt,
                        original.Data, original.SoResponse, original.Importer, original.Author, ref planType, false);
                    foreach (string clientId in plan.Statinos)
                    {
                        GenerateEvent(new MEventPG((EventType)EventPlanReceived)
                        {
                            Type = planType, Day = original.DtTarget, Version = plan.Version, idGate = original.IdGate, clientId = clientId,
                            Message = clientId + ": получен плановый график_" + planType, User = Login
                        });
                    }
                    return plan;
                }
                if (original.Type >= 100 && original.Type <= 102)
                {
                    Guid mrid = Guid.Empty;
                    ModesTaskType task = default(ModesTaskType);
                    int layer = 0;
                    ResultOperation result = ImportSO().importMaket(original.DtTarget, (OriginalStorageType)original.Type, original.IdGate, original.Dt, original.Data,
                        original.SoResponse, original.Importer, original.Author, original.Sender, ref mrid, ref task, ref layer, false);
                    MaketListDataSet.MODES_MaketsRow maket = MaketList(ModelType.ModelARM).GetMaketHeaders(mrid).MODES_Makets[0];
                    RaiseMaketEvent(EventMaketReceived, maket, layer, "Получен макет обратного хода");
                    return result;
                }
                return Failed("Оригинал вида " + original.Type + " не разбирается");
            }
            catch (Exception e)
            {
                return Failed("Ошибка разбора оригинала: " + e.Message);
            }
        }

        /// <summary>
        /// Текущие станции сервера (идентификаторы подразделений, параметр CurentStation через ';').
        /// </summary>
        public string[] CurrentCL()
        {
            string value;
            if (!new ManagerOptions(Db).GetSystemOptions(new[] { "CurentStation" }).TryGetValue("CurentStation", out value) || value == null)
            {
                return new string[0];
            }
            return value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Текст оригинала вида type на сутки dtTarget с датой документа dt; null - нет такого.
        /// </summary>
        public string GetMaketOriginal(DateTime dtTarget, OriginalStorageType type, DateTime dt)
        {
            OriginalData original = new ManagerOriginalsArchiveCE(Db).GetOriginals(null, dt, dt, true, false)
                .LastOrDefault(n => n.Type == (int)type && n.DtTarget == DateTime.SpecifyKind(dtTarget, DateTimeKind.Unspecified));
            return original == null || original.Data == null ? null : Encoding.Unicode.GetString(GZipCompressor.Decompress(original.Data));
        }

        partial void GetModelDataMakets(DataQuery query, ref DataModel[] result)
        {
            if (query.ModelType != DataModelType.Original)
            {
                return;
            }
            ManagerOriginalsArchiveCE originals = new ManagerOriginalsArchiveCE(Db);
            DataQueryIds byIds = query as DataQueryIds;
            DataQueryDate byDates = query as DataQueryDate;
            if (byIds != null)
            {
                result = originals.GetOriginals(byIds.Ids ?? new int[0], null, null, byIds.ParamA, byIds.ParamB);
            }
            else if (byDates != null)
            {
                result = originals.GetOriginals(null, byDates.From, byDates.To, byDates.ParamA, byDates.ParamB);
            }
        }

        public void SetGateMaketAnswers(Guid[] mridMakets, string[] answers, string[] comments)
        {
            ManagerMaketList makets = MaketList(ModelType.Mode535_00);
            for (int i = 0; i < mridMakets.Length; i++)
            {
                makets.SetMaketGateAnswer(mridMakets[i], answers != null && i < answers.Length ? answers[i] : null, comments != null && i < comments.Length ? comments[i] : null);
            }
        }

        public ResultOperation SetMaket53500(MaketListDataSet makets)
        {
            try
            {
                MaketList(ModelType.Mode535_00).UpdateMakets(makets, null, null);
            }
            catch (Exception e)
            {
                return Failed("Ошибка сохранения макетов: " + e.Message);
            }
            foreach (MaketListDataSet.MODES_MaketsRow maket in makets.MODES_Makets)
            {
                RaiseMaketEvent(EventMaketReceived, maket, maket.idLayer, "Новый макет");
            }
            return new ResultOperation { Completed = true, CompletedMessage = "Макеты сохранены" };
        }

        public ResultOperation AcceptMaket53500(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept)
        {
            return AcceptMaket(ModelType.Mode535_00, EventMaketAccepted, maketUid, objInners, dt, idLayer, partialAccept);
        }

        public ResultOperation CancelAcceptMaket53500(Guid maketUid)
        {
            return CancelAcceptMaket(ModelType.Mode535_00, EventMaketAcceptCanceled, maketUid);
        }

        /// <summary>
        /// Акцепт: partialAccept - только объекты objInners, иначе весь макет.
        /// </summary>
        private ResultOperation AcceptMaket(ModelType modelType, int eventId, Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept)
        {
            MaketListDataSet ds = MaketList(modelType).GetMakets(new[] { maketUid }, false);
            if (ds.MODES_Makets.Rows.Count == 0)
            {
                return Failed("Макет " + maketUid + " не найден");
            }
            try
            {
                Guid[] updated;
                MaketModel(modelType).AcceptMaket53500(maketUid, partialAccept ? objInners : ds.MODES_MaketObjects.Select(n => n.idObject).ToArray(), dt, idLayer, out updated, UserId, false);
            }
            catch (Exception e)
            {
                return Failed("Ошибка акцепта макета: " + e.Message);
            }
            RaiseMaketEvent(eventId, ds.MODES_Makets[0], idLayer, "Акцепт макета");
            return new ResultOperation { Completed = true, CompletedMessage = "Акцепт выполнен" };
        }

        private ResultOperation CancelAcceptMaket(ModelType modelType, int eventId, Guid maketUid)
        {
            MaketListDataSet ds = MaketList(modelType).GetMaketHeaders(maketUid);
            if (ds.MODES_Makets.Rows.Count == 0)
            {
                return Failed("Макет " + maketUid + " не найден");
            }
            try
            {
                MaketModel(modelType).RejectMaket53500(maketUid, UserId);
            }
            catch (Exception e)
            {
                return Failed("Ошибка отмены акцепта макета: " + e.Message);
            }
            RaiseMaketEvent(eventId, ds.MODES_Makets[0], 0, "Отмена акцепта макета");
            return new ResultOperation { Completed = true, CompletedMessage = "Операция отмены акцепта выполнена" };
        }

        /// <summary>
        /// Перевод макета в папку newStatePosted (категория обработки не меняется), как в автономной работе клиента.
        /// </summary>
        public ResultOperation ChangeMaketStatePosted53500(Guid maketUid, StatePosted newStatePosted, string causeChangeState)
        {
            ManagerMaketList makets = MaketList(ModelType.Mode535_00);
            MaketListDataSet ds = makets.GetMaketHeaders(maketUid);
            if (ds.MODES_Makets.Rows.Count == 0)
            {
                return Failed("Макет " + maketUid + " не найден");
            }
            MaketListDataSet.MODES_MaketsRow maket = ds.MODES_Makets[0];
            int eventId = EventMaketDraft;
            switch (newStatePosted)
            {
                case StatePosted.Sended:
                    eventId = (int)EventType.MaketAccept;
                    break;
                case StatePosted.Rejected:
                    eventId = (int)EventType.MaketReject;
                    break;
                case StatePosted.AutoSended:
                    eventId = (int)EventType.MaketSend;
                    maket.dtSent = DateTime.UtcNow;
                    break;
            }
            maket.state = ManagerMaketList.ConvertMaketStateToInt(newStatePosted, ManagerMaketList.ConvertMaketStateToStateProceed(maket.state));
            makets.UpdateMakets(ds, null, null);
            RaiseMaketEvent(eventId, maket, 0, string.IsNullOrEmpty(causeChangeState) ? newStatePosted.ToString() : causeChangeState);
            return new ResultOperation { Completed = true };
        }

        public ResultOperation ChangeMaketStateProceed53500(Guid maketUid, StateProceed newStateProceed)
        {
            return ChangeMaketStateProceed(ModelType.Mode535_00, maketUid, newStateProceed);
        }

        /// <summary>
        /// Перевод макета в категорию newStateProceed (папка не меняется), как в автономной работе клиента.
        /// </summary>
        private ResultOperation ChangeMaketStateProceed(ModelType modelType, Guid maketUid, StateProceed newStateProceed)
        {
            ManagerMaketList makets = MaketList(modelType);
            MaketListDataSet ds = makets.GetMaketHeaders(maketUid);
            if (ds.MODES_Makets.Rows.Count == 0)
            {
                return Failed("Макет " + maketUid + " не найден");
            }
            MaketListDataSet.MODES_MaketsRow maket = ds.MODES_Makets[0];
            int eventId = EventOffLineMaketChanged;
            switch (newStateProceed)
            {
                case StateProceed.spAccepted:
                    eventId = (int)EEventGenerationServiceMessage.egsmOffLineMaketAccepted;
                    break;
                case StateProceed.spRemoved:
                    eventId = (int)EEventGenerationServiceMessage.egsmOffLineMaketRemoved;
                    break;
            }
            maket.state = ManagerMaketList.ConvertMaketStateToInt(ManagerMaketList.ConvertMaketStateToStatePosted(maket.state), newStateProceed);
            makets.UpdateMakets(ds, null, null);
            RaiseMaketEvent(eventId, maket, 0, newStateProceed.ToString());
            return new ResultOperation { Completed = true };
        }

        public Guid? GetLastMaketByParam(string clientId, int task, DateTime dtTarget, int maketFolder)
        {
            return MaketList(ModelType.Mode535_00).GetLastMaket(clientId, task, dtTarget, (StatePosted)maketFolder);
        }

        public string[] GetStationUnSendMaketByDate(DateTime dtTarget, int task, int? idArea)
        {
            return MaketList(ModelType.Mode535_00).GetStationUnSendMaket(dtTarget, task, idArea);
        }

        /// <summary>
        /// Макеты автономной работы, выгруженные клиентом при синхронизации.
        /// </summary>
        public ResultOperation SetMaketOffLine(MaketListDataSet makets)
        {
            try
            {
                MaketList(ModelType.OfflineModel).UpdateMakets(makets, null, null);
            }
            catch (Exception e)
            {
                return Failed("Ошибка сохранения макетов автономной работы: " + e.Message);
            }
            foreach (MaketListDataSet.MODES_MaketsRow maket in makets.MODES_Makets)
            {
                RaiseMaketEvent(EventOffLineMaketChanged, maket, maket.idLayer, "Новый макет автономной работы");
            }
            return new ResultOperation { Completed = true };
        }

        /// <summary>
        /// Удаление макетов модели modelType (Mode535_00 - макеты 53500, OfflineModel - автономной работы).
        /// </summary>
        public ResultOperation DeleteMaketOffLine(Guid[] makets, ModelType modelType)
        {
            ManagerMaketList list = MaketList(modelType);
            MaketListDataSet ds = list.GetMaketHeaders(makets);
            list.UpdateMakets(null, makets, null);
            int eventId = modelType == ModelType.OfflineModel ? EventOffLineMaketDeleted : EventMaketDeleted;
            foreach (MaketListDataSet.MODES_MaketsRow maket in ds.MODES_Makets)
            {
                RaiseMaketEvent(eventId, maket, 0, "Макет удален");
            }
            return new ResultOperation { Completed = true, CompletedMessage = "Удалено макетов: " + ds.MODES_Makets.Rows.Count };
        }

        public MaketMaketOffLineCross[] GetMaketMaketOffLineCross(Guid[] maketsUid)
        {
            return MaketList(ModelType.OfflineModel).GetMaketCross(maketsUid);
        }

        public ResultOperation AcceptMaketOffLine(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept)
        {
            return AcceptMaket(ModelType.OfflineModel, (int)EEventGenerationServiceMessage.egsmOffLineMaketAccepted, maketUid, objInners, dt, idLayer, partialAccept);
        }

        public ResultOperation CancelAcceptMaketOffLine(Guid maketUid)
        {
            return CancelAcceptMaket(ModelType.OfflineModel, EventOffLineMaketChanged, maketUid);
        }

        public ResultOperation ChangeMaketStateProceedOffLine(Guid maketUid, StateProceed newStateProceed)
        {
            return ChangeMaketStateProceed(ModelType.OfflineModel, maketUid, newStateProceed);
        }

        public MaketListDataSet GetMaketHeaders(ModelType modelType, Guid[] makets)
        {
            return MaketList(modelType).GetMaketHeaders(makets);
        }

        public MaketListDataSet GetMaketHeaders(ModelType modelType, DateTime dtFrom, DateTime dtTo)
        {
            return MaketList(modelType).GetMaketHeaders(dtFrom, dtTo);
        }

        public MaketListDataSet GetMakets(ModelType modelType, Guid[] makets, bool withData)
        {
            return MaketList(modelType).GetMakets(makets, withData);
        }

        public void UpdateMakets(ModelType modelType, MaketListDataSet makets, Guid[] deletedMakets, string author)
        {
            MaketList(modelType).UpdateMakets(makets, deletedMakets, author);
        }
    }
}

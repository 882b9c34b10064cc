/*
 * Tests the maket API online against server "srv" loaded with the base, model and maket scripts,
 * and offline against a cache. It covers storing a model edit as a 53500 maket, accepting it into
 * a layer and cancelling that, changing the posted and proceed states, gate answers and deletion.
 * It also covers offline-work makets and saving originals and importing them as makets or plans.
 * The constructor prepares the server before each test, and Connect then initializes the factory
 * online. Pmax reads parameter Pмакс_общ of unit 1011 from a fresh day slice, so each call shows
 * what is stored now. Journal handlers collect event ids or maket ids, so the tests can check
 * which notifications an operation raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.DataAccess.OriginalsArchive;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// Makets 53500, makets of offline work and originals from the gateway.
    /// </summary>
    public class MaketTests : TestEnvironment
    {
        /// <summary>Day D of model.sql in system time.</summary>
        private static readonly DateTime Day = new DateTime(2024, 1, 14, 21, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Ids of the makets that makets.sql inserts: one 53500 maket and one offline-work maket,
        /// which names the first as its cross maket.
        /// </summary>
        private static readonly Guid Maket53500 = new Guid("6f0a3c1e-1111-4a00-8000-000000000001");
        private static readonly Guid MaketOffLine = new Guid("6f0a3c1e-1111-4a00-8000-000000000002");

        /// <summary>
        /// xUnit creates a new instance for every test, so the three scripts are loaded into the
        /// server before each test.
        /// </summary>
        public MaketTests()
        {
            UseServer("srv", "base.sql", "model.sql", "makets.sql");
        }

        private static IAggregateApi Connect()
        {
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            return ModesAggregateApiFactory.GetAggregateApi();
        }

        /// <summary>
        /// Builds a new slice on every call, so the value reflects the stored layer; the return
        /// type is object because points without a value come back as null.
        /// </summary>
        private static object Pmax(IAggregateApi api, DateTime day, int point)
        {
            return api.GetGenObjectsForDay(day, 0, true).FindGenObjectByIdInner(1011).GetVarParam("Pмакс_общ").GetValue(point);
        }

        /// <summary>A plan-graph original: plans of ST_A (1001) and ST_B (1002).</summary>
        private static XmlDocument PlanGraph()
        {
            var xml = new XmlDocument();
            // Holds two stations: 1001 with values 120 and 125 at points 0 and 1 of factor 1 on
            // object 1011, and 1002 with a single 60 at point 0 on object 1021. The plan-graph
            // checks expect one plan per station and read the 60 back.
            xml.LoadXml("<PlanGraph><Station clientId='ST_A' inner='1001'><Object inner='1011'><Factor id='1'><Point n='0' v='120'/><Point n='1' v='125'/></Factor></Object></Station>" +
                "<Station clientId='ST_B' inner='1002'><Object inner='1021'><Factor id='1'><Point n='0' v='60'/></Factor></Object></Station></PlanGraph>");
            return xml;
        }

        private static HeaderEquipments StationB()
        {
            // Header tree of station 1002 with its object 1021, used to pick station B's plan in
            // GetPlanByDay.
            return new HeaderEquipments { IdInner = 1002, Children = { new HeaderEquipments { IdInner = 1021 } } };
        }

        [Fact]
        public void SetReadAcceptAndCancelMaket53500()
        {
            IAggregateApi api = Connect();
            var journal = new List<int>();
            api.OnMaketJournal53500Modified += (s, e) => journal.Add(e.IdEvent);
            IGenObject station = api.GetGenObjectsForDay(Day, 0, true).GenTree[0];
            // The value 150 at point 2 is set only on the in-memory slice; SetMaket53500 takes it
            // from the station object passed in the query.
            station.Children[0].GetVarParam("Pмакс_общ").SetValue(2, 150.0, false);

            List<Guid> uids;
            // One query yields one maket id; layer 3 and the comment go into the header, and the
            // posted state starts as Draft.
            Assert.True(api.SetMaket53500(new[] { new QuerySaveMaket { objList = new[] { station }, date = Day, idLayer = 3, comment = "тест" } }, out uids, ValueSource.Manual).Completed);
            Guid mrid = Assert.Single(uids);
            IMaketHeader header = Assert.Single(api.GetMaketHeaders(mrid));
            // Checks the target day, area 0, task 1, layer 3, the sender's display name, the
            // comment and the state together.
            Assert.Equal(new object[] { Day, 0, 1, 3, "Тестов Т.Т.", "тест", StatePosted.Draft }, new object[] { header.DtTarget, header.IdArea, header.Id_Task, header.IdLayer, header.Sender, header.Comment, header.StatePosted });
            // A time window around UTC now also finds the new maket.
            Assert.Contains(api.GetMaketHeaders(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1)), n => n.Mrid == mrid);
            // The maket holds the whole station tree (1001, 1011, 1012), while only the station
            // itself is listed as an indivisible object.
            Assert.Equal(new[] { 1001, 1011, 1012 }, api.GetMaketEquipmentInfo(uids)[0].EquipmentInfo.Select(n => n.IdInner));
            Assert.Equal(new[] { 1001 }, api.GetMaketsInfragibleObjects(uids.ToArray())[mrid].EquipmentInfo.Select(n => n.IdInner));
            // Factor 1 of unit 1011 holds 120 and 100 from the model plus the edited 150 at point
            // 2.
            Assert.Equal(new double?[] { 120, 100, 150 }, api.GetMaketEquipment(uids).Single(n => n.IdInner == 1011).Values.Where(n => n.IdParam == 1).Select(n => n.Value));
            Assert.Contains(mrid, api.GetGuidRgt(uids.ToArray(), true));

            // Only unit 1011 is accepted into layer 3; Pmax then reads 150 at point 2, and the
            // unit records layer 3 as accepted.
            Assert.True(api.AcceptMaket(mrid, new[] { 1011 }, Day, 3, true).Completed);
            Assert.Equal(150.0, Pmax(api, Day, 2));
            Assert.Equal(3, api.GetMaketEquipmentInfo(uids)[0].EquipmentInfo.Single(n => n.IdInner == 1011).IdLayerAccepted);

            // the layer gets back what it had: no value at point 2, 120 at point 0
            Assert.True(api.CancelAcceptMaket(mrid).Completed);
            Assert.Null(Pmax(api, Day, 2));
            Assert.Equal(120.0, Pmax(api, Day, 0));
            // Cancelling also clears IdLayerAccepted for the unit.
            Assert.Null(api.GetMaketEquipmentInfo(uids)[0].EquipmentInfo.Single(n => n.IdInner == 1011).IdLayerAccepted);
            // One journal event per operation, in call order: save, accept, cancel; 202 is the
            // acceptance id that the offline test waits for.
            Assert.Equal(new[] { 201, 202, 203 }, journal);
        }

        [Fact]
        public void FoldersCategoriesAnswersAndDeletion()
        {
            IAggregateApi api = Connect();
            var offLineJournal = new List<Guid>();
            // Offline-work journal; line checks below expect it to fire once for the 53500 maket,
            // on the change of its proceed state.
            ModesAggregateApiFactory.GetApiMaketOffLine().OnMaketJournalOffLineModified += (s, e) => offLineJournal.AddRange(e.makets);
            // The last Sended GDP maket of ST_A on Day is Maket53500; asking for Rejected gives
            // null.
            Assert.Equal(Maket53500, api.GetLastMaketByParam("ST_A", ModesTaskType.GDP, Day, StatePosted.Sended));
            Assert.Null(api.GetLastMaketByParam("ST_A", ModesTaskType.GDP, Day, StatePosted.Rejected));
            // Stations with no sent maket for Day; ST_A is absent while Maket53500 counts as sent.
            Assert.Equal(new[] { "ST_B", "ST_C" }, api.GetStationUnSendMaketByDate(Day, ModesTaskType.GDP, 0));

            Assert.True(api.ChangeMaketStatePosted53500(Maket53500, StatePosted.Rejected, "ошибка").Completed);
            Assert.True(api.ChangeMaketStateProceed53500(Maket53500, StateProceed.spAccepted).Completed);
            IMaketHeader header = api.GetMaketHeaders(Maket53500)[0];
            Assert.Equal(StatePosted.Rejected, header.StatePosted);
            Assert.Equal(StateProceed.spAccepted, header.StateProceed);
            Assert.Equal(new[] { Maket53500 }, offLineJournal);
            // Once Maket53500 is rejected, ST_A counts as unsent again.
            Assert.Equal(new[] { "ST_A", "ST_B", "ST_C" }, api.GetStationUnSendMaketByDate(Day, ModesTaskType.GDP, 0));
            // Unknown maket ids give Completed false instead of throwing.
            Assert.False(api.ChangeMaketStatePosted53500(Guid.NewGuid(), StatePosted.Sended).Completed);
            Assert.False(api.ChangeMaketStateProceed53500(Guid.NewGuid(), StateProceed.spRemoved).Completed);

            // Answers pair with maket ids by position; the last argument is passed as null.
            api.SetGateMaketAnswers(new[] { Maket53500 }, new[] { "Принят" }, null);
            Assert.Equal("Принят", api.GetMaketHeaders(Maket53500)[0].GateAnswer);

            Assert.True(api.DeleteMakets(new[] { Maket53500 }).Completed);
            Assert.Empty(api.GetMaketHeaders(Maket53500));
        }

        [Fact]
        public void OfflineWorkMaketsOnline()
        {
            IAggregateApi api = Connect();
            var journal = new List<Guid>();
            ModesAggregateApiFactory.GetApiMaketOffLine().OnMaketJournalOffLineModified += (s, e) => journal.AddRange(e.makets);
            // The window runs from the day before Day to Day, and it holds one offline maket.
            IMaketHeader header = Assert.Single(api.GetMaketOffLineHeaders(Day.AddDays(-1), Day));
            Assert.Equal(MaketOffLine, header.Mrid);
            Assert.Equal(Maket53500, header.CrossMaket);
            Assert.Equal(Maket53500, api.GetMaketOffLineHeaders(new[] { MaketOffLine })[0].CrossMaket);
            // The offline maket holds station 1001 and unit 1011, has 55 as the single value of
            // 1011, and lists only the station as indivisible.
            Assert.Equal(new[] { 1001, 1011 }, api.GetMaketOffLineEquipmentInfo(new[] { MaketOffLine })[0].EquipmentInfo.Select(n => n.IdInner));
            Assert.Equal(55.0, api.GetMaketOffLineEquipment(new[] { MaketOffLine }).Single(n => n.IdInner == 1011).Values.Single().Value);
            Assert.Equal(new[] { 1001 }, api.GetMaketsOffLineInfragibleObjects(new[] { MaketOffLine })[MaketOffLine].EquipmentInfo.Select(n => n.IdInner));
            Assert.Contains(MaketOffLine, api.GetGuidRgtOffLine(new[] { MaketOffLine }, true));

            // Accepting unit 1011 into layer 3 writes 55 at point 3; cancelling removes the value
            // again.
            Assert.True(api.AcceptMaketOffLine(MaketOffLine, new[] { 1011 }, Day, 3, true).Completed);
            Assert.Equal(55.0, Pmax(api, Day, 3));
            Assert.True(api.CancelAcceptMaketOffLine(MaketOffLine).Completed);
            Assert.Null(Pmax(api, Day, 3));
            Assert.True(api.ChangeMaketStateProceedOffLine(MaketOffLine, StateProceed.spRemoved).Completed);
            Assert.Equal(StateProceed.spRemoved, api.GetMaketOffLineHeaders(new[] { MaketOffLine })[0].StateProceed);
            Assert.True(api.DeleteMaketsOffLine(new[] { MaketOffLine }).Completed);
            Assert.Empty(api.GetMaketOffLineHeaders(new[] { MaketOffLine }));
            // Accept, cancel, proceed-state change and delete each raise one offline-journal event
            // for the same maket, four in all.
            Assert.Equal(Enumerable.Repeat(MaketOffLine, 4), journal);
        }

        [Fact]
        public void OriginalsOnlineAreKeptAndImported()
        {
            IAggregateApi api = Connect();
            var received = new List<Guid>();
            api.OnMaketJournal53500Modified += (s, e) => received.AddRange(e.makets);
            // The maket is generated from the second station, 1002, which is why importing it
            // later yields ST_B.
            XmlDocument xml = api.GenerateMaket(api.GetGenObjectsForDay(Day, 0, true).GenTree[1], Day, ModesTaskType.GDP, null, false, SyncZone.Central);
            // Time of the original; it keys GetMaketOriginal and centres the list windows.
            DateTime dt = new DateTime(2024, 1, 14, 12, 0, 0);

            // Storage type 100 is cast from a number; saving alone raises no maket journal event,
            // as checked just below.
            Assert.True(api.SaveOriginal(Day, (OriginalStorageType)100, 1, dt, xml, null, "СО").Completed);
            // With these flags the list carries no Data; the overload by ids with true as its
            // first flag returns the bytes used later for ImportOriginal.
            OriginalData saved = Assert.Single(api.GetОriginals(dt.AddHours(-1), dt.AddHours(1), false, true));
            Assert.Equal("СО", saved.Sender);
            Assert.Null(saved.Data);
            Assert.Equal(xml.OuterXml, api.GetMaketOriginal(Day, (OriginalStorageType)100, dt));
            Assert.Empty(received);

            // Importing the saved original creates one maket for station ST_B and announces it
            // with one journal event.
            Assert.Equal(new[] { "ST_B" }, ((ResultOperationSaveOriginal)api.ImportOriginalData(saved.Id)).Statinos);
            Guid mrid = Assert.Single(received);
            Assert.Equal(new[] { 1002, 1021 }, api.GetMaketEquipmentInfo(new[] { mrid })[0].EquipmentInfo.Select(n => n.IdInner));
            // An id with no original behind it gives Completed false.
            Assert.False(api.ImportOriginalData(99).Completed);

            Guid importer = Guid.NewGuid();
            byte[] data = api.GetОriginals(new[] { saved.Id }, true, false)[0].Data;
            // ImportOriginal takes the raw bytes and an importer id; the id is stored with a
            // second original, second in the full list with null bounds, and one more maket event
            // follows.
            Assert.True(api.ImportOriginal(Day, 100, dt, data, null, importer, Guid.Empty, 7).Completed);
            Assert.Equal(importer, api.GetОriginals(null, null, false, true)[1].Importer);
            Assert.Equal(2, received.Count);
            // Online, CurrentCL answers with a single "-1"; offline it is null.
            Assert.Equal(new[] { "-1" }, api.CurrentCL());

            // a plan-graph original: the server stores a plan per station and announces each
            var plans = new List<string>();
            // Attached only now, so only the plan-graph import is counted.
            api.OnPlanListDataChanged += (s, e) => plans.Add(e.ClientId + " " + e.Version);
            Assert.True(api.SaveOriginal(Day, OriginalStorageType.PlanGraphAccept, 1, dt, PlanGraph(), null, "СО").Completed);
            // The plan-graph original is the last in the full list, so Last picks it for import.
            var pbr = (ResultOperationSaveOriginal)api.ImportOriginalData(api.GetОriginals(null, null, false, true).Last().Id);
            Assert.Equal(new[] { "ST_A", "ST_B" }, pbr.Statinos);
            // One plan-list change per station, each with version 1.
            Assert.Equal(new[] { "ST_A 1", "ST_B 1" }, plans);
            IApiPlan apiPlan = ModesAggregateApiFactory.GetApiPlan();
            Assert.Equal(new[] { "ST_A", "ST_B" }, apiPlan.GetPlanSlice().Select(n => n.clientId));
            // The plan version of station 1002 equals the original's time dt, and plan type 1 for
            // station B yields its only point, 60.
            Assert.Equal(dt, apiPlan.GetPlanVersions(Day, 1002).Single().Version);
            Assert.Equal(new double?[] { 60 }, apiPlan.GetPlanByDay(Day, new[] { (PlanType)1 }, new[] { StationB() }).Select(n => n.Value));
        }

        [Fact]
        public void OfflineSaveOriginalImportsTheMaketAndAcceptsIt()
        {
            // The cache holds the base and model scripts but no makets, and the factory starts
            // offline.
            FillCache("srv", "base.sql", "model.sql");
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", false, false);
            IAggregateApi api = ModesAggregateApiFactory.GetAggregateApi();
            // a day whose first layer (ДНП) is still open
            DateTime day = DateTime.UtcNow.Date.AddDays(5).AddHours(-3);
            // The day is five days ahead, moved back three hours to the system-time start of the
            // day, the same shift that Day uses.
            IGenObject station = api.GetGenObjectsForDay(day, 0, true).GenTree[0];
            station.Children[0].GetVarParam("Pмакс_общ").SetValue(0, 77.0, false);
            XmlDocument xml = api.GenerateMaket(station, day, ModesTaskType.GDP, null, false, SyncZone.Central);
            // The generated XML carries the edited 77 as attribute v of point 0 of param 1 for
            // object 1011.
            Assert.Equal("77", xml.SelectSingleNode("/Maket/Object[@inner='1011']/Param[@id='1']/Point[@n='0']/@v").Value);

            // Acceptance may finish after SaveOriginal returns, so an event is set when the
            // journal reports id 202, and the maket id is taken from that notice.
            var accepted = new ManualResetEventSlim();
            Guid mrid = Guid.Empty;
            api.OnMaketJournal53500Modified += (s, e) => { if (e.IdEvent == 202) { mrid = e.makets.Single(); accepted.Set(); } };
            var result = (ResultOperationSaveOriginal)api.SaveOriginal(day, (OriginalStorageType)100, 1, DateTime.UtcNow, xml, null, "СО");
            Assert.Equal(new[] { "ST_A" }, result.Statinos);
            // Waits at most ten seconds for the acceptance.
            Assert.True(accepted.Wait(10000));
            // The maket was accepted into layer 1, the open first layer of this day.
            Assert.Equal(1, api.GetMaketHeaders(mrid)[0].IdLayer);
            Assert.Equal(77.0, Pmax(api, day, 0));
            // The original is also kept in the local cache archive, as exactly one entry; the
            // cache manager is disposed after the check.
            using (var cache = new ManagerLocalCash())
            {
                Assert.Single(new ManagerOriginalsArchiveCE(cache.DatabaseStorage).GetAll());
            }

            // Offline the posted state can still be changed, and cancelling the acceptance removes
            // the 77 again.
            Assert.True(api.ChangeMaketStatePosted53500(mrid, StatePosted.Sended).Completed);
            Assert.Equal(StatePosted.Sended, api.GetMaketHeaders(mrid)[0].StatePosted);
            Assert.True(api.CancelAcceptMaket(mrid).Completed);
            Assert.Null(Pmax(api, day, 0));

            // the answers of the calls that work only online
            Assert.True(api.ImportOriginal(day, 100, day, null, null, Guid.Empty, Guid.Empty, 0).Completed);
            // Calls that need the server answer with a fixed result offline. ImportOriginalData
            // and DeleteMakets fail, while the reads give null or empty. AcceptMaketOffLine with a
            // 53500 maket id still reports success.
            Assert.False(api.ImportOriginalData(1).Completed);
            Assert.Null(api.CurrentCL());
            Assert.Null(api.GetMaketOriginal(day, (OriginalStorageType)100, day));
            Assert.Empty(api.GetОriginals(null, null, true, true));
            Assert.False(api.DeleteMakets(new[] { mrid }).Completed);
            Assert.Null(api.GetLastMaketByParam("ST_A", ModesTaskType.GDP, day, StatePosted.Sended));
            Assert.Empty(api.GetStationUnSendMaketByDate(day, ModesTaskType.GDP, 0));
            Assert.Empty(api.GetMaketOffLineEquipment(new[] { mrid }));
            Assert.True(api.AcceptMaketOffLine(mrid, new[] { 1011 }, day, 1, true).Completed);

            // a plan-graph original: a plan per station in the cache, announced once per station
            var plans = new List<string>();
            // Each entry is the client id, the plan type as a number, and the version.
            api.OnPlanListDataChanged += (s, e) => plans.Add(e.ClientId + " " + (int)e.Type + " " + e.Version);
            // The original's time, five hours before day, becomes the plan version checked below.
            var pbr = (ResultOperationSaveOriginal)api.SaveOriginal(day, OriginalStorageType.PlanGraphAccept, 1, day.AddHours(-5), PlanGraph(), null, "СО");
            Assert.Equal(new[] { "ST_A", "ST_B" }, pbr.Statinos);
            Assert.Equal(new[] { "ST_A 1 1", "ST_B 1 1" }, plans);
            IApiPlan apiPlan = ModesAggregateApiFactory.GetApiPlan();
            Assert.Equal(day.AddHours(-5), apiPlan.GetPlanVersions(day, 1001).Single().Version);
            Assert.Equal(new double?[] { 60 }, apiPlan.GetPlanByDay(day, new[] { (PlanType)1 }, new[] { StationB() }).Select(n => n.Value));
            // A station with no inner id and no objects cannot be read, so SaveOriginal reports
            // failure.
            var unreadable = new XmlDocument();
            unreadable.LoadXml("<PlanGraph><Station clientId='ST_A'/></PlanGraph>");
            Assert.False(api.SaveOriginal(day, OriginalStorageType.PlanGraphAccept, 1, day, unreadable, null, "СО").Completed);
        }
    }
}

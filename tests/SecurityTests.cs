/*
 * Tests the aggregate API against a server whose data comes from base.sql, model.sql and
 * security.sql, covering users and roles, ZVK requests, SDC packs and business processes. Each
 * test first connects through the static ModesAggregateApiFactory and only then fetches the
 * service it needs, so Connect has to run first. It then asserts what the seeded data should
 * yield. The inherited TestEnvironment gives every test fresh folders and disconnects the factory
 * afterwards. OfflineAnswers is the one test that fills the local cache and initializes offline,
 * to check the answers given without a server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Modes.Api;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using Modes.Sdc;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// Users and roles, ZVK requests, SDC packs and business processes, online and offline.
    /// </summary>
    public class SecurityTests : TestEnvironment
    {
        /// <summary>Day D of model.sql and security.sql (2024-01-15 MSK) in system time.</summary>
        private static readonly DateTime Day = new DateTime(2024, 1, 14, 21, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// These are the uids of an SDC pack and of one of its items, which the SDC test expects
        /// the seeded server data to hold; it looks both up and changes their states.
        /// </summary>
        private static readonly Guid Pack = new Guid("11111111-0000-4000-8000-000000000001");
        private static readonly Guid Sdc1 = new Guid("22222222-0000-4000-8000-000000000001");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a freshly written
        /// srv.sql made of the three scripts joined in this order.
        /// </summary>
        public SecurityTests()
        {
            UseServer("srv", "base.sql", "model.sql", "security.sql");
        }

        /// <summary>
        /// The fourth argument, true, means online; OfflineAnswers passes false and SyncTests uses
        /// the same pair of calls for its online and offline modes.
        /// </summary>
        private static IAggregateApi Connect()
        {
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            return ModesAggregateApiFactory.GetAggregateApi();
        }

        /// <summary>
        /// An id of 0 adds a request, an existing id updates it and an unknown id fails, as
        /// ZVKAddedReadFilteredAndDeleted expects. Every argument except equipment, user state,
        /// creation time and the two powers is fixed, including the period from Day to two hours
        /// later and the text "ЦП-1" that the tests read back.
        /// </summary>
        private static Modes.Common.ResultOperation AddZVK(int id, int equipment, string userState, DateTime created, double power, double powerDown)
        {
            return ModesAggregateApiFactory.GetApiZVK().AddZVK(id, equipment, 1, created, 10, 20, userState, "В работе", "норма", created,
                Day, Day.AddHours(2), null, null, null, null, null, null, "Завод", 1, "ЦП-1", 1, "замена", "", "", "", "", "",
                power, powerDown, "", 0, 3);
        }

        [Fact]
        public void UsersSetListedFoundAndRemoved()
        {
            IAggregateApi api = Connect();
            // The handler collects every rights-change event: SetUsers should raise the first one
            // and RemoveUsers the second.
            var changes = new List<EventUserRigthChange>();
            api.OnUserRigthChange += (s, e) => changes.Add(e);
            // The login is deliberately mixed-case. The card gets role GDP, controls station 1002,
            // and has GDP excluded for that same station.
            var card = new CardUser("Petrov", 0, "Петров П.П.", "Диспетчер", "p@x", "1", "", null, false);
            card.AddRole("GDP");
            card.AddControlledStation(1002);
            card.AddExcludeRole(1002, "GDP");

            api.SetUsers(new[] { card });

            // The seeded role Maket53500 is joined by GDP, which SetUsers creates from the card.
            Assert.Equal(new[] { "GDP", "Maket53500" }, api.GetAllRoles().Select(r => r.Name));
            // Logins are stored lower-cased, so "Petrov" becomes "petrov". The OS login is
            // filtered out because its value differs from machine to machine.
            Assert.Equal(new[] { "petrov", "tester" }, api.GetAllUsers().Select(u => u.Login).Where(l => l != OsLogin));
            // The lookup ignores case: "PETROV" still finds the one user.
            CardUser found = api.GetUsersByLogin(new[] { "PETROV" }).Single();
            Assert.Equal(3, found.UserId);
            Assert.Equal(new[] { "GDP" }, found.Roles);
            Assert.Equal(new[] { 1002 }, found.ControlledStations);
            Assert.Equal(new[] { "GDP" }, found.ExcludeRoles[1002]);
            Assert.Single(changes);
            api.RemoveUsers(new[] { "petrov" });
            Assert.Empty(api.GetUsersByLogin(new[] { "petrov" }));
            Assert.Equal(2, changes.Count);
        }

        [Fact]
        public void ZVKAddedReadFilteredAndDeleted()
        {
            Connect();
            IApiZVK zvk = ModesAggregateApiFactory.GetApiZVK();

            // Id 0 creates a new request in user state "Новая".
            Assert.True(AddZVK(0, 7, "Новая", Day, 150, 40).Completed);
            // A window of one day either side of Day finds the request, which tells the test the
            // id the server assigned.
            IZVKHeader header = zvk.GetZVK53500ByFilter(Day.AddDays(-1), Day.AddDays(1)).Single();
            Assert.Equal("ЦП-1", zvk.GetZVK(header.Id).CondConstruction);
            // The sixth filter argument selects by numeric user state: 1 matches the request while
            // it is "Новая", and 2 matches only after the update below to "Согласована".
            Assert.Single(zvk.GetZVKByFilter(Day, Day, null, new List<int> { 7 }, null, new List<int> { 1 }, null, null));
            Assert.Empty(zvk.GetZVKByFilter(Day, Day, null, null, null, new List<int> { 2 }, null, null));
            // Passing the assigned id updates the same request rather than adding a second one.
            Assert.True(AddZVK((int)header.Id, 7, "Согласована", Day, 150, 40).Completed);
            Assert.Single(zvk.GetZVKByFilter(Day, Day, null, null, null, new List<int> { 2 }, null, null));
            // An id the server does not know is rejected instead of creating a request.
            Assert.False(AddZVK(99, 7, "Новая", Day, 150, 40).Completed);
            Assert.True(zvk.DeleteZVK(header.Id).Completed);
            // The second delete finds nothing left and reports failure.
            Assert.False(zvk.DeleteZVK(header.Id).Completed);
            Assert.Null(zvk.GetZVK(header.Id));
        }

        [Fact]
        public void ZVKMapsMetadataAndTransfers()
        {
            IAggregateApi api = Connect();
            IApiZVK zvk = ModesAggregateApiFactory.GetApiZVK();

            // This maps request object 1 ("ЦП") to inner object 1011, which the equipment list
            // below reports back.
            Assert.True(api.SetZVKMapping(new[] { new ZVKMapping { Id = 1, Name = "ЦП", IdInner = 1011 } }).Completed);
            Assert.Equal(1011, api.GetZVKMapping().Single().IdInner);
            // User states must come back in this order.
            Assert.Equal(new[] { "Новая", "Согласована" }, api.GetZVKMetaData().UserStates.Select(s => s.Name));
            Assert.True(zvk.SetZVKObjectsMap(new List<IZVKObjectMap> { new ZVKObjectMap { Id = 3, Name = "ЦП-3", IdInner = 1001 } }).Completed);
            Assert.Equal("ЦП-3", zvk.GetZVKObjectsMap().Single().Name);
            Assert.Equal(1, zvk.GetZVKParamsMap().Single().IdParam);
            Assert.Equal(1011, zvk.ZVKGetEquipments().Single().IdInner);
            // Both transfer checks depend on the seeded item with ids 5 and 3: it starts with
            // status 2, the reset puts it back to 0, and its content is returned as the JSON text.
            Assert.True(zvk.ZVKSyncDictionary().Completed);
            Assert.Equal(2, zvk.ZVKGetHistoryTransfer().Single().Status);
            Assert.Equal("{\"id\":5}", zvk.ZVKGetTransferItem(5, 3));
            Assert.True(zvk.ZVKResetStatusTransferItem(5, 3).Completed);
            Assert.Equal(0, zvk.ZVKGetHistoryTransfer().Single().Status);
            Assert.True(zvk.ZVKDeleteTransferItem(5, 3).Completed);
            // Once the item is deleted, deleting it again fails.
            Assert.False(zvk.ZVKDeleteTransferItem(5, 3).Completed);
        }

        [Fact]
        public void CheckObjectDataByZVKReportsValuesAboveTheRequestPower()
        {
            IAggregateApi api = Connect();
            // The request carries power 150 and power-down 40 for equipment 7.
            AddZVK(0, 7, "Новая", Day, 150, 40);
            IZVKHeader request = ModesAggregateApiFactory.GetApiZVK().GetZVK53500ByFilter(Day, Day).Single();
            // The unit is taken from the day's slice by inner id, so the check runs on the values
            // stored for Day.
            IGenObject unit = api.GetGenObjectsForDay(Day, 0, true).FindGenObjectByIdInner(1011);

            // The unit's parameters are matched to request fields through the ZVK parameter map.
            var results = api.CheckObjectDataByZVK(unit, request, ModesAggregateApiFactory.GetApiZVK().GetZVKParamsMap());

            // Exactly one result is expected, so every other point and parameter of the unit must
            // pass the check.
            CheckResult error = results.Single();
            Assert.Equal(0, error.PointIndex);
            Assert.Equal("Pмакс_общ", error.GenObjParam.Name);
            Assert.Equal(CheckResultType.Error, error.CheckType);
            Assert.Contains("110", error.Message);
        }

        [Fact]
        public void SdcPacksListedAndTheirStatesKeptInHistory()
        {
            IAggregateApi api = Connect();

            // Widening the period to two days and passing "GOU2" as the third argument narrows the
            // list to "СДК 2" only.
            Assert.Equal(new[] { "СДК 1" }, api.GetSdcList(Day, Day.AddDays(1), null).Result.Select(i => i.Name));
            Assert.Equal(new[] { "СДК 2" }, api.GetSdcList(Day, Day.AddDays(2), new[] { "GOU2" }).Result.Select(i => i.Name));
            // The pack for Day holds two items.
            SdcPackAgrInfo pack = api.GetSdcPackAgrInfo(Day, 4).Result.Single();
            Assert.Equal(2, pack.Items.Length);
            SdcListItem item = api.GetSdcByUid(new[] { Sdc1 }).Result.Single();
            // The new state is set only on the local item object; the call below stores it.
            item.ProceedState = SdcProceedState.Agreed;

            Assert.True(api.SetSdcProceedState(new[] { item }, Pack).Completed);
            pack.ProceedState = SdcProceedState.NotAgreed;
            // The pack's own state is saved separately from its items' states.
            Assert.True(api.SetSdcPackProceedState(pack).Completed);
            Assert.True(api.SetSdcPackDeliveryState(Pack, SdcPackDeliveredState.Delivered, Day, "ok").Completed);

            // Reading the pack back shows the two levels are kept apart: the pack is NotAgreed
            // while item Sdc1 stays Agreed.
            SdcPackAgrInfo saved = api.GetSdcPackAgrInfoByUid(Pack).Result;
            Assert.Equal(SdcPackDeliveredState.Delivered, saved.DeliveryState);
            Assert.Equal(SdcProceedState.NotAgreed, saved.ProceedState);
            Assert.Equal(SdcProceedState.Agreed, saved.Items.First(i => i.Uid == Sdc1).ProceedState);
            Assert.Equal(4, api.GetSdcHistoryByUid(new[] { Pack }).Result.Length);
            // Each history record, whether for the pack or for the item, carries the same user
            // name.
            Assert.All(api.GetSdcHistoryByUid(new[] { Pack, Sdc1 }).Result, c => Assert.Equal("Тестов Т.Т.", c.User));
            Assert.Equal("Пакет 1", api.GetSdcVersionByDay(Day, SdcPurpose.Agreement, "cl1").Single().Description);
            // an unknown pack: the delivery step fails and the approval step is not taken
            Assert.False(api.SetSdcProceedState(new[] { item }, Guid.NewGuid()).Completed);
            // Asking for a uid that does not exist fails rather than returning an empty pack.
            Assert.False(api.GetSdcPackAgrInfoByUid(Guid.NewGuid()).Completed);
        }

        [Fact]
        public void BusinessProcessModelAndStationStages()
        {
            Connect();
            IApiBusinessProcesses bp = ModesAggregateApiFactory.GetApiBusinesProcess();

            // The new GDP process lists station 1003 and is marked as changed, so SetModel stores
            // it.
            var model = new List<BusinessProcess> { new BusinessProcess { Name = "ГДП", Task = ModesTaskType.GDP, Stations = { 1003 }, Changed = true } };
            Assert.True(bp.SetModel(model).Completed);
            // Right after SetModel the process is not yet in the current user's model. It appears
            // once SetBPContent adds station 1001 to process 1.
            Assert.Empty(bp.GetModelByUser());
            Assert.True(bp.SetBPContent(new[] { new BPRefine { IdBP = 1, IdInner = 1001, Include = true } }).Completed);
            // Station 1001, added by the refine, now comes before 1003 in the model's station
            // list.
            Assert.Equal(new[] { 1001, 1003 }, bp.GetModel().Single().Stations);
            Assert.Equal("ГДП", bp.GetModelByUser().Single().Name);

            // This sets stage 2, with its comment, for station 1001 on Day.
            Assert.True(bp.SetBPStationStage(1001, 2, Day, null, "этап", 5).Completed);
            BPStationState stage = bp.GetBPStationStage(1001, Day);
            Assert.Equal(2, stage.Stage);
            Assert.Equal("этап", stage.Comment);
            Assert.Equal(new[] { 2, -1 }, bp.GetSendAbleProcesses(Day, Day, ModesTaskType.GDP).Select(s => s.Stage));
            // Deleting the maket for station 1001 on Day is expected to fail.
            Assert.False(bp.DeleteMaket(Day, 1001).Completed);
            // Once the process is stopped, no business process is active on Day.
            Assert.True(bp.StopBP(stage.IdBP).Completed);
            Assert.Empty(bp.GetActiveBusinessProcess(Day, Day));
            // Deleting the station's process for the day also removes its stage.
            Assert.True(bp.DeleteBPByDay(1001, Day).Completed);
            Assert.Null(bp.GetBPStationStage(1001, Day));
        }

        [Fact]
        public void BlockedProcessIsUnblockedByAnotherUserOnlyWhenForced()
        {
            Connect();
            // The block records its owner, "tester", in BlockedBy.
            Assert.True(ModesAggregateApiFactory.GetApiBusinesProcess().BlockBProcess(1001, Day, 1).Completed);
            Assert.Equal("tester", ModesAggregateApiFactory.GetApiBusinesProcess().GetBPStationStage(1001, Day).BlockedBy);
            ModesAggregateApiFactory.Disconnect();
            // This short overload passes no login, so the second session runs as a user other than
            // tester.
            ModesAggregateApiFactory.Initialize("srv", true, false);
            IApiBusinessProcesses bp = ModesAggregateApiFactory.GetApiBusinesProcess();

            // The other user can neither take the block nor release it normally, and sees no
            // send-able processes while it is held.
            Assert.False(bp.BlockBProcess(1001, Day, 1).Completed);
            Assert.Empty(bp.GetSendAbleProcesses(Day, Day, ModesTaskType.GDP));
            Assert.False(bp.UnBlockBProcess(1001, Day).Completed);
            // A forced unblock with no station succeeds and clears BlockedBy.
            Assert.True(bp.UnBlockBProcess(null, Day, true).Completed);
            Assert.Null(bp.GetBPStationStage(1001, Day).BlockedBy);
        }

        [Fact]
        public void CommandToDpcGoesToTheServerStorage()
        {
            Connect();
            ModesAggregateApiFactory.GetApiBusinesProcess().ProceedCommandToDpc(1011, 1, 80, 2, Day, 1, true);

            // The test reads the server's SQLite file directly, to prove that the command is
            // stored there and not only accepted.
            var server = new Microsoft.Practices.EnterpriseLibrary.Data.Database(Path.Combine(ServerData, "srv.db"));
            DataRow command = server.ExecuteDataSet(server.GetSqlStringCommand("select * from MODES_DpcCommands")).Tables[0].Rows.Cast<DataRow>().Single();
            // The stored value and inner id are the 80 and 1011 passed to ProceedCommandToDpc.
            Assert.Equal(80, Convert.ToInt32(command["value"]));
            Assert.Equal(1011, Convert.ToInt32(command["inner"]));
        }

        [Fact]
        public void OfflineAnswers()
        {
            // The cache holds only base.sql, marked as loaded from "srv", and the factory starts
            // offline (false).
            FillCache("srv", "base.sql");
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", false, false);
            IAggregateApi api = ModesAggregateApiFactory.GetAggregateApi();
            IApiBusinessProcesses bp = ModesAggregateApiFactory.GetApiBusinesProcess();

            // Offline, the full user list is null, yet a lookup for any login returns the cached
            // tester card.
            Assert.Null(api.GetAllUsers());
            CardUser me = api.GetUsersByLogin(new[] { "someone" }).Single();
            Assert.Equal("tester", me.Login);
            // Tester's controlled stations are the same 1001 and 1002 that the send-able process
            // list returns below.
            Assert.Equal(new[] { 1001, 1002 }, me.ControlledStations);
            Assert.Empty(api.GetZVKMapping());
            // Offline, ZVK and SDC reads return empty results and writes fail.
            Assert.False(api.SetZVKMapping(new ZVKMapping[0]).Completed);
            Assert.Empty(api.GetZVKMetaData().Categories);
            // GetZVK still returns an object carrying the requested id.
            Assert.Equal(5, ModesAggregateApiFactory.GetApiZVK().GetZVK(5).Id);
            Assert.False(AddZVK(0, 7, "Новая", Day, 1, 0).Completed);
            Assert.Empty(api.CheckObjectDataByZVK(null, null, null));
            Assert.Empty(api.GetSdcVersionByDay(Day, SdcPurpose.Agreement, "cl1"));
            // Offline, a block reports "авт" as its message and creates no stage for the station.
            Assert.Equal("авт", bp.BlockBProcess(1001, Day, 1).CompletedMessage);
            Assert.Null(bp.GetBPStationStage(1001, Day));
            Assert.Equal(new[] { 1001, 1002 }, bp.GetSendAbleProcesses(Day, Day, ModesTaskType.GDP).Select(s => s.IdInner));
        }
    }
}

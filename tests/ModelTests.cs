/*
 * Checks the day model read and written through the aggregate API, online against server "srv"
 * loaded with the base and model scripts. It covers the generation-object tree with its constant
 * and variable parameters, the object tree cut by user rights, per-day object data and parameter
 * metadata edits. It also covers saving data with history, comments and deletion, the equipment
 * tree by day, and station locks. The constructor loads the server before each test, Connect
 * starts the factory online, and OfflineSaveGoesToTheCache fills a cache and starts offline
 * instead. After a write, values are read back through a fresh slice from Pmax, so the checks see
 * stored state rather than the edited objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// The model of the day: generation objects, equipment, metadata, saving data and station locks.
    /// </summary>
    public class ModelTests : TestEnvironment
    {
        /// <summary>Day D of model.sql (2024-01-15 MSK) in system time, and the next day.</summary>
        private static readonly DateTime Day = new DateTime(2024, 1, 14, 21, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime NextDay = Day.AddDays(1);

        public ModelTests()
        {
            UseServer("srv", "base.sql", "model.sql");
        }

        private static IAggregateApi Connect()
        {
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            return ModesAggregateApiFactory.GetAggregateApi();
        }

        [Fact]
        public void GenObjectsForDayGiveTheTreeWithTheDayValues()
        {
            IModesTimeSlice slice = Connect().GetGenObjectsForDay(Day, 0, true);

            // Three stations; a grid step of 3600 seconds gives the 24 points of Pмакс_общ, and 24
            // × 3600 = 86400 covers one day.
            Assert.Equal(new[] { 1001, 1002, 1003 }, slice.GenTree.Select(n => n.IdInner));
            Assert.Equal(3600, slice.GridStep);
            Assert.Equal(new DateTime(2024, 2, 1), slice.DtTo);
            IGenObject station = slice.GenTree[0];
            Assert.True(station.GenObjType.IsInfrangible);
            Assert.Equal(new[] { 1011, 1012 }, station.Children.Select(n => n.IdInner));
            IGenObject unit = slice.FindGenObjectByIdInner(1011);
            Assert.Same(station, unit.Owner);
            Assert.Equal("rge_ges", unit.GenObjType.Name);
            // The constant parameter is read as a boxed true.
            Assert.Equal(true, unit.GetConstParam("Pдг_const").GetValue());
            IVarParam pmax = unit.GetVarParam("Pмакс_общ");
            Assert.Equal(24, pmax.PointCount);
            Assert.Equal(120.0, pmax.GetValue(0));
            // Point 0 keeps its source, Manual; point 2 has no value and reads null.
            Assert.Equal(ValueSource.Manual, pmax.GetPointInfo(0).PointSource);
            Assert.Equal(100.0, pmax.GetValue(1));
            Assert.Null(pmax.GetValue(2));
            IVarParamEnum state = (IVarParamEnum)station.GetVarParam("Состояние");
            // The station state has its own point count, 12, unlike the 24 of Pмакс_общ.
            Assert.Equal(12, state.PointCount);
            Assert.Equal(1, state.GetValue(0));
            // Enum values are looked up by key, and the description differs from the key.
            Assert.Equal("В ремонте", state.EnumValues["Ремонт"].Description);
        }

        [Fact]
        public void ObjectsTreeIsCutByRightsAndHeaderEquipmentsHaveBothForms()
        {
            IAggregateApi api = Connect();
            DateTime from;
            DateTime? to;

            // tester accepts stations 1001 and 1002 only
            Assert.Equal(new[] { 1001, 1002 }, api.GetObjectsTreeForDay(Day, 0, out from, out to).Select(n => n.IdInner));
            Assert.Equal(new DateTime(2020, 1, 1), from);
            Assert.Equal(new DateTime(2024, 2, 1), to);
            Assert.Equal(new[] { 1001, 1002, 1003 }, api.GetObjectsTreeForDay(Day, 0, out from, out to, 0, false).Select(n => n.IdInner));

            // Header equipment has both forms: roots for a target day with their children, and a
            // flat list of type 2 filtered by a start date, which drops 1012 and adds 1021.
            IList<HeaderEquipments> roots = api.GetHeaderEquipments(0, dtTarget: Day);
            Assert.Equal(new[] { 1001, 1002, 1003 }, roots.Select(n => n.IdInner));
            Assert.Equal(new[] { 1011, 1012 }, roots[0].Children.Select(n => n.IdInner));
            // units of the zone still in service from April 2024 (1012 left on 1 March)
            Assert.Equal(new[] { 1011, 1021 }, api.GetHeaderEquipments(0, idType: 2, dtStart: new DateTime(2024, 4, 1)).Select(n => n.IdInner));
        }

        [Fact]
        public void ObjectDataCoversEachDay()
        {
            // A two-day request gives one entry per day: three values on the first day and a
            // single 130 on the second.
            ObjectDataSlice data = Connect().GetObjectData(new[] { 1011 }, new DateTime(2024, 1, 15), new DateTime(2024, 1, 16));

            Assert.Equal(2, data.Data.Length);
            Assert.Equal(3, data.Data[0].MODES_VarVal.Count);
            Assert.Equal(130.0, data.Data[1].MODES_VarVal.Single().value);
        }

        [Fact]
        public void ParamEditsChangeTheMetadata()
        {
            IAggregateApi api = Connect();
            int nsiUpdates = 0;
            api.OnUpdateNsi += (s, e) => nsiUpdates++;
            // Reads the variable parameters of object type 2 for Day on each call, so it reflects
            // the latest metadata.
            Func<IEnumerable<string>> unitParams = () => api.GetObjectTypeParams(Day, 0).Single(n => n.Id == 2).VarParams.Select(n => n.Name);
            Assert.Equal(new[] { "Pмакс_общ", "Pмин_общ" }, unitParams());

            // The metadata version starts at the model's first date and moves to the start date
            // given to AddVarParam.
            Assert.Equal(new DateTime(2020, 1, 1), api.GetVersionMetadata(0));
            Assert.True(api.AddParam("Qген", 1, "Q").Completed);
            Assert.Contains(api.GetMetadataByDay(Day, 0).MODES_Params, n => n.name == "Qген");
            int idParam = api.GetAllParams().Single(n => n.Name == "Qген").Id;
            // AddParam creates the catalogue parameter and AddVarParam binds it to type 2; each
            // raises one OnUpdateNsi, hence the count of 2.
            Assert.True(api.AddVarParam(2, idParam, false, new DateTime(2021, 1, 1), null, true, false, null, null, 0, 5, "реактивная", new List<int> { 0 }, 0, new List<int> { 1 }).Completed);
            Assert.Equal(new[] { "Pмакс_общ", "Pмин_общ", "Qген" }, unitParams());
            Assert.Equal(2, nsiUpdates);
            Assert.Equal(new DateTime(2021, 1, 1), api.GetVersionMetadata(0));

            VarParamPropertyes incarnation = api.GetAllVarReincarnations(2, "Qген", 0).Single();
            Assert.Equal(new[] { 1 }, incarnation.IdTasks);
            // Ending the incarnation before Day removes it from the Day view, while the
            // incarnation keeps the new Dt2.
            incarnation.Dt2 = new DateTime(2024, 1, 1);
            Assert.True(api.EditVarParam(new[] { incarnation }).Completed);
            Assert.Equal(new[] { "Pмакс_общ", "Pмин_общ" }, unitParams());
            Assert.Equal(new DateTime(2024, 1, 1), api.GetAllVarReincarnations(2, "Qген", 0).Single().Dt2);

            // The variable parameter is deleted first, then the catalogue parameter it uses.
            Assert.True(api.DelVarParam(incarnation.Id).Completed);
            Assert.Empty(api.GetAllVarReincarnations(2, "Qген", 0));
            Assert.True(api.DelParam(idParam).Completed);
            Assert.DoesNotContain(api.GetAllParams(), n => n.Name == "Qген");
        }

        [Fact]
        public void SavedDataIsShownWithHistoryCommentAndDeleted()
        {
            IAggregateApi api = Connect();
            Modes.Api.IApiMaket53500 maket = ModesAggregateApiFactory.GetApiMaket53500();
            var modified = new List<EventRefreshData53500>();
            api.OnData53500Modified += (s, e) => modified.Add(e);
            IGenObject unit = api.GetGenObjectsForDay(Day, 0, true).FindGenObjectByIdInner(1011);
            // The 77 at point 5 is set only on the in-memory unit; SaveData53500 takes it from the
            // objects in the query.
            unit.GetVarParam("Pмакс_общ").SetValue(5, 77.0, false);

            // With LayerOffset 600 the history records the value in layer 3; one
            // OnData53500Modified follows.
            ResultOperation result = api.SaveData53500(new[] { new QuerySaveData { date = Day, objList = new[] { unit }, LayerOffset = 600, modesSource = ValueSource.Manual } });

            Assert.True(result.Completed);
            Assert.Single(modified);
            Assert.Equal(77.0, Pmax(api).GetValue(5));
            // RefreshGenObjects reloads the unit: the manual-edit flag at point 5 is cleared,
            // while the stored source stays Manual.
            api.RefreshGenObjects(new[] { unit }, 0, 1, Day);
            Assert.False(unit.GetVarParam("Pмакс_общ").IsManualyEdited(5));
            Assert.Equal(ValueSource.Manual, unit.GetVarParam("Pмакс_общ").GetPointInfo(5).PointSource);
            // The history entry holds the value, layer 3 and the login of the user who saved it.
            HistoryValue change = maket.GetHistory53500(1011, 1, Day).Single();
            Assert.Equal(77.0, change.Value);
            Assert.Equal(3, change.LayerId);
            Assert.Equal("tester", change.UserName);

            // A comment is stored per object, parameter, day and layer, and it is read back with
            // the same key.
            maket.SetComment53500(1011, 1, Day, 3, "проверка");
            CommentInfo comment = maket.GetComment53500(1011, 1, Day, 3);
            Assert.Equal("проверка", comment.Comment);
            Assert.Equal("tester", comment.UserName);

            // the manual values of layer 3 go; point 0 falls back to layer 2
            Assert.True(maket.DeleteData53500(new[] { 1011 }, 3, (int)ValueSource.Manual, Day).Completed);
            IVarParam pmax = Pmax(api);
            Assert.Null(pmax.GetValue(5));
            Assert.Equal(100.0, pmax.GetValue(0));
            Assert.Equal(3, maket.GetHistory53500(1011, 1, Day).Length);

            // PrepareForEdit makes the current values the starting point: nothing is left to save
            unit.GetVarParam("Pмакс_общ").SetValue(6, 5.0, false);
            // PrepareForEdit runs after the edit, so 5.0 becomes the starting point and the save
            // that follows does not store it.
            maket.PrepareForEdit(new[] { unit });
            api.SaveData53500(new[] { new QuerySaveData { date = Day, objList = new[] { unit }, LayerOffset = 600, modesSource = ValueSource.Manual } });
            Assert.NotEqual(5.0, Pmax(api).GetValue(6));
        }

        private static IVarParam Pmax(IAggregateApi api)
        {
            // Builds a fresh slice on each call, so earlier in-memory edits do not show.
            return api.GetGenObjectsForDay(Day, 0, true).FindGenObjectByIdInner(1011).GetVarParam("Pмакс_общ");
        }

        [Fact]
        public void EquipmentTreeFollowsTheDayAsked()
        {
            Connect();
            // The NSI cache is reset first, so each tree below is built for the day it is asked
            // for.
            new ModesAggregateApi.NsiStorage().ResetCache();
            // GetFlatList flattens every root, so unit ids are found at any depth of the tree.
            Func<DateTime, IEnumerable<int>> tree = dt => new ModesAggregateApi.NsiStorage().GetEquipmentTree(dt, 1, 0, 1).GenTree.SelectMany(n => n.GetFlatList()).Select(n => n.IdInner);

            Assert.Contains(1012, tree(Day));
            // ГА-2 is out of service from March on
            Assert.DoesNotContain(1012, tree(new DateTime(2024, 3, 4, 21, 0, 0, DateTimeKind.Utc)));
        }

        [Fact]
        public void StationsAreLockedAndReleased()
        {
            IAggregateApi api = Connect();
            var station = new List<TaskToLock> { new TaskToLock { IdInnerObject = 1001, DT = Day } };

            // BlockStations returns the locks it could not take; an empty result means tester now
            // holds the lock row, which ResetBlockStations removes.
            Assert.Empty(api.BlockStations(station));
            Assert.Equal(new[] { "tester" }, ServerLocks(1001));
            api.ResetBlockStations(station);
            Assert.Empty(ServerLocks(1001));
        }

        [Fact]
        public void LockMistakes()
        {
            IAggregateApi api = Connect();
            // A lock held by another user on station 1002 for Day is written straight into the
            // lock table.
            ServerSql("insert into MODES_StationLocks (idObject, dt, login, lockTime) values (1002, '2024-01-14 21:00:00', 'other', '2024-01-14 08:00:00')");

            // The conflict comes back as InfoLock with the holder and the station name, not as an
            // exception.
            InfoLock locked = api.BlockStations(new List<TaskToLock> { new TaskToLock { IdInnerObject = 1002, DT = Day } }).Single();
            Assert.Equal("other", locked.User);
            Assert.Equal("Станция Б", locked.ObjectName);
            // A Local-kind day and an instant three hours after Day both throw
            // ModesCommonExeption, so the day is expected as the UTC instant of its start.
            Assert.Throws<ModesCommonExeption>(() => api.BlockStations(new List<TaskToLock> { new TaskToLock { IdInnerObject = 1001, DT = DateTime.SpecifyKind(Day, DateTimeKind.Local) } }));
            Assert.Throws<ModesCommonExeption>(() => api.BlockStations(new List<TaskToLock> { new TaskToLock { IdInnerObject = 1001, DT = Day.AddHours(3) } }));
        }

        [Fact]
        public void OfflineSaveGoesToTheCache()
        {
            FillCache("srv", "base.sql", "model.sql");
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", false, false);
            IAggregateApi api = ModesAggregateApiFactory.GetAggregateApi();
            // Offline the slice comes from the cache. The value set at point 5 is then saved by
            // two queries with offsets 600 and -420, and both are accepted.
            IGenObject unit = api.GetGenObjectsForDay(Day, 0, true).FindGenObjectByIdInner(1011);
            unit.GetVarParam("Pмакс_общ").SetValue(5, 55.0, false);

            // the same unit in two queries of other layers
            Assert.True(api.SaveData53500(new[] { new QuerySaveData { date = Day, objList = new[] { unit }, LayerOffset = 600, modesSource = ValueSource.Manual },
                new QuerySaveData { date = Day, objList = new[] { unit }, LayerOffset = -420, modesSource = ValueSource.Manual } }).Completed);

            Assert.Equal(55.0, Pmax(api).GetValue(5));
            // offline the station is only checked: planning of a past day is over
            Assert.Equal("Планирование завершено", api.BlockStations(new List<TaskToLock> { new TaskToLock { IdInnerObject = 1001, DT = Day } }).Single().Message);
        }

        private string[] ServerLocks(int idObject)
        {
            // Logins of the lock rows for one object, read straight from the server table; the int
            // id is concatenated into the SQL.
            return ServerSql("select login from MODES_StationLocks where idObject = " + idObject).ToArray();
        }
    }
}

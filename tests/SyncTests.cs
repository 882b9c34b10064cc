/*
 * Tests how the local cache is synchronized with server "srv": filling an empty cache, uploading
 * offline edits on the next synchronize, keeping offline work that cannot be read, going on after
 * ReInitialize, dropping a cache from another server, and the warnings of CanEnableChash. The
 * helpers switch the static factory online or offline, turn SynchronizeCache on and poll the cache
 * database. Setting SynchronizeCache uploads before it returns, but the download then runs in the
 * background and writes the same cache file. Every later check of the cache therefore goes through
 * WaitFor, and Offline and Dispose wait for the download to stop, so no test reads a half-written
 * cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// Local cache synchronization: the upload of offline work, the download into the cache, and
    /// whether the cache can be used (CanEnableChash).
    /// </summary>
    public class SyncTests : TestEnvironment
    {
        /// <summary>
        /// ServerUid is the database id that server "srv" is expected to report; Synchronize waits
        /// until the cache records it. OtherUid differs from it, so a cache written with OtherUid
        /// counts as loaded by another server.
        /// </summary>
        private const string ServerUid = "5d0c8a43-2f6e-4a31-9b7c-0e8f3d6a1b20";
        private const string OtherUid = "11111111-2222-4333-8444-555555555555";

        /// <summary>Day D of model.sql (2024-01-15 MSK) in system time.</summary>
        private static readonly DateTime Day = new DateTime(2024, 1, 14, 21, 0, 0, DateTimeKind.Utc);

        public SyncTests()
        {
            // Unlike SecurityTests, this server has no security.sql data.
            UseServer("srv", "base.sql", "model.sql");
        }

        public override void Dispose()
        {
            base.Dispose();
            // the background download ends once the client leaves the server
            WaitFor(() => !ModesAggregateApiFactory.GetAggregateApi().SynchronizeCache);
        }

        private static IAggregateApi Online()
        {
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            return ModesAggregateApiFactory.GetAggregateApi();
        }

        private static IAggregateApi Offline()
        {
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", false, false);
            IAggregateApi api = ModesAggregateApiFactory.GetAggregateApi();
            // The wait ensures no background download is still writing the cache when the caller
            // reads from it.
            WaitFor(() => !api.SynchronizeCache);
            return api;
        }

        /// <summary>Turns synchronization on and waits for the first download to end.</summary>
        private static void Synchronize(IAggregateApi api)
        {
            // A first download counts as finished once the cache records the server's uid and
            // holds no offline start time.
            api.SynchronizeCache = true;
            WaitFor(() =>
            {
                using (var cache = new ManagerLocalCash())
                {
                    return cache.GetSqlUid() == ServerUid && cache.GetStartOffline() == null;
                }
            });
        }

        private static void WaitFor(Func<bool> condition)
        {
            // WaitFor checks the condition every 100 ms and fails the test with "timed out" after
            // 60 seconds. The condition is always tried at least once before the deadline is
            // checked.
            DateTime until = DateTime.UtcNow.AddSeconds(60);
            while (!Try(condition))
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Any exception counts as "not yet", so reads that clash with the download are simply
        /// retried.
        /// </summary>
        private static bool Try(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception)
            {
                // the cache is being written by the download
                return false;
            }
        }

        [Fact]
        public void SynchronizeFillsAnEmptyCacheForOfflineWork()
        {
            // a String parameter of the units, with a text value on the server
            File.AppendAllText(Path.Combine(ServerData, "srv.sql"), "INSERT INTO MODES_ValueTypes (id, name) VALUES (5, 'String'); INSERT INTO MODES_Params (id, name, idValueType, xmlTag) VALUES (7, 'Примечание', 5, 'Note'); " +
                "INSERT INTO MODES_ObjectTypeParams (id, idObjectType, idParam, isConst, dt1, dt2, ord, step) VALUES (7, 2, 7, 0, '2020-01-01 00:00:00', NULL, 4, 0); INSERT INTO MODES_ObjectTypeParamAreas (idObjectTypeParam, idArea) VALUES (7, 0); " +
                "INSERT INTO MODES_VarVal (idObject, idParam, dt, point, idLayer, idSource, value) VALUES (1011, 7, '2024-01-14 21:00:00', 0, 2, 0, 'пусконаладка');");
            // Setting the flag does not switch it off after the first download: it stays true.
            IAggregateApi api = Online();
            Synchronize(api);
            Assert.True(api.SynchronizeCache);

            api = Offline();

            Assert.True(ModesAggregateApiFactory.OfflineWork);
            // Offline answers come entirely from the cache: four layers, three stations, the
            // numeric value 120 and the text value written only to the server file.
            Assert.Equal(4, api.GetLayers().Count);
            IModesTimeSlice slice = api.GetGenObjectsForDay(Day, 0, true);
            Assert.Equal(new[] { 1001, 1002, 1003 }, slice.GenTree.Select(n => n.IdInner));
            Assert.Equal(120.0, slice.FindGenObjectByIdInner(1011).GetVarParam("Pмакс_общ").GetValue(0));
            Assert.Equal("пусконаладка", slice.FindGenObjectByIdInner(1011).GetVarParam("Примечание").GetValue(0));
            using (var cache = new ManagerLocalCash())
            {
                // The download also records the server's endpoint and the logged-in user.
                Assert.Equal(new[] { "srv" }, cache.GetConnectionEndPoins());
                Assert.Equal(new[] { "tester" }, cache.GetUsers().Keys);
            }
        }

        [Fact]
        public void OfflineWorkReachesTheServerOnTheNextSynchronize()
        {
            Synchronize(Online());
            IAggregateApi api = Offline();
            IGenObject station = api.GetGenObjectsForDay(Day, 0, true).GenTree[0];
            // Point 5 of the first unit is set to 55 and saved offline as data; the second unit's
            // 44 goes into a maket on layer 3, whose uid is returned in uids.
            station.Children[0].GetVarParam("Pмакс_общ").SetValue(5, 55.0, false);
            Assert.True(api.SaveData53500(new[] { new QuerySaveData { date = Day, objList = new[] { station.Children[0] }, LayerOffset = 600, modesSource = ValueSource.Manual } }).Completed);
            System.Collections.Generic.List<Guid> uids;
            station.Children[1].GetVarParam("Pмакс_общ").SetValue(5, 44.0, false);
            Assert.True(api.SetMaket53500(new[] { new QuerySaveMaket { objList = new[] { station }, date = Day, idLayer = 3, comment = "автоном" } }, out uids, ValueSource.Manual).Completed);
            // ГА-2 is renamed on the server meanwhile: its values have no server object to go to
            ServerSql("update MODES_Objects set name = '9' where [inner] = 1012");

            api = Online();
            // The upload runs inside the setter, so the assertions that follow can read the
            // uploaded makets straight away.
            api.SynchronizeCache = true;

            IMaketHeader maket = Assert.Single(api.GetMaketHeaders(uids[0]));
            // The uploaded maket's comment gains the prefix "АВТ: ", and unit 1012 is missing
            // because no server object matches it any more.
            Assert.Equal("АВТ: автоном", maket.Comment);
            Assert.DoesNotContain(api.GetMaketEquipment(uids), n => n.IdInner == 1012);
            // The offline data save arrives as an offline maket header created within the last
            // hour, with the station name in its comment and layer 3.
            IMaketHeader data = Assert.Single(api.GetMaketOffLineHeaders(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1)));
            Assert.Equal("Станции: Станция А", data.Comment);
            Assert.Equal(3, data.IdLayer);
            // the maket holds the station and its objects' values, among them the one saved offline
            IList<IMaketEquipment> equipment = api.GetMaketOffLineEquipment(new[] { data.Mrid });
            Assert.Contains(equipment, n => n.IdInner == 1001);
            Assert.Equal(55.0, equipment.Single(n => n.IdInner == 1011).Values.Single(n => n.IdParam == 1 && n.Point == 5).Value);
            // the cache is loaded again from the server: the offline work is done with
            WaitFor(() =>
            {
                using (var cache = new ManagerLocalCash())
                {
                    // The upload is done with once the offline start mark is cleared and the
                    // reloaded cache holds exactly one row for that maket.
                    return cache.GetStartOffline() == null && new ManagerMaketList(cache.DatabaseStorage, ModelType.OfflineModel, "tester").GetMaketHeaders(data.Mrid).MODES_Makets.Rows.Count == 1;
                }
            });
        }

        [Fact]
        public void OfflineWorkThatCannotBeReadIsKept()
        {
            Synchronize(Online());
            // Going offline marks the start of offline work in the cache.
            Offline();
            using (var cache = new ManagerLocalCash())
            {
                // Dropping the objects table makes the offline work unreadable.
                ManagerLocalCash.ExecuteScript(cache.DatabaseStorage, "DROP TABLE MODES_Objects;");
            }
            IAggregateApi api = Online();

            // The setter throws, and the offline start mark stays in place, so the work is not
            // discarded.
            Assert.ThrowsAny<Exception>(() => api.SynchronizeCache = true);
            using (var cache = new ManagerLocalCash())
            {
                Assert.NotNull(cache.GetStartOffline());
            }
        }

        [Fact]
        public void SynchronizeGoesOnAfterReInitialize()
        {
            IAggregateApi api = Online();
            Synchronize(api);
            // After ReInitialize the flag is set again so that synchronization goes on.
            ModesAggregateApiFactory.ReInitialize();
            api.SynchronizeCache = true;

            IGenObject unit = api.GetGenObjectsForDay(Day, 0, true).FindGenObjectByIdInner(1011);
            unit.GetVarParam("Pмакс_общ").SetValue(5, 66.0, false);
            Assert.True(api.SaveData53500(new[] { new QuerySaveData { date = Day, objList = new[] { unit }, LayerOffset = 600, modesSource = ValueSource.Manual } }).Completed);
            // An online save should reach the cache through the running synchronization, so the
            // test waits for the row of point 5 to appear.
            WaitFor(() =>
            {
                using (var cache = new ManagerLocalCash())
                {
                    return cache.DatabaseStorage.ExecuteScalar(cache.DatabaseStorage.GetSqlStringCommand("select value from MODES_VarVal where idObject = 1011 and point = 5")) != null;
                }
            });

            Assert.Equal(66.0, Offline().GetGenObjectsForDay(Day, 0, true).FindGenObjectByIdInner(1011).GetVarParam("Pмакс_общ").GetValue(5));
        }

        [Fact]
        public void CacheOfAnotherServerIsReloadedWithoutUpload()
        {
            // The cache claims another server and has offline work pending. Its maket has a change
            // time far in the future, so it would count as new if it were uploaded.
            FillCache(OtherUid, true);
            using (var cache = new ManagerLocalCash())
            {
                ManagerLocalCash.ExecuteScript(cache.DatabaseStorage, "INSERT INTO MODES_Makets (mrid, kind, dtTarget, idArea, idTask, idLayer, sender, dtChanged) " +
                    "VALUES ('6f0a3c1e-2222-4a00-8000-000000000009', 0, '2024-01-14 21:00:00', 0, 1, 3, 'ST_A', '2100-01-01 00:00:00');");
            }
            IAggregateApi api = Online();

            Synchronize(api);

            // The maket is neither uploaded to the server nor kept in the reloaded cache.
            Assert.Empty(api.GetMaketHeaders(new Guid("6f0a3c1e-2222-4a00-8000-000000000009")));
            using (var cache = new ManagerLocalCash())
            {
                Assert.Empty(new ManagerMaketList(cache.DatabaseStorage, ModelType.ModelARM, "tester").GetMaketHeaders(new Guid("6f0a3c1e-2222-4a00-8000-000000000009")).MODES_Makets);
            }
        }

        /// <summary>
        /// Without offline work there is no warning, whichever server filled the cache. With
        /// offline work, a warning is given when the user is missing from the cache, when the
        /// cache's NSI version is older than the server's, or when the cache belongs to another
        /// server.
        /// </summary>
        [Theory]
        [InlineData(ServerUid, false, false, false, null)]
        [InlineData(ServerUid, true, false, false, null)]
        [InlineData(ServerUid, true, true, false, "Пользователь не участвовал в автономной работе.\nЧасть данных может быть утеряна.\n")]
        [InlineData(ServerUid, true, false, true, "На сервере версия метаданных старше. Обновите метаданые. В противном случае часть данных автономной работы может быть утеряна.\n")]
        [InlineData(OtherUid, true, false, false, "Кэш данных проинициализирован другим сервером.\nДанные автономной работы будут утеряны.\n")]
        [InlineData(OtherUid, false, false, false, null)]
        public void CanEnableChashWarns(string cacheUid, bool offlineWork, bool userMissing, bool newerMetadata, string expected)
        {
            FillCache(cacheUid, offlineWork);
            using (var cache = new ManagerLocalCash())
            {
                if (userMissing)
                    ManagerLocalCash.ExecuteScript(cache.DatabaseStorage, "DELETE FROM MODES_Users WHERE login = 'tester';");
                if (newerMetadata)
                    cache.SetVersionNSI("db.model_sz0", new DateTime(2019, 1, 1));
            }

            // The result is null when there is nothing to warn about.
            Assert.Equal(expected, Online().CanEnableChash());

            using (var cache = new ManagerLocalCash())
            {
                // the server's address is recorded for a cache of this server only
                Assert.Equal(cacheUid == ServerUid, cache.GetConnectionEndPoins().Contains("srv"));
            }
        }

        /// <summary>Fills the cache with base.sql as if loaded from the server with database id uid.</summary>
        private void FillCache(string uid, bool offlineWork)
        {
            // This overload always names "srv" as the server but stores the given uid. When
            // offlineWork is set, an offline start one hour back marks offline work as pending.
            using (var cache = new ManagerLocalCash())
            {
                string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "base.sql"));
                ManagerLocalCash.ExecuteScript(cache.DatabaseStorage, sql.Replace("{oslogin}", OsLogin.Replace("'", "''")));
                ManagerLocalCash.SetInfo(cache.DatabaseStorage, "server", "srv");
                ManagerLocalCash.SetInfo(cache.DatabaseStorage, "sqlUid", uid);
                if (offlineWork)
                    cache.SetStartOfflineTime(DateTime.UtcNow.AddHours(-1));
            }
        }
    }
}

/*
 * Exercises ModesAggregateApiFactory and the IAggregateApi it hands out against the in-process
 * server srv. The tests cover connecting by Modes password and by the OS account, the failures for
 * a bad server name, password, user or server, reinitializing, disconnecting and a server-side
 * abort. They then cover layers, descriptions, system options, database maintenance, the
 * layer-change notification and the reachable end point. Most tests connect afresh through the
 * factory's static state, so each relies on the setup the constructor runs before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.NetAccess;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// Online start, layers, dispatch centre, tasks, options, DB maintenance and server notifications.
    /// </summary>
    public class ConnectionTests : TestEnvironment
    {
        public ConnectionTests()
        {
            // xUnit builds a new instance for every test, so every test starts from server srv
            // prepared with base.sql.
            UseServer("srv", "base.sql");
        }

        private static IAggregateApi Connect()
        {
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            return ModesAggregateApiFactory.GetAggregateApi();
        }

        [Fact]
        public void ConnectByPassword()
        {
            var api = Connect();

            Assert.True(ModesAggregateApiFactory.IsInitialized);
            Assert.False(ModesAggregateApiFactory.OfflineWork);
            Assert.Equal("srv", api.ServerName);
            Assert.Equal("tester", api.UserInfoRoles.Login);
            Assert.Equal(new[] { 1001, 1002 }, api.UserInfoRoles.ControlledStations);
            Assert.True(api.UserInfoRoles.IsRoles(AuthRoles.Maket53500));
        }

        [Fact]
        public void ConnectByOsLogin()
        {
            ModesAggregateApiFactory.Initialize("srv", true, false);

            Assert.True(ModesAggregateApiFactory.IsInitialized);
            Assert.Equal(OsLogin, ModesAggregateApiFactory.GetAggregateApi().UserInfoRoles.Login);
        }

        [Fact]
        public void ConnectMistakes()
        {
            Assert.Throws<ArgumentNullException>(() => ModesAggregateApiFactory.Initialize("", "tester", "secret", true, false));
            Assert.Throws<ModesCommonExeption>(() => ModesAggregateApiFactory.Initialize("srv", "tester", "wrong", true, false));
            Assert.Throws<ModesCommonExeption>(() => ModesAggregateApiFactory.Initialize("srv", CommunicationType.MODES, "nobody", "secret", false));
            // "other" has neither other.db nor other.sql, so OpenServer throws
            // EndpointNotFoundException; the test checks only the type name of what Initialize
            // lets through.
            Assert.Equal("EndpointNotFoundException", Record.Exception(() => ModesAggregateApiFactory.Initialize("other", "tester", "secret", true, false)).GetType().Name);
        }

        [Fact]
        public void ReInitializeConnectsAgain()
        {
            var first = Connect().serviceClient;
            bool? connected = null;
            ModesAggregateApiFactory.GetAggregateApi().OnConnectionChange += (s, e) => connected = e.Connected;

            ModesAggregateApiFactory.ReInitialize();

            var api = ModesAggregateApiFactory.GetAggregateApi();
            Assert.True(ModesAggregateApiFactory.IsInitialized);
            // ReInitialize must build a new service client, not reuse the old one;
            // OnConnectionChange must report Connected = true.
            Assert.NotSame(first, api.serviceClient);
            Assert.True(connected);
            // Reading layers through the new client shows that it reached the server database
            // again.
            Assert.Equal(3, api.GetLayersByArea(0).Count);
        }

        [Fact]
        public void DisconnectAndServerClose()
        {
            Connect();
            ModesAggregateApiFactory.Disconnect();
            Assert.False(ModesAggregateApiFactory.IsInitialized);
            // After Disconnect the factory keeps no client, and IsInitialized turns false.
            Assert.Null(ModesAggregateApiFactory.GetAggregateApi().serviceClient);

            var api = Connect();
            int closed = 0;
            EventHandler handler = (s, e) => closed++;
            ModesAggregateApiFactory.OnClose += handler;
            // Abort clears the channel and raises the client's OnClose once; the handler is
            // removed in finally so it cannot count events in later tests.
            try
            {
                ((ServiceClient)api.serviceClient).Abort();
            }
            finally
            {
                ModesAggregateApiFactory.OnClose -= handler;
            }
            // Exactly one close event must reach the factory's OnClose, and the factory must then
            // count as not initialized.
            Assert.Equal(1, closed);
            Assert.False(ModesAggregateApiFactory.IsInitialized);
        }

        [Fact]
        public void Layers()
        {
            var api = Connect();
            var day = new DateTime(2024, 3, 10);
            var verify = new DateTime(2024, 3, 9, 12, 0, 0);

            // The expected layer ids and the chosen layers follow the layer data in base.sql; area
            // 7 has no layer, so null is expected.
            Assert.Equal(new[] { 1, 2, 3, 4 }, api.GetLayers().Select(n => n.Id));
            Assert.Equal(2, api.GetCurrentLayer(verify, day, 0, LayerOffset.Current).Id);
            Assert.Equal(3, api.GetCurrentLayer(verify, day, 0, LayerOffset.Next).Id);
            Assert.Equal(2, api.GetCurrentLayer(verify.AddHours(3), day, 0, LayerOffset.localTime).Id);
            Assert.Equal(1, api.GetCurrentLayer(DateTime.UtcNow.Date.AddDays(3), 0, LayerOffset.Current).Id);
            Assert.Null(api.GetCurrentLayer(verify, day, 7, LayerOffset.Current));
        }

        [Theory]
        [InlineData(3, 3, true)]
        [InlineData(0, 1, false)]
        [InlineData(3, 99, false)]
        public void IsLayerActive(int days, int idLayer, bool active)
        {
            var api = Connect();
            Assert.Equal(active, api.IsLayerActive(DateTime.UtcNow.Date.AddDays(days), 0, idLayer, LayerOffset.Current));
        }

        [Fact]
        public void Descriptions()
        {
            var api = Connect();

            Assert.Equal("ГДП 2", api.GetLayerDescription(3));
            Assert.Equal("99", api.GetLayerDescription(99));
            Assert.Equal("ДНП", api.GetTaskDescription(3));
            Assert.Equal("42", api.GetTaskDescription(42));
            Assert.Equal(new[] { 0 }, api.GetLocalCCInfo().Areas.Select(n => (int)n.Id));
        }

        [Fact]
        public void SystemOptions()
        {
            var api = Connect();

            Assert.True(api.SetSystemOptions(new Dictionary<string, string> { { "CurentStation", "1001" }, { "Mode", "test" } }).Completed);

            var options = api.GetSystemOptions(new[] { "CurentStation", "Mode", "Missing" });
            Assert.Equal("1001", options["CurentStation"]);
            Assert.Equal("test", options["Mode"]);
            // Names that are not stored are left out of the result rather than given as null.
            Assert.False(options.ContainsKey("Missing"));
        }

        [Fact]
        public void MaintainDB()
        {
            var api = Connect();
            Assert.False(api.GetMaintainDBState().Enabled);

            Assert.True(api.SetMaintainDBState(new Modes.MaintainDB.MaintainDB { Enabled = true }).Completed);
            // ExecuteMaintainDB runs VACUUM, loads the stored MaintainDB model (Enabled = true
            // from the line above), sets LastExecuted to UtcNow and saves it back. The next read
            // therefore has both values.
            Assert.True(api.ExecuteMaintainDB().Completed);

            var state = api.GetMaintainDBState();
            Assert.True(state.Enabled);
            Assert.NotNull(state.LastExecuted);
        }

        [Fact]
        public void LayerChangeRaisesUpdateLayers()
        {
            var api = Connect();
            int raised = 0;
            api.OnUpdateLayers += (s, e) => raised++;

            var res = api.ModesLayerChange(new[] { new ModesLayerChange { IdLayer = 3, OffsetSystem = 660, OffsetLocal = 840 } });

            Assert.True(res.Completed);
            Assert.Equal(1, raised);
            Assert.Equal(660, api.GetLayers().Single(n => n.Id == 3).OffsetSystem);
            // Layer 99 does not exist, so SetLayersChange fails and the result is not completed.
            Assert.False(api.ModesLayerChange(new[] { new ModesLayerChange { IdLayer = 99 } }).Completed);
        }

        [Fact]
        public void LoopToOnLineReturnsReachableEndPoint()
        {
            using (var cache = new ManagerLocalCash())
            {
                cache.SetConnectionEndPoin("srv");
            }
            // The saved end point srv is reachable because srv.db or srv.sql exists in the server
            // data folder, so LoopToOnLine returns it.
            Assert.Equal("srv", ModesAggregateApiFactory.LoopToOnLine());
        }
    }
}

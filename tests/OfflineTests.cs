/*
 * Tests the factory's offline start: the cache is filled as if from a named server, Initialize is
 * called with online work off, and the API then answers from the cache. Checks cover layers,
 * system options, the login used, and switching from online work to offline with the login kept. A
 * theory lists the refusals, each with the start of its message: an unknown user or wrong
 * password, a cache filled from another server, no cache, or a cache file that is not a database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Modes.BusinessLogic;
using Modes.DataAccess;
using Modes.NetAccess;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// Offline start from the local cache and the checks the factory makes before it.
    /// </summary>
    public class OfflineTests : TestEnvironment
    {
        [Fact]
        public void OfflineByPassword()
        {
            // Fills the cache as if loaded from server srv, so the offline start for srv below is
            // accepted.
            FillCache("srv", "base.sql");

            // Online work is off (false), so the factory opens the API from the cache.
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", false, false);

            var api = ModesAggregateApiFactory.GetAggregateApi();
            Assert.True(ModesAggregateApiFactory.OfflineWork);
            Assert.Equal("Автономная работа", api.ServerName);
            Assert.Equal(4, api.GetLayers().Count);
            // Layer lookup still works offline; for this interval the cache gives layer 2.
            Assert.Equal(2, api.GetCurrentLayer(new DateTime(2024, 3, 9, 12, 0, 0), new DateTime(2024, 3, 10), 0, LayerOffset.Current).Id);
            Assert.True(api.IsLayerActive(DateTime.UtcNow.Date.AddDays(3), 0, 3, LayerOffset.Current));
            Assert.Equal(new[] { 0 }, api.GetLocalCCInfo().Areas.Select(n => (int)n.Id));
            // Options written while offline are read back from the same cache.
            Assert.True(api.SetSystemOptions(new Dictionary<string, string> { { "CurentStation", "1002" } }).Completed);
            Assert.Equal("1002", api.GetSystemOptions(new[] { "CurentStation" })["CurentStation"]);
            // The using block disposes the cache manager after the check.
            using (var cache = new ManagerLocalCash())
            {
                Assert.NotNull(cache.GetStartOffline());
            }
        }

        [Fact]
        public void OfflineByOsLoginAndSwitch()
        {
            FillCache("srv", "base.sql");
            // The overload without credentials; the login is then the OS login.
            ModesAggregateApiFactory.Initialize("srv", false, false);
            Assert.Equal(OsLogin, ModesAggregateApiFactory.GetAggregateApi().UserInfoRoles.Login);

            // Switches the fixture to a running server so the online start below succeeds before
            // going offline.
            UseServer("srv", "base.sql");
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            Assert.False(ModesAggregateApiFactory.OfflineWork);
            // After the switch the API has no service client but keeps the online login.
            ModesAggregateApiFactory.SwithToOffLine();

            var api = ModesAggregateApiFactory.GetAggregateApi();
            Assert.True(ModesAggregateApiFactory.OfflineWork);
            Assert.Null(api.serviceClient);
            Assert.Equal("ГДП 1", api.GetLayerDescription(2));
            Assert.Equal("tester", api.UserInfoRoles.Login);

            // the OS login of an Active Directory connection goes offline with it
            ModesAggregateApiFactory.Initialize("srv", CommunicationType.ActiveDirectory, null, null, false);
            ModesAggregateApiFactory.SwithToOffLine();
            Assert.Equal(OsLogin, ModesAggregateApiFactory.GetAggregateApi().UserInfoRoles.Login);
        }

        [Theory]
        [InlineData("srv", "nobody", "secret", "Пользователь не зарегистрирован в системе")]
        [InlineData("srv", "tester", "wrong", "Пользователь не зарегистрирован в системе")]
        [InlineData("other", "tester", "secret", "Локальная база данных заполнена с сервера 'other', а не 'srv'.")]
        [InlineData(null, "tester", "secret", "Локальная база данных не заполнена.")]
        [InlineData("broken", "tester", "secret", "Локальная база данных не корректна")]
        public void OfflineRefused(string cacheServer, string login, string password, string message)
        {
            // A text file put where the cache database is expected gives the broken-cache refusal.
            if (cacheServer == "broken")
            {
                Directory.CreateDirectory(Path.Combine(AppData, "Modes"));
                File.WriteAllText(Path.Combine(AppData, "Modes", "ModesCache.db"), "not a database, just text");
            }
            else if (cacheServer != null)
            {
                FillCache(cacheServer, "base.sql");
            }

            // Assert.Throws needs exactly Exception, not a derived type; StartsWith lets the
            // message go on with details.
            var ex = Assert.Throws<Exception>(() => ModesAggregateApiFactory.Initialize("srv", login, password, false, false));
            Assert.StartsWith(message, ex.Message);
        }
    }
}

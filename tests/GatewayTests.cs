/*
 * Exercises the gateway side of the aggregate API, online against a test server and offline
 * against a prefilled cache. It covers gate and connection-parameter directories, gate options,
 * version and accounting queues, local certificates, the event journal and filters, export and
 * inter-level settings, news, reports and the gate schedule. Each online test prepares server
 * "srv" with UseServer and only then calls Connect, which initializes the factory for that server
 * with the fourth argument true. OfflineAnswers uses StartOffline instead, which fills a cache
 * from the same scripts and passes false. Further service interfaces are taken from
 * ModesAggregateApiFactory only after initialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.CSV;
using Modes.DataAccess;
using Modes.InterLevel;
using Modes.NetAccess;
using Renteza.Modes.Event.Filtration;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// Gateway services, the event journal, export and inter-level settings, news, reports and the gate schedule.
    /// </summary>
    public class GatewayTests : TestEnvironment
    {
        /// <summary>
        /// Expected in CompletedMessage from offline calls that need the server; the comparison is
        /// by exact string, so it must match the API's text character for character.
        /// </summary>
        private const string OffLineMessage = "Клиент работает в автономном режиме";

        /// <summary>
        /// Initializes the factory for "srv" as user tester, then takes the aggregate API from it.
        /// The fourth argument true here and false in StartOffline is what separates online runs
        /// from offline ones. The factory is called through its type, so every test initializes it
        /// again before use.
        /// </summary>
        private static IAggregateApi Connect()
        {
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            return ModesAggregateApiFactory.GetAggregateApi();
        }

        /// <summary>Starts offline from a cache filled with base.sql and gateway.sql as from server "srv".</summary>
        private static IAggregateApi StartOffline()
        {
            // The cache is filled before Initialize runs with false; the offline answers checked
            // below, such as two gates, one connection parameter and both news items, come from
            // these scripts.
            FillCache("srv", "base.sql", "gateway.sql");
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", false, false);
            return ModesAggregateApiFactory.GetAggregateApi();
        }

        /// <summary>
        /// Planning day for the date-based queries; it has Unspecified kind, unlike the UTC days of
        /// the maket and model tests.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 3, 10);

        [Fact]
        public void GatewayServices()
        {
            UseServer("srv", "base.sql", "gateway.sql");
            var api = Connect();
            var events = new List<MEvent>();
            // The handler is attached before the first change, so the NSI notifications from both
            // Set calls are collected in the order they are raised.
            api.OnServiceEvent += (s, e) => events.Add(e);

            // SetGates takes the gates to write and a list of ids to delete; gate 2 is written and
            // gate 1 deleted, so only gate 2 reads back.
            Assert.True(api.SetGates(new[] { new GateWay { Id = 2, Name = "Шлюз РДУ" } }, new[] { 1 }).Completed);
            Assert.Equal(new[] { "2 Шлюз РДУ" }, api.GetGates().Select(n => n.Id + " " + n.Name));
            // Nothing is deleted here, yet Single must still hold, so the parameter with id 1 is
            // replaced rather than added next to the row from gateway.sql.
            Assert.True(api.SetConnectionParams(new[] { new GateConnectionParam { Id = 1, Name = "https://gate.example/rdu" } }, new int[0]).Completed);
            Assert.Equal("https://gate.example/rdu", api.GetConnectionParams().Single().Name);
            // One MEventNSIInfo per Set call, in call order: gates first, then connection
            // parameters.
            Assert.Equal(new[] { NSIType.GateWay, NSIType.GateConnectionParam }, events.OfType<MEventNSIInfo>().Select(n => n.Type).ToArray());

            // Send is the default before any options are saved; the next call stores three fields
            // at once and all three are read back together.
            Assert.Equal(SendType.Send, api.GetGateOptions().SendType);
            Assert.True(api.SetGateOptions(new GateInteractionOptions { SendType = SendType.DocumentLibrary, MaketMailSMTPPort = 587, PGReset = 7 }).Completed);
            var options = api.GetGateOptions();
            Assert.Equal(new object[] { SendType.DocumentLibrary, 587, 7 }, new object[] { options.SendType, options.MaketMailSMTPPort, options.PGReset });

            // The server gives exactly these two client ids in this order; offline, OfflineAnswers
            // expects five ids in another order.
            Assert.Equal(new[] { "Calc", "Model_sz0" }, api.GetActualVersion().Select(n => n.ClientId));
            // A null client returns every client with a back version for the day; passing "1002"
            // narrows the result to that client, whose version is expected at 16:00 on the day
            // before Day.
            Assert.Equal(new[] { "1001", "1002" }, api.GetBackVersionByDay(Day, null).Select(n => n.ClientId));
            Assert.Equal(new DateTime(2024, 3, 9, 16, 0, 0), api.GetBackVersionByDay(Day, "1002").Single().Version);
            // Both clients are queued at first; SetAccComplete marks the first entry done, so a
            // later call returns only 1002.
            var acc = api.GetAccToSend(null);
            Assert.Equal(new[] { "1001", "1002" }, acc.Select(n => n.ClientId));
            api.SetAccComplete(acc.Take(1).ToArray());
            Assert.Equal(new[] { "1002" }, api.GetAccToSend(null).Select(n => n.ClientId));
            // Filtering by 1001 gives nothing once its only entry is marked complete.
            Assert.Empty(api.GetAccToSend("1001"));
        }

        [Fact]
        public void LocalCertificates()
        {
            UseServer("srv", "base.sql");
            var api = Connect();
            var cert = new X509Certificate2(Convert.FromBase64String(TestCertificate));
            // X509Store built from a StoreName alone opens the current user's store, so the test
            // certificate becomes visible to GetInstallSertificates.
            var store = new X509Store(StoreName.My);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();

            // With false the list includes the self-signed test certificate, matched by thumbprint
            // and subject; with true the same thumbprint is left out.
            Assert.Contains(api.GetInstallSertificates(false), n => n.Thumbprint == cert.Thumbprint && n.Subject == "CN=modes-test");
            Assert.DoesNotContain(api.GetInstallSertificates(true), n => n.Thumbprint == cert.Thumbprint);
        }

        [Fact]
        public void EventJournal()
        {
            UseServer("srv", "base.sql", "gateway.sql");
            var api = Connect();
            var received = new List<MEvent>();
            var plans = new List<EventPlanDataChanged>();
            api.OnServiceEvent += (s, e) => received.Add(e);
            // Service events are expected for every generated event, while plan-list changes come
            // only from the plan event.
            api.OnPlanListDataChanged += (s, e) => plans.Add(e);

            // Event type 851 is cast from a number; the assertions expect it to arrive as
            // MEventPG, raise one plan-list change for client 1001 and appear in the plan slice.
            api.GenerateEvent(new MEventPG((EventType)851) { clientId = "1001", Message = "ПГ получен", Day = Day, idGate = 1 });
            // A plain event with id 777 and a host, which the id filter below must find on its
            // own.
            api.GenerateEvent(new MEvent(777) { Message = "Проверка", Host = "arm1" });

            Assert.IsType<MEventPG>(received[0]);
            Assert.Equal("1001", plans.Single().ClientId);
            // The window is one minute either side of UTC now, because the journal is matched on
            // the time of generation, not on the Day carried by the event.
            var found = api.GetEventsByFilter(new[] { 777 }, EventRequestType.FromTo, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("777 Проверка arm1", found.Select(n => n.Id + " " + n.Message + " " + n.Host).Single());
            // A null id list means no id filter, so both generated events are counted.
            Assert.Equal(2, api.GetEventsByFilter(null, EventRequestType.FromTo, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)).Count);
            // A window on the event's own Day finds nothing, which shows the filter ignores that
            // field.
            Assert.Empty(api.GetEventsByFilter(null, EventRequestType.FromTo, Day, Day.AddDays(1)));
            Assert.Equal("1001 ПГ получен", ModesAggregateApiFactory.GetApiPlan().GetPlanSlice().Select(n => n.clientId + " " + n.Message).Single());
            var closing = new List<EventNotifyGateClosing>();
            // This handler is attached only after the first two events, so it sees just the layer
            // notice; MinutesRemain arrives unchanged as 15.
            api.OnLayerNotify += (s, e) => closing.Add(e);
            api.GenerateEvent(new MEventLayerNotify(401) { dtTarget = Day, Task = 1, Area = 0, MinutesRemain = 15, Date = Day });
            Assert.Equal(15, closing.Single().MinutesRemain);

            // gateway.sql supplies one event definition holding ids 851 and 951, and the events
            // model includes 851.
            Assert.Equal(new[] { 851, 951 }, api.GetEventsDefinition().Single().EventIds);
            Assert.Contains(api.GetEventsModel(), n => n.EventIds.Contains(851));
            var security = ModesAggregateApiFactory.GetApiSecurity();
            // Filters start empty; saving two default filters stores both, and only the count is
            // checked.
            Assert.Empty(security.GetEventFilters());
            Assert.True(security.SetEventFilters(new[] { new EventFilter(), new EventFilter() }).Completed);
            Assert.Equal(2, security.GetEventFilters().Length);
        }

        [Fact]
        public void ExportAndInterLevelSettings()
        {
            // Only base.sql is loaded, so every mapping, template and abonent list read back later
            // in this test comes from the Set calls here.
            UseServer("srv", "base.sql");
            var api = Connect();
            var schedule = ModesAggregateApiFactory.GetApiShedule();

            // Export type 1 is cast from a number; only Completed is checked.
            Assert.True(api.ExportDataToCK(Day, (ExportToCKDataType)1, "1001", new[] { 1, 2 }).Completed);
            Assert.True(api.SetExportObjectMapping(new[] { new ExportObjectMapping() }).Completed);
            Assert.True(api.SetExportParamMapping(new[] { new ExportParamMapping(), new ExportParamMapping() }).Completed);
            Assert.True(api.SetExportTemplates(new[] { new CSVTemplate { Id = 1 }, new CSVTemplate { Id = 2 } }).Completed);
            Assert.True(api.SetInterLevelAbonents(new[] { new InterLevelAbonent() }).Completed);
            // The CK export schedule is non-null even before it is ever set, and it still reads
            // back as a CKExportShedule after SetCKExportShedule.
            Assert.NotNull(schedule.GetCKExportShedule());
            Assert.True(schedule.SetCKExportShedule(new CKExportShedule()).Completed);

            Assert.Single(api.GetExportObjectMapping());
            Assert.Equal(2, api.GetExportParamMapping().Length);
            // A list of ids returns only those templates, and null returns all of them, here ids 1
            // and 2 in that order.
            Assert.Equal(new[] { 2 }, api.GetExportTemplates(new[] { 2 }).Select(n => n.Id));
            Assert.Equal(new[] { 1, 2 }, api.GetExportTemplates(null).Select(n => n.Id));
            Assert.Single(api.GetInterLevelAbonents());
            Assert.IsType<CKExportShedule>(schedule.GetCKExportShedule());
        }

        [Fact]
        public void NewsReportsAndSchedule()
        {
            UseServer("srv", "base.sql", "gateway.sql");
            var api = Connect();
            var zvk = ModesAggregateApiFactory.GetApiZVK();
            var schedule = ModesAggregateApiFactory.GetApiShedule();

            // A start with a null end, and a start with an end bound, each return one of the two
            // news items in gateway.sql, so the two windows split them.
            Assert.Equal(new[] { "Новый шлюз" }, api.GetNews(new DateTime(2024, 3, 2), null).Select(n => n.Text));
            Assert.Equal(new[] { "Обновлена модель" }, api.GetNews(new DateTime(2024, 3, 1), new DateTime(2024, 3, 2)).Select(n => n.Text));
            // One news version row is expected for the "arm" clients.
            Assert.Equal(new DateTime(2024, 3, 5, 9, 0, 0), api.GetNewsVersions("arm").Single().Version);

            // AddReport returns the definition with its Id. The name change goes through
            // ChangeReportDefinition with report passed by ref, while description and macros are
            // changed by id. All three values are then read back from a fresh
            // GetReportDefinitions.
            var report = zvk.AddReport("Сводка", new byte[] { 1, 2, 3 });
            report.Name = "Сводка ГДП";
            zvk.ChangeReportDefinition(ref report);
            zvk.ChangeReportDescription(report.Id, "Сводка за сутки");
            zvk.ChangeReportMacros(report.Id, "{day}");
            report = zvk.GetReportDefinitions().Single();
            Assert.Equal("Сводка ГДП|Сводка за сутки|{day}", string.Join("|", report.Name, report.Description, report.Macros));
            var content = new MemoryStream();
            // GenerateReport returns a stream; for "pdf" the test expects exactly the bytes given
            // to AddReport.
            zvk.GenerateReport("pdf", report).CopyTo(content);
            Assert.Equal(new byte[] { 1, 2, 3 }, content.ToArray());
            // After removal the report list is empty.
            zvk.RemoveReport(report.Id);
            Assert.Empty(zvk.GetReportDefinitions());

            // Both schedule rows belong to gate 1; the schedule version comes from gateway.sql.
            Assert.Equal(new[] { "1 08:30:00", "1 20:30:00" }, schedule.GetSchedule().Select(n => n.IdGate + " " + n.Time));
            Assert.Equal(new DateTime(2024, 3, 2, 12, 0, 0), schedule.GetScheduleVersion());
        }

        [Fact]
        public void OfflineAnswers()
        {
            var api = StartOffline();
            var events = new List<MEvent>();
            api.OnServiceEvent += (s, e) => events.Add(e);

            // Offline, SetGates with no deletions still completes and raises one NSI event, and
            // gate 2 is added next to gate 1 from the cache.
            Assert.True(api.SetGates(new[] { new GateWay { Id = 2, Name = "Шлюз РДУ" } }, new int[0]).Completed);
            Assert.Equal(new[] { 1, 2 }, api.GetGates().Select(n => n.Id));
            Assert.Equal(NSIType.GateWay, events.OfType<MEventNSIInfo>().Single().Type);
            Assert.Equal("https://gate.example/so", api.GetConnectionParams().Single().Name);
            // For the day after Day, only client 1001 has a back version in the cache.
            Assert.Equal(new[] { "1001" }, api.GetBackVersionByDay(Day.AddDays(1), null).Select(n => n.ClientId));
            // With no end bound, both cached news items come back, in this order.
            Assert.Equal(new[] { "Обновлена модель", "Новый шлюз" }, api.GetNews(new DateTime(2024, 3, 1), null).Select(n => n.Text));
            Assert.Equal(2, ModesAggregateApiFactory.GetApiShedule().GetSchedule().Count);

            // Offline the actual versions include more client ids than the online answer, in this
            // order.
            Assert.Equal(new[] { "Model_sz0", "Calc", "AutoFill", "Check", "-1" }, api.GetActualVersion().Select(n => n.ClientId));
            // The calls from here on give a default, empty or successful answer without a server:
            // gate options, the accounting queue and event definitions, and saving options or
            // filters.
            Assert.Equal(SendType.Send, api.GetGateOptions().SendType);
            Assert.True(api.SetGateOptions(new GateInteractionOptions()).Completed);
            Assert.Empty(api.GetAccToSend(null));
            Assert.Empty(api.GetEventsDefinition());
            Assert.True(ModesAggregateApiFactory.GetApiSecurity().SetEventFilters(new EventFilter[0]).Completed);
            // Export calls that need the server answer with the offline message in
            // CompletedMessage, and the template list is empty.
            Assert.Equal(OffLineMessage, api.ExportDataToCK(Day, (ExportToCKDataType)1, "1001", new int[0]).CompletedMessage);
            Assert.Equal(OffLineMessage, api.SetExportTemplates(new CSVTemplate[0]).CompletedMessage);
            Assert.Empty(api.GetExportTemplates(null));
            Assert.IsType<CKExportShedule>(ModesAggregateApiFactory.GetApiShedule().GetCKExportShedule());

            // Locally generated events are still delivered to OnServiceEvent offline.
            api.GenerateEvent(new MEvent(777));
            Assert.Equal(777, events.Last().Id);
        }

        /// <summary>Self-signed certificate CN=modes-test (DER, base64).</summary>
        private const string TestCertificate = "MIICCDCCAXGgAwIBAgIUF0CBCIt6096DkU40O2Xu3l2m6iIwDQYJKoZIhvcNAQELBQAwFTETMBEGA1UEAwwKbW9kZXMtdGVzdDAgFw0yNjEyMTQxMDAyNTRaGA8yMTI2MTEyMDEwMDI1NFowFTETMBEGA1UEAwwKbW9kZXMtdGVzdDCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAsqfKYo2IQrKVLWXnCVEJBW1a/g+YSiANwn/gE0STA1FjakuzlZWK/WmlyZ4bDUobO9rVsMjJ/RSsJCBaVpz410ZyAzspMxhIeIYEjNNiiJYmhuVmpLXCsBNRK5U3ER89r0N7ePHP3/iuGpevbSlnaMK8bsGcWRt2B3mfmokhqC0CAwEAAaNTMFEwHQYDVR0OBBYEFBWHhFdce5fmvVrqfLLEbiJehNxRMB8GA1UdIwQYMBaAFBWHhFdce5fmvVrqfLLEbiJehNxRMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAGA8OEs2IIbt/o6892niAlZaQpti3s2gROkjZwh8e1Mil2vcok6OKgag44BEzSk2x0srW608ZqL9ueRsFpOVzDX8lNi776+XdEU8m+PgXZaRgVBzDyl5G2ceCpCNJov/i7c6dbGNffweynKzOHhXwpQAy9eyNb9lbnQsjh6NjAnU=";
    }
}

/*
 * Tests the retry wrapper that SetWrapper installs on the static facade factory. The constructor
 * opens a test server, initializes the factory, wraps it with the test thread's dispatcher and
 * captures Trace output in _log. The tests check that the facades come back as transparent proxies
 * that pass results, ref arguments and events through. They also check that a failure while
 * connected rethrows at once, and that a failure after the channel is aborted waits for
 * ReInitialize. Dispose undoes the wrapper through reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Threading;
using Modes.BusinessLogic;
using Modes.DataAccess;
using Modes.NetAccess;
using Xunit;

namespace Modes.Tests
{
    /// <summary>
    /// The retry wrapper of a WPF client: SetWrapper(Dispatcher) over the interception replacement.
    /// </summary>
    public class WrapperTests : TestEnvironment
    {
        /// <summary>
        /// Holds the wrapper's trace lines; tests read it only after _listener.Flush so buffered
        /// output is included.
        /// </summary>
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriterTraceListener _listener;

        public WrapperTests()
        {
            UseServer("srv", "base.sql", "gateway.sql");
            ModesAggregateApiFactory.Initialize("srv", "tester", "secret", true, false);
            // The wrapper is installed after Initialize and bound to the dispatcher of the thread
            // running the test.
            ModesAggregateApiFactory.SetWrapper(Dispatcher.CurrentDispatcher);
            _listener = new TextWriterTraceListener(_log);
            Trace.Listeners.Add(_listener);
        }

        [Fact]
        public void CallsGoThroughTheProxy()
        {
            var api = ModesAggregateApiFactory.GetAggregateApi();
            // Each facade handed out by the factory is a remoting transparent proxy, so calls on
            // it are routed through the interceptor.
            Assert.True(RemotingServices.IsTransparentProxy(api));
            Assert.True(RemotingServices.IsTransparentProxy(ModesAggregateApiFactory.GetApiPlan()));
            Assert.True(RemotingServices.IsTransparentProxy(ModesAggregateApiFactory.GetApiShedule()));

            Assert.Equal("ГДП 1", api.GetLayerDescription(2));
            var zvk = ModesAggregateApiFactory.GetApiZVK();
            var report = zvk.AddReport("Сводка", new byte[] { 1 });
            report.Name = "Сводка ГДП";
            var before = report;
            // The ref argument comes back as a new object, so the proxy must copy the out value
            // back to the caller while the changed name survives.
            zvk.ChangeReportDefinition(ref report);
            Assert.NotSame(before, report);
            Assert.Equal("Сводка ГДП", report.Name);

            var received = new List<MEvent>();
            // Single() below proves the event raised through the proxy reaches the handler exactly
            // once.
            api.OnServiceEvent += (s, e) => received.Add(e);
            api.GenerateEvent(new MEvent(777));
            Assert.Equal(777, received.Single().Id);
        }

        [Fact]
        public void FailureWhileConnectedReturnsAtOnce()
        {
            var api = ModesAggregateApiFactory.GetAggregateApi();

            // Passing null makes the call throw; with the channel open the exception reaches the
            // caller directly and is traced with the method name.
            Assert.Throws<NullReferenceException>(() => api.SetAccComplete(null));
            _listener.Flush();
            Assert.Contains("(exeption): SetAccComplete", _log.ToString());
            Assert.Contains("task: ", _log.ToString());
        }

        [Fact]
        public void FailureWhileDisconnectedWaitsForReconnect()
        {
            var api = ModesAggregateApiFactory.GetAggregateApi();
            // the call is made while the server has closed the channel; it goes on after ReInitialize
            Func<Func<object>, object> held = call =>
            {
                ((ServiceClient)ModesAggregateApiFactory.GetAggregateApi().serviceClient).Abort();
                Assert.False(ModesAggregateApiFactory.IsInitialized);
                // Reconnecting 500 ms later on another thread lets call() fail on the closed
                // channel first, so it can only return after ReInitialize.
                var reconnect = new Thread(() =>
                {
                    Thread.Sleep(500);
                    ModesAggregateApiFactory.ReInitialize();
                });
                reconnect.Start();
                object result = call();
                // Joining keeps the reconnect from overlapping the next held call or Dispose.
                reconnect.Join();
                return result;
            };

            // The retried call returns the real result, one gate with Id 1, instead of the
            // failure.
            Assert.Equal(1, ((GateWay[])held(() => api.GetGates())).Single().Id);
            // through a proxy manager of the facade
            Assert.NotEmpty((IEnumerable<ModesLayer>)held(() => api.GetLayersByArea(0)));
            _listener.Flush();
            Assert.Contains("(exeption): GetGates", _log.ToString());
            Assert.Contains("(exeption): GetLayersByArea", _log.ToString());
        }

        public override void Dispose()
        {
            // The listener is removed first so other tests do not write into this instance's log.
            Trace.Listeners.Remove(_listener);
            base.Dispose();
            // Следующие тесты получают фасад без обертки.
            var factory = typeof(ModesAggregateApiFactory);
            // Both private static fields are cleared, so no wrapper state stays in the shared
            // static factory.
            var interceptor = factory.GetField("_interceptor", BindingFlags.NonPublic | BindingFlags.Static);
            ((IDisposable)interceptor.GetValue(null)).Dispose();
            interceptor.SetValue(null, null);
            factory.GetField("_aggregateApi", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}

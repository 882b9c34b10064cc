using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Modes.Tests
{
    /// <summary>
    /// Gives each test its own application-data folder (the local cache and csvConfigurations.xml
    /// live there) and server-data folder (MODES_SERVER_DATA), and the culture the code was
    /// written for.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        protected readonly string AppData;
        protected readonly string ServerData;

        protected TestEnvironment()
        {
            var root = Path.Combine(Path.GetTempPath(), "modes-tests", Guid.NewGuid().ToString("N"));
            AppData = Path.Combine(root, "appdata");
            ServerData = Path.Combine(root, "server");
            Directory.CreateDirectory(AppData);
            Directory.CreateDirectory(ServerData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            Environment.SetEnvironmentVariable("MODES_SERVER_DATA", ServerData);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
        }

        public virtual void Dispose()
        {
        }
    }
}

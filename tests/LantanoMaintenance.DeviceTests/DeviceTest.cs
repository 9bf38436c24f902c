using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Device;
using Microsoft.AspNetCore.Builder;
using MmsServer;
using Xunit;
using Xunit.Abstractions;

// One phone a process: the jobs run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LantanoMaintenance.DeviceTests
{
    /// <summary>
    /// A job's test: the server replacement on a free loopback port with fresh tables, a settings file and device
    /// storage of the test's own, and the app started on the device.
    /// </summary>
    public abstract class DeviceTest : IDisposable
    {
        protected const string NovakId = "11111111-1111-1111-1111-000000000001";
        readonly string folder = Path.Combine(Path.GetTempPath(), "lantano-device-" + Guid.NewGuid().ToString("N"));
        protected readonly WebApplication Server;
        protected readonly Plant Plant;
        protected readonly string Site;
        protected Phone Phone;
        readonly ITestOutputHelper log;

        protected DeviceTest(ITestOutputHelper log = null)
        {
            this.log = log;
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("LANTANO_SETTINGS", Path.Combine(folder, "settings.xml"));
            Server = MmsServerHost.Start("http://127.0.0.1:0");
            Plant = Server.Plant();
            Site = Server.Urls.First();
        }

        /// <summary>Starts the app; with no user stored (a new test) it opens on the settings screen.</summary>
        protected string StartApp()
        {
            Phone = Phone.Start(Path.Combine(folder, "storage"));
            return Phone.Screen();
        }

        /// <summary>Starts the app as a user who logged in before (the stored settings the login leaves): the main screen.</summary>
        protected string StartAs(string userId = NovakId, string login = "novak", string sid = "DEMO")
        {
            Settings.ServiceSite = Site;
            Settings.ServiceID = sid;
            Settings.UserID = userId;
            Settings.UserLogin = login;
            Settings.UserName = (string)Plant.T("persons").First(p => (string)p.Attribute("ID") == userId).Attribute("Name");
            return StartApp();
        }

        protected string Run(string command) => Phone.Run(command);

        /// <summary>Runs the commands while the server is held busy, so the loads they start overlap, then shows the
        /// screen once all are answered.</summary>
        protected string WhileServerBusy(params string[] commands)
        {
            Phone.Timeout = TimeSpan.FromSeconds(1);
            lock (Plant.Db)
                foreach (var command in commands)
                    Run(command);
            Phone.Timeout = TimeSpan.FromSeconds(60);
            return Run("show");
        }

        /// <summary>Runs the command and writes it with the screen to the test's output.</summary>
        protected string Do(string command)
        {
            var screen = Run(command);
            log?.WriteLine("> " + command + "\n" + screen);
            return screen;
        }

        public void Dispose()
        {
            Server.DisposeAsync().AsTask().Wait();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}

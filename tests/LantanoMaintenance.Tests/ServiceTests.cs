using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Services;
using Lantano.Maintenance.Core.ViewModels;
using Microsoft.AspNetCore.Builder;
using MmsServer;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

// These tests share Mvx, CoreUtils.LocalizedStrings and the settings file path, which are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LantanoMaintenance.Tests
{
    /// <summary>
    /// Jobs through the core's view models and its MMS client, against the server replacement on a free loopback
    /// port (fresh tables for each test) and with a settings file of their own.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>What the platform tells the client: the Droid app's code and version.</summary>
        class TestPlatform : IPlatformContext
        {
            public string AppCode => "DROID";
            public Version Version => new Version(1, 28, 0, 0);
        }

        /// <summary>Loads each requested view model as the platform's view dispatcher does and keeps the last one.</summary>
        class Dispatcher : IMvxViewDispatcher
        {
            public IMvxViewModel Shown;

            public bool ShowViewModel(MvxViewModelRequest request)
            {
                Shown = MvxViewModelLoader.LoadViewModel(request);
                return true;
            }
        }

        readonly string settingsFile = Path.Combine(Path.GetTempPath(), "lantano-tests-" + Guid.NewGuid().ToString("N") + ".xml");
        readonly Dispatcher dispatcher = new Dispatcher();
        readonly WebApplication server;
        readonly Plant plant;
        readonly string site;

        public ServiceTests()
        {
            Environment.SetEnvironmentVariable("LANTANO_SETTINGS", settingsFile);
            CoreUtils.LocalizedStrings = DispatchProxy.Create<ILocalizedStrings, CoreRuleTests.NameStrings>();
            Mvx.RegisterSingleton<IPlatformContext>(new TestPlatform());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            new App().Initialize();
            server = MmsServerHost.Start("http://127.0.0.1:0");
            plant = server.Plant();
            site = server.Urls.First();
        }

        public void Dispose()
        {
            server.DisposeAsync().AsTask().Wait();
            File.Delete(settingsFile);
        }

        static string A(XElement e, string name) => (string)e.Attribute(name) ?? "";

        static async Task Until(Func<bool> condition)
        {
            for (var end = DateTime.Now.AddSeconds(15); !condition(); await Task.Delay(20))
                Assert.True(DateTime.Now < end, "timed out");
        }

        /// <summary>Signs in as the settings screen's connection part does; gives which callback ran and its text.</summary>
        async Task<(bool Ok, string Text)> Login(string sid, string login, string password)
        {
            var settings = new SettingsViewModel();
            settings.Refresh(true);
            var connection = settings.ConnectionViewModel;
            connection.ServiceSite = site;
            connection.ServiceID = sid;
            connection.UserLogin = login;
            connection.UserPassword = password;
            var done = new TaskCompletionSource<(bool, string)>();
            connection.Verify(s => done.TrySetResult((true, s)), s => done.TrySetResult((false, s)));
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(15));
        }

        [Fact]
        public async Task Verify_StoresTheUserOnlyForTheRightPasswordAndServiceId()
        {
            Assert.Equal((false, "UnknownLogin"), await Login("DEMO", "novak", "wrong"));
            Assert.Equal((false, "WrongSID"), await Login("NOSUCH", "novak", "novak123"));
            Assert.Equal("", Settings.UserID);

            Assert.Equal((true, ""), await Login(" demo ", "novak", "novak123"));
            XElement novak = plant.T("persons").Single(p => A(p, "Login") == "novak");
            Assert.Equal(A(novak, "ID"), Settings.UserID);
            Assert.Equal(A(novak, "Name"), Settings.UserName);
            Assert.Equal("novak", Settings.UserLogin);
            Assert.Equal("DEMO", Settings.ServiceID);
            Assert.Equal(site, Settings.ServiceSite);
        }

        [Fact]
        public async Task MainRefresh_ShowsTheCountsTheServerTablesHold()
        {
            Assert.True((await Login("DEMO", "novak", "novak123")).Ok);
            var main = new MainViewModel();

            for (int round = 0; round < 2; round++)
            {
                main.Refresh(true);
                await Until(() => !main.IsLoading);
                Assert.Null(main.Error);

                string me = Settings.UserID;
                var jobs = plant.T("jobs").ToList();
                bool others = A(plant.T("configs").Single(c => A(c, "SID") == "DEMO"), "ShowSectionOthers") == "1";
                Assert.Equal(jobs.Count(j => A(j, "Status") == "O" && (A(j, "WhomID") == "" || A(j, "WhomID") == me)), main.StartItem.Count);
                Assert.Equal(plant.T("started").Count(w => A(w, "UserID") == me), main.FinishItem.Count);
                Assert.Equal(plant.T("started").Count(), main.StartedItem.Count);
                Assert.Equal(jobs.Count(j => A(j, "Status") != "D" && (others || A(j, "ReqWhoID") == me)), main.RequestItem.Count);
                Assert.Equal(plant.T("criticals").Count(), main.CriticalItem.Count);
                Assert.Equal(plant.T("downtimes").Count(), main.DowntimeItem.Count);
                Assert.True(main.StartItem.Count > 0 && main.CriticalItem.Count > 0);

                // The counts follow the tables: one critical fault fewer shows one fewer.
                lock (plant.Db)
                    plant.T("criticals").First().Remove();
            }
        }

        [Fact]
        public async Task StartingAnOrderFromItsDetail_MovesItToTheStartedList()
        {
            Assert.True((await Login("DEMO", "novak", "novak123")).Ok);
            var list = new StartTaskListViewModel();
            list.Refresh(true);
            await Until(() => !list.IsLoading);
            Assert.Null(list.Error);

            // An order that needs no approver and whose start date is not in the future.
            var order = list.OrderItems.First(o => !o.ApproveNeeded && A(plant.T("jobs").Single(j => A(j, "ID") == o.ID), "StartDate") == "");
            order.ShowCommand.Execute(null);
            await Until(() => dispatcher.Shown is StartTaskDetailViewModel);
            var detail = (StartTaskDetailViewModel)dispatcher.Shown;
            detail.Refresh(true);
            await Until(() => !detail.IsLoading);
            Assert.Null(detail.Error);
            Assert.Equal(order.ID, detail.Item.ID);

            bool started = false;
            string message = null;
            detail.StartMaintenance(() => started = true, m => message = m);
            await Until(() => !detail.IsBusy);
            Assert.Null(message);
            Assert.Null(detail.Error);
            Assert.True(started);

            Assert.Contains(plant.T("started"), w => A(w, "JobID") == order.ID && A(w, "UserID") == Settings.UserID);
            list.Refresh(true);
            await Until(() => !list.IsLoading);
            Assert.DoesNotContain(list.OrderItems, o => o.ID == order.ID);
        }
    }
}

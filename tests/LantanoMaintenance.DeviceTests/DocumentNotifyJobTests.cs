using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Widget;
using Lantano.Maintenance.Core;
using Xunit;
using Xunit.Abstractions;

namespace LantanoMaintenance.DeviceTests
{
    /// <summary>Documents of started work, the new-version download and background notifications.</summary>
    public class DocumentNotifyJobTests : DeviceTest
    {
        const string MeterWork = "66666666-6666-6666-6666-000000000002", MeterJob = "55555555-5555-5555-5555-000000000008";

        public DocumentNotifyJobTests(ITestOutputHelper log) : base(log) { }

        string Download => Path.Combine(AndroidPlatform.StoragePath, "Download");

        /// <summary>A picture of the given size in the phone's storage.</summary>
        string Picture(string name, long size)
        {
            var path = Path.Combine(AndroidPlatform.StoragePath, name);
            using (var f = File.Create(path))
                f.SetLength(size);
            return path;
        }

        /// <summary>Novák's started PZ-0008, its documents tab.</summary>
        string OpenMeterDocuments()
        {
            StartAs();
            Do("tap startedItem");
            Assert.Contains("startedDocNo TextView \"PZ-0008\"", Do("item startedTaskList 2"));
            return Do("tab dms");
        }

        int Progress(string id) => ((ProgressBar)Phone.Find(id)).Progress;

        [Fact]
        public void AttachesADocumentWithProgressRefusingOversizeAndASecondTransfer()
        {
            OpenMeterDocuments();
            Do("tap UploadDmsButton");
            Assert.Contains("dialog: \"Soubor je příliš velký\"", Do("file " + Picture("velky.jpg", 40L * 1024 * 1024 + 1)));
            Do("dialog ok");

            Do("tap UploadDmsButton");
            Assert.Contains("dialog: \"Nahrát soubor foto.jpg?\" [Ano] [Ne]", Do("file " + Picture("foto.jpg", 300000)));
            var s = Do("dialog 1");
            Assert.Contains("1. dmsName \"foto.jpg\"", s);
            Assert.Contains("toast: \"Soubor foto.jpg byl nahrán\"", s);
            Assert.Equal(100, Progress("dmsProgress"));
            var doc = Plant.T("documents").Single(d => (string)d.Attribute("Name") == "foto");
            Assert.Equal(MeterWork, (string)doc.Attribute("ParentID"));

            // A pick while an upload waits for a busy server is refused, naming the file on its way. (The server is held
            // busy while the upload asks for access, then, once that went through, while it sends the file.)
            Do("tap UploadDmsButton");
            Do("file " + Picture("druhy.jpg", 1000));
            Phone.Timeout = TimeSpan.FromSeconds(1);
            lock (Plant.Db)
                Do("dialog 1");
            Thread.Sleep(500);
            lock (Plant.Db)
                s = Do("tap UploadDmsButton");
            Phone.Timeout = TimeSpan.FromSeconds(60);
            Assert.Contains("dialog: \"Již se stahuje dokument druhy.jpg\"", s);
            Do("dialog ok");
            Assert.Contains("2. dmsName \"druhy.jpg\"", Do("show"));
            Assert.Contains(Plant.T("documents"), d => (string)d.Attribute("Name") == "druhy" && (string)d.Attribute("ParentID") == MeterWork);
            Assert.Equal(2, Plant.T("documents").Count(d => (string)d.Attribute("ParentID") == MeterWork));

            // A picture named without an extension is uploaded as well.
            Do("tap UploadDmsButton");
            Do("file " + Picture("sken", 1000));
            Assert.Contains("toast: \"Soubor sken", Do("dialog 1"));
            Assert.Contains(Plant.T("documents"), d => (string)d.Attribute("Name") == "sken" && (string)d.Attribute("FileExt") == "");
        }

        [Fact]
        public void DownloadsAndOpensADocumentReusingOneAlreadyThere()
        {
            Plant.T("documents").First().SetAttributeValue("ParentID", MeterJob);
            Assert.Contains("1. dmsName \"navod-mazani.txt\", dmsInfo \"Návody\"", OpenMeterDocuments());

            var s = Do("item DmsListView 1 DownloadDmsButton");
            const string local = "navod-mazani.20250105080000.txt";
            Assert.Contains("intent: android.intent.action.VIEW content://lantano.maintenance.droid.provider/" + local + " text/plain", s);
            var path = Path.Combine(Download, local);
            Assert.Equal(Plant.File(local), File.ReadAllBytes(path));
            Assert.Equal(100, Progress("dmsProgress"));

            // One of the right size is opened as it is; one of another size is fetched again.
            File.WriteAllBytes(path, new byte[Plant.File(local).Length]);
            Assert.Contains("intent: android.intent.action.VIEW", Do("item DmsListView 1 DownloadDmsButton"));
            Assert.All(File.ReadAllBytes(path), b => Assert.Equal(0, b));
            File.WriteAllBytes(path, new byte[3]);
            Do("item DmsListView 1 DownloadDmsButton");
            Assert.Equal(Plant.File(local), File.ReadAllBytes(path));
        }

        [Fact]
        public void ShowsTheNewerVersionAndDownloadsIt()
        {
            StartAs();
            Do("tap settingsButton");
            var s = Do("tab about");
            Assert.Contains("IDNewVersion TextView \"Je k dispozici nová verze", s);
            s = Do("tap IDDownloadButton");
            Assert.Contains("intent: android.intent.action.VIEW content://lantano.maintenance.droid.provider/MMSv1.29.0.0.apk application/vnd.android.package-archive", s);
            var apk = Path.Combine(Download, "MMSv1.29.0.0.apk");
            Assert.Equal(Plant.File("MMSv1.29.0.0.apk"), File.ReadAllBytes(apk));
            Assert.Equal(100, Progress("IDDownloadProgress"));
        }

        /// <summary>An approver orders a request to Novák on the server.</summary>
        void Order(string jobId)
        {
            Plant.Call("OrderRequest", new Dictionary<string, string[]>
            {
                ["sid"] = new[] { "DEMO" }, ["user"] = new[] { "11111111-1111-1111-1111-000000000002" }, ["id"] = new[] { jobId }, ["whom"] = new[] { NovakId },
            }, null);
        }

        /// <summary>Two minutes pass and a due job runs; the notifications shown then (order numbers, sorted).</summary>
        void Notify(string notifications)
        {
            Settings.LastNotifyCheckLocal = DateTime.Now.AddMinutes(-2);
            var shown = Do("jobs").Replace("\r", "").Split('\n').Where(l => l.StartsWith("notification ")).Select(l => l.Split('"')[1].Split(' ')[0]);
            Assert.Equal(notifications, string.Join(" ", shown.OrderBy(t => t)));
        }

        [Fact]
        public void NotifiesNewOrdersInTheBackgroundAndOpensThem()
        {
            StartAs();
            Do("tap settingsButton");
            Do("tab about");
            Assert.Contains("toast: \"Upozornění zapnuta\"", Do("check IDServiceNotify"));
            Do("back");
            Notify("[PZ-0001] [PZ-0002] [PZ-0004]");
            var s = Do("notify 2");
            Assert.Contains("StartTaskDetailView", s);
            Assert.Contains("docNo TextView \"PZ-0002\"", s);
            Assert.Contains("(no activity: the app is closed)", Do("back")); // the tap cleared the app's task
            StartApp();

            // The next due job asks only for what was ordered since the last check.
            Order("55555555-5555-5555-5555-000000000005");
            Notify("[PZ-0001] [PZ-0004] [PZ-0005]");

            // Off: nothing is scheduled, not even after a restart.
            Do("tap settingsButton");
            Do("tab about");
            Assert.Contains("toast: \"Upozornění vypnuta\"", Do("check IDServiceNotify"));
            Order("55555555-5555-5555-5555-000000000006");
            Do("boot");
            Notify("[PZ-0001] [PZ-0004] [PZ-0005]");

            // On again (the check mark is cleared: all open orders come again), and a restart schedules the job anew.
            Do("check IDServiceNotify");
            Do("boot");
            Notify("[PZ-0001] [PZ-0001] [PZ-0002] [PZ-0004] [PZ-0004] [PZ-0005] [PZ-0005] [PZ-0006]");
        }
    }
}

/*
 * Drives the app through scripted commands and checks both the screen dump each command returns
 * and the stored rows afterwards. Each test calls StartAs, then sends taps, typed text, scans, NFC
 * reads and dialog answers through Run, and asserts on the returned text. That text names each
 * view, its text and whether it is enabled or disabled. Some tests change data before StartAs so
 * the app loads the altered rows; others change rows mid-test and then pull to refresh. Started
 * finds the work row written for one order, so a test can check who started it and who approved
 * it.
 */
using System.Linq;
using System.Xml.Linq;
using Lantano.Maintenance.Core;
using Xunit;

namespace LantanoMaintenance.DeviceTests
{
    /// <summary>The dashboard and the jobs that start work: the startable list with its filter, starting a selection,
    /// starting one order from its detail, starting a new task from the item tree.</summary>
    public class StartJobTests : DeviceTest
    {
        /// <summary>
        /// Expected ApprovedByID of orders started after the approver's person tag is read in these
        /// tests.
        /// </summary>
        const string SvobodaId = "11111111-1111-1111-1111-000000000002";
        /// <summary>
        /// Location id read by NFC to confirm attendance and chosen as a stock move's target, so it
        /// is also the expected NewLocationID.
        /// </summary>
        const string Dilna = "44444444-4444-4444-4444-000000000003";

        /// <summary>
        /// Picks the one element whose JobID attribute equals jobId, or null when none does, which
        /// lets a test assert that nothing was started; SingleOrDefault throws if two match.
        /// </summary>
        XElement Started(string jobId) => Plant.T("started").SingleOrDefault(w => (string)w.Attribute("JobID") == jobId);

        [Fact]
        public void DashboardShowsServerCountsAndOpensLists()
        {
            // History is switched off in the config before StartAs, so the dashboard is built with
            // its history tile disabled and tapping that tile does nothing, as checked further
            // down.
            Plant.T("configs").First(c => (string)c.Attribute("SID") == "DEMO").SetAttributeValue("AllowHistory", "0");
            var screen = StartAs();
            // Each expected count comes from the rows present at start, so adding or removing such
            // rows changes these numbers and the counts asserted in the other tests.
            foreach (var tile in new[] { "requestItemCount TextView \"8\"", "startItemCount TextView \"3\"", "finishItemCount TextView \"2\"",
                "startedItemCount TextView \"4\"", "criticalItemCount TextView \"2\"", "downtimeItemCount TextView \"2\"", "stockItemCount TextView \"0\"" })
                Assert.Contains(tile, screen);
            Assert.Contains("historyItem LinearLayout disabled", screen);
            Assert.Contains("startMaintenance Button \"Zahájit úkol\" enabled", screen);

            // A third critical fault is added while the dashboard is shown; the tile goes from 2
            // to 3 only after the pull, so the counts are reloaded on refresh and not kept from
            // the first load.
            lock (Plant.Db)
                Plant.Db.Element("criticals").Add(new XElement("critical", new XAttribute("ID", "99999999-9999-9999-9999-000000000009"),
                    new XAttribute("MachineID", "9a9a9a9a-9a9a-9a9a-9a9a-000000000001"), new XAttribute("ErrorTime", "2025-06-11T06:00:00")));
            Assert.Contains("criticalItemCount TextView \"3\"", Run("pull refreshLayout"));

            Assert.Contains("tap: nothing happened", Run("tap historyItem"));
            // Back returns to the dashboard before each next tap, so each StartsWith checks the
            // view opened by that tile alone.
            Assert.StartsWith("StartTaskListView", Run("tap startItem"));
            Run("back");
            Assert.StartsWith("CriticalListView", Run("tap criticalItem"));
            Run("back");
            Assert.StartsWith("StartNewTaskView", Run("tap startMaintenance"));
            Run("back");
            Assert.StartsWith("RequestNewTaskView", Run("tap requestMaintenance"));
        }

        [Fact]
        public void ListFiltersByTextSuggestionScanAndTag()
        {
            // 51 startable orders: the count shows the first 50.
            lock (Plant.Db)
                for (int i = 0; i < 48; i++)
                    Plant.Db.Element("jobs").Add(new XElement("job", new XAttribute("ID", $"55555555-5555-5555-5555-1000000000{i:00}"), new XAttribute("DocNo", $"PX-{i:00}"),
                        new XAttribute("TaskID", "22222222-2222-2222-2222-000000000016"), new XAttribute("Status", "O"), new XAttribute("Deadline", "2031-01-01T00:00:00")));
            // The 48 added orders join the 3 startable ones the dashboard counts, which gives the
            // 51; each added order gets its own id and DocNo from the two-digit index.
            StartAs();
            var screen = Run("tap startItem");
            Assert.Contains("orderCount TextView \"Prvních 50\"", screen);
            Assert.Contains("noneToolbarItemsLinearLayout MvxLinearLayout (50 items)", screen);

            Run("tap searchButton");
            Run("type searchEdit Hydraulika");
            // Entering the text runs the search, narrows the list to one order and stores the text
            // as the only suggestion in settings.
            screen = Run("enter searchEdit");
            Assert.Contains("orderCount TextView \"1\"", screen);
            Assert.Contains("docNo \"PZ-0001\"", screen);
            Assert.Equal("Hydraulika", Settings.StartTaskSuggestions);

            Run("back");
            // After back, reopening search offers the stored text as suggestion 1, and choosing it
            // runs the same search with the same single result.
            Assert.Contains("1. \"Hydraulika\"", Run("tap searchButton"));
            Assert.Contains("orderCount TextView \"1\"", Run("item searchEdit 1"));

            Run("back");
            Run("tap scanButton");
            // A scanned code replaces the text filter: the order found by text is gone and an
            // order of the scanned item is shown instead.
            screen = Run("scan 22222222-2222-2222-2222-000000000012");
            Assert.Contains("docNo \"PZ-0002\"", screen);
            Assert.DoesNotContain("docNo \"PZ-0001\"", screen);

            Run("back");
            // An NFC tag read on the list filters by the tagged item and shows its path in the
            // extra text; an unknown tag raises a not-found dialog, which the next line dismisses.
            screen = Run("nfc 22222222-2222-2222-2222-000000000002");
            Assert.Contains("extraTextView TextView \"Úkol: Závod Brno / Lis L1\"", screen);
            Assert.Contains("noneToolbarItemsLinearLayout MvxLinearLayout (2 items)", screen);
            Assert.Contains("dialog: \"Úkol nenalezen\"", Run("nfc 22222222-2222-2222-2222-999999999999"));
            Run("dialog ok");

            // Pulled while a search waits for a busy server: each order is listed once.
            Run("tap searchButton");
            // The search is typed and entered, then a pull is sent before its answer arrives;
            // exactly one item rules out the search result and the refresh result both being added
            // to the list.
            screen = WhileServerBusy("type searchEdit Hydraulika", "enter searchEdit", "pull contentRefreshLayout");
            Assert.Contains("noneToolbarItemsLinearLayout MvxLinearLayout (1 items)", screen);
        }

        [Fact]
        public void StartSeveralSelectedOrders()
        {
            StartAs();
            Run("tap startItem");
            // Selection mode opens with nothing ticked, so the batch start button is disabled.
            Assert.Contains("startMaintenanceButton Button \"Zahájit vybrané úkoly\" disabled", Run("tap selectionButton"));
            Run("item noneToolbarItemsLinearLayout 1 selectCheck");
            var screen = Run("item noneToolbarItemsLinearLayout 2 selectCheck");
            // Orders 1 and 2 are on different components, so ticking the second is refused with a
            // dialog and its box stays unchecked; order 1 is then unticked so the batch can be
            // built from orders 2 and 3.
            Assert.Contains("dialog: \"Nelze spustit úkoly s jinou komponentou než Hydraulika\"", screen);
            Assert.Contains("2. selectCheck \"\" unchecked, docNo \"PZ-0002\"", screen);
            Run("dialog ok");
            Run("item noneToolbarItemsLinearLayout 1 selectCheck");

            // PZ-0002 needs approval and attendance; PZ-0004 may not start before 2030.
            Run("item noneToolbarItemsLinearLayout 2 selectCheck");
            Run("item noneToolbarItemsLinearLayout 3 selectCheck");
            // Starting the batch first asks for the approver's person tag; a wrong person code is
            // rejected and the prompt stays, and the right one moves on to the attendance place
            // tag.
            Assert.Contains("infoText TextView \"Načtěte NFC štítek osoby: Petr Svoboda\"", Run("tap startMaintenanceButton"));
            Assert.Contains("dialog: \"Chybný kód osoby\"", Run("nfc B1001"));
            Run("dialog ok");
            Assert.Contains("infoText TextView \"Načtěte NFC štítek místa: Dílna údržby\"", Run("nfc B1002"));
            // The place tag passes, but the start-date rule of order 3 stops the whole batch, so
            // no work is recorded even for order 2, whose checks all passed.
            Assert.Contains("dialog: \"Úkol PZ-0004 nelze spustit před", Run("nfc " + Dilna));
            Assert.Null(Started("55555555-5555-5555-5555-000000000002"));

            Run("dialog ok");
            // With order 3 unticked the start runs for order 2 alone, and the toast comes straight
            // after the tap with no tag asked again.
            Run("item noneToolbarItemsLinearLayout 3 selectCheck");
            screen = Run("tap startMaintenanceButton");
            Assert.Contains("toast: \"Práce zahájena\"", screen);
            Assert.DoesNotContain("docNo \"PZ-0002\"", screen);
            var work = Started("55555555-5555-5555-5555-000000000002");
            // The work records the signed-in user as starter and the approver whose tag was read
            // as ApprovedByID.
            Assert.Equal((NovakId, SvobodaId), ((string)work.Attribute("UserID"), (string)work.Attribute("ApprovedByID")));
        }

        [Fact]
        public void ViewOneOrderAndStartIt()
        {
            StartAs();
            Run("tap startItem");
            var screen = Run("item noneToolbarItemsLinearLayout 2");
            // The detail of the second order keeps start disabled until attendance at its place is
            // confirmed; the documents tab lists its attachment.
            Assert.StartsWith("StartTaskDetailView \"Zahájení\"", screen);
            Assert.Contains("docNo TextView \"PZ-0002\"", screen);
            Assert.Contains("attendText TextView \"Potvrďte docházku na místě: Dílna údržby\"", screen);
            Assert.Contains("startMaintenanceButton Button \"Zahájit\" disabled", screen);
            Assert.Contains("1. dmsName \"navod-mazani.txt\"", Run("tab dms"));

            Run("tab detail");
            Run("tap attendancePickerButton");
            // A place tag other than the order's own place is rejected; the order's place confirms
            // attendance and enables start.
            Assert.Contains("dialog: \"Chybný kód místa\"", Run("nfc 44444444-4444-4444-4444-000000000001"));
            Run("dialog ok");
            screen = Run("nfc " + Dilna);
            Assert.Contains("attendText TextView \"Docházka potvrzena\"", screen);
            Assert.Contains("startMaintenanceButton Button \"Zahájit\" enabled", screen);

            // Start then asks for the approver tag; reading it starts the order, returns to the
            // list, and the count drops from 3 to 2.
            Run("tap startMaintenanceButton");
            screen = Run("nfc B1002");
            Assert.StartsWith("StartTaskListView", screen);
            Assert.Contains("toast: \"Údržba zahájena\"", screen);
            Assert.Contains("orderCount TextView \"2\"", screen);
            Assert.Equal(SvobodaId, (string)Started("55555555-5555-5555-5555-000000000002").Attribute("ApprovedByID"));

            // Oil from stock, whose location may not be changed: taken where the stock is, and finished from there.
            Assert.Contains("docNo TextView \"PZ-0001\"", Run("item noneToolbarItemsLinearLayout 1"));
            // One tap starts this order with no tag prompt, as its row in the finish list below
            // shows, and back leaves the detail.
            Run("tap startMaintenanceButton");
            Run("back");
            // Carriage returns are stripped so that the match ending in a newline works whatever
            // line endings the dump uses.
            Assert.Contains("4. taskDocNo \"PZ-0001\", taskCirTask \"Výměna oleje\", taskCoaction \"\"\n", Run("tap finishItem").Replace("\r", ""));
            // The finish row's location is the place where the stock lies, not a place picked by
            // the user.
            Assert.Contains("btnLocationText TextView \"Hlavní sklad\"", Run("item finishTaskList 4"));
            Run("back");
            // Selection mode, tick row 4, then finish with a one-hour duration.
            Run("tap selectSwitchButton");
            Assert.Contains("finishButton Button \"Dokončit\" enabled", Run("item finishTaskList 4 taskSelected"));
            Run("tap finishButton");
            Run("tap setDurationButton");
            Run("time 1:00");
            Run("dialog ok");
            Assert.Contains("toast: \"Údržba ukončena\"", Run("tap Finish"));
            // The quantity left at that location shows that the finish booked the oil there.
            Assert.Equal("80", (string)Plant.T("stock").Single(b => (string)b.Attribute("LocationID") == "44444444-4444-4444-4444-000000000001"
                && (string)b.Attribute("CatID") == "33333333-3333-3333-3333-000000000001").Attribute("Qty"));
        }

        [Fact]
        public void StartNewTaskFromTreeWithStockMove()
        {
            StartAs();
            Run("tap startMaintenance");
            Run("tap selectTask");
            // Tree items 3 then 2 choose the task whose TaskID the started row is looked up by
            // below.
            Run("item listView 3");
            Run("item listView 2");
            Run("tap selectItemPartCategory");
            Run("type filter Ložisko");
            // The part filter lists matches with their stock in brackets, 44 pieces before the
            // move.
            Assert.Contains("1. txtName \"Ložisko 6205 2RS (44 ks)\"", Run("enter filter"));
            Assert.Contains("definedPartText TextView \"Ložisko 6205 2RS\"", Run("item listView 1"));

            Run("tap editCount");
            Run("type valueText -3");
            // A negative count is refused with the not-a-number message, so the value is typed
            // again.
            Assert.Contains("dialog: \"Hodnota není číslo\"", Run("tap okButton"));
            Run("dialog ok");
            Run("type valueText 3");
            Assert.Contains("countText TextView \"3 ks\"", Run("tap okButton"));

            Run("tap selectZone");
            // The source zone is picked from the list and the target zone by NFC; both end up in
            // the started row.
            Assert.Contains("zoneText TextView \"Hlavní sklad\"", Run("item listView 1"));
            Run("tap selectTargetZone");
            Assert.Contains("targetZoneText TextView \"Dílna údržby\"", Run("nfc " + Dilna));
            Run("tap editNote");
            Run("type valueText Přesun do dílny");
            Run("tap okButton");

            // After start the form resets: the task is cleared and start stays disabled until a
            // task is chosen again.
            var screen = Run("tap startTaskButton");
            Assert.Contains("toast: \"Úkol zahájen\"", screen);
            Assert.Contains("taskText TextView \"\"", screen);
            Assert.Contains("startTaskButton Button \"Zahájit\" disabled", screen);

            var work = Plant.T("started").Single(w => (string)w.Attribute("TaskID") == "22222222-2222-2222-2222-000000000017");
            Assert.Equal(("33333333-3333-3333-3333-000000000005", "3", "44444444-4444-4444-4444-000000000001", Dilna, "Přesun do dílny"),
                ((string)work.Attribute("DefinedPartID"), (string)work.Attribute("CatQty"), (string)work.Attribute("LocationID"), (string)work.Attribute("NewLocationID"), (string)work.Attribute("Note")));
            string Qty(string loc) => (string)Plant.T("stock").Single(b => (string)b.Attribute("CatID") == "33333333-3333-3333-3333-000000000005" && (string)b.Attribute("LocationID") == loc).Attribute("Qty");
            // After moving 3 pieces the source holds 37 and the target 3.
            Assert.Equal(("37", "3"), (Qty("44444444-4444-4444-4444-000000000001"), Qty(Dilna)));
        }

        /// <summary>Here Odečet motohodin, like Mazání ložisek, needs attendance at the workshop, and Výměna čerpadla and
        /// Výměna oleje each replace a part of their own with serial numbers.</summary>
        [Fact]
        public void StartNewTask_AnotherTaskTakesNoAttendanceOrSerialNumbersOfTheTaskBefore()
        {
            // Picks a tree node by the last two digits of its id.
            XElement Node(string n) => Plant.T("nodes").Single(x => (string)x.Attribute("ID") == "22222222-2222-2222-2222-0000000000" + n);
            // The data is changed before StartAs so that the app loads these attendance, part and
            // serial number settings.
            Node("10").SetAttributeValue("AttPlaceID", Dilna);
            Node("09").SetAttributeValue("IsVariant", "0");
            Node("09").SetAttributeValue("PartCatID", "33333333-3333-3333-3333-000000000002");
            Node("04").SetAttributeValue("HasSerialNo", "1");
            Node("04").SetAttributeValue("PartCatID", "33333333-3333-3333-3333-000000000003");
            StartAs();
            Run("tap startMaintenance");
            // This path chooses the first task, and its attendance is confirmed by the place tag.
            Run("tap selectTask"); Run("item listView 2"); Run("item listView 1"); Run("item listView 1");
            Run("tap editAttendance");
            Assert.Contains("attendanceText TextView \"Docházka potvrzena\"", Run("nfc " + Dilna));
            // Choosing another task that needs the same place resets attendance to unconfirmed and
            // disables start, so attendance is not carried from one task to the next.
            Run("tap selectTask"); Run("item listView 1");
            var s = Run("item listView 3");
            Assert.Contains("attendanceText TextView \"Potvrďte docházku na místě: Dílna údržby\"", s);
            Assert.Contains("startTaskButton Button \"Zahájit\" disabled", s);

            // The serial number list shows only the chosen task's own part; after switching tasks
            // none of the first part's numbers remain.
            Run("tap selectTask"); Run("item listView 1"); Run("item listView 2"); Run("item listView 3");
            Assert.Contains("SN-A10-001", Run("tap editSerialNo"));
            Run("back");
            Run("tap selectTask"); Run("item listView 1"); Run("item listView 1"); Run("item listView 1");
            s = Run("tap editSerialNo");
            Assert.Contains("SN-A11-007", s);
            Assert.DoesNotContain("SN-A10", s);
        }
    }
}

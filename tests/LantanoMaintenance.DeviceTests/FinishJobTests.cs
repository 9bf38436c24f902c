/*
 * Drives the app on the simulated phone through finishing, cancelling and viewing started
 * maintenance work, and checks both the screen text and the server replacement's tables. Started
 * adds a started-work row for Novák straight into the server's data before StartAs opens the app,
 * so the first list load includes it; a row added after the app loaded shows only after a pull to
 * refresh. Screens are walked with Do, and Enter fills the text and metrics pickers, checking and
 * dismissing a refusal dialog when one is expected. Afterwards Work and History look rows up by
 * ID, so a finished or cancelled work is seen leaving the started table and a finished one
 * appearing in history.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Xunit.Abstractions;

namespace LantanoMaintenance.DeviceTests
{
    /// <summary>Finishing, cancelling and viewing started work, reached from the main screen.</summary>
    public class FinishJobTests : DeviceTest
    {
        /// <summary>
        /// IDs of two works already in the server's started table, used to check which rows a
        /// finish or cancel removed and which stayed.
        /// </summary>
        const string MeterWork = "66666666-6666-6666-6666-000000000002", StockInWork = "66666666-6666-6666-6666-000000000003";

        public FinishJobTests(ITestOutputHelper log) : base(log) { }

        /// <summary>Novák's started work of a task (no order unless jobId), started minutes ago.</summary>
        void Started(string id, string taskId, string jobId = "", int minutesAgo = 5, string catQty = null, string locationId = null)
        {
            // taskId completes the last group of the task ID, so "04" gives
            // 22222222-2222-2222-2222-000000000004; StartTime is local time minus minutesAgo in
            // the sortable "s" format, which carries no time zone.
            var w = new XElement("work", new XAttribute("ID", id), new XAttribute("JobID", jobId), new XAttribute("TaskID", "22222222-2222-2222-2222-0000000000" + taskId),
                new XAttribute("UserID", NovakId), new XAttribute("StartTime", DateTime.Now.AddMinutes(-minutesAgo).ToString("s")), new XAttribute("Note", ""));
            // SetAttributeValue with null adds no attribute, so a caller that passes no catQty or
            // locationId gets a row without them.
            w.SetAttributeValue("CatQty", catQty);
            w.SetAttributeValue("LocationID", locationId);
            // The app sees this row only on its next load, so callers add it before StartAs, or
            // restart or refresh afterwards.
            Plant.Db.Element("started").Add(w);
        }

        /// <summary>
        /// Null when no row has the ID, which the tests use to prove a finished or cancelled work
        /// left the started table.
        /// </summary>
        XElement Work(string id) => Plant.T("started").FirstOrDefault(w => (string)w.Attribute("ID") == id);
        /// <summary>
        /// A finished work is found here under the same ID it had while started, as the finish
        /// tests rely on.
        /// </summary>
        XElement History(string id) => Plant.T("history").FirstOrDefault(w => (string)w.Attribute("ID") == id);

        /// <summary>Types into the open text or metrics picker and taps OK; a refusal stays on the picker with its dialog.</summary>
        string Enter(string text, string refusal = null)
        {
            Do("type valueText " + text);
            var screen = Do("tap okButton");
            // On a refusal the dialog is checked and dismissed, leaving the picker open for the
            // next Enter; the returned screen is still the one that holds the dialog.
            if (refusal != null)
            {
                Assert.Contains("dialog: \"" + refusal + "\"", screen);
                Do("dialog ok");
            }
            return screen;
        }

        [Fact]
        public void ListsStartedWorkForReportingAndSelectsIt()
        {
            StartAs();
            var s = Do("tap finishItem");
            // Item 1 carries the Nevyplněno flag, and with nothing selected Finish starts
            // disabled.
            Assert.Contains("1. taskDocNo \"PZ-0008\", taskCirTask \"Odečet motohodin\", taskCoaction \"Petr Svoboda\", taskNotReady \"Nevyplněno\"", s);
            // Removing carriage returns lets the trailing \n mark the end of item 2's line,
            // proving it has no not-filled-in field after taskCoaction.
            Assert.Contains("2. taskDocNo \"ZP-0001\", taskCirTask \"Příjem na sklad\", taskCoaction \"\"\n", s.Replace("\r", ""));
            Assert.Contains("finishButton Button \"Dokončit\" disabled", s);

            // Selection mode adds an unchecked box to each item.
            s = Do("tap selectSwitchButton");
            Assert.Contains("1. taskSelected \"\" unchecked", s);
            Assert.Contains("2. taskSelected \"\" unchecked", s);
            s = Do("item finishTaskList 2 taskSelected");
            Assert.Contains("2. taskSelected \"\" checked", s);
            Assert.Contains("finishButton Button \"Dokončit\" enabled", s);
            // Adding item 1, which is not filled in, to the selection disables Finish again
            // although item 2 stays checked.
            s = Do("item finishTaskList 1 taskSelected");
            Assert.Contains("finishButton Button \"Dokončit\" disabled", s);

            // A part with no stock left has no default location: picked twice, the note stays an unsaved change.
            Plant.T("stock").Where(b => (string)b.Attribute("CatID") == "33333333-3333-3333-3333-000000000004").Remove();
            Do("item finishTaskList 2");
            Do("tap btnRemarks");
            Enter("Dodáno 10 ks");
            for (int i = 0; i < 2; i++)
            {
                Do("tap btnAssetCategory");
                Do("type filter pás");
                Do("enter filter");
                s = Do("item listView 1");
            }
            Assert.Contains("btnLocationText TextView \"\"", s);
            // Back from the detail returns to the list without asking; the next Back, leaving the
            // list with the remark unsaved, asks for confirmation, where cancel stays on the list
            // and OK goes to the main screen.
            s = Do("back");
            Assert.Contains("FinishTaskListView", s);
            s = Do("back");
            Assert.Contains("dialog: \"Opravdu", s);
            s = Do("dialog cancel");
            Assert.Contains("FinishTaskListView", s);
            Do("back");
            Assert.StartsWith("MainView", Do("dialog ok"));
        }

        [Fact]
        public void EntersTheFinishDetailsOfATask()
        {
            // Task 13 with an order adds a third list item, which the later list check shows as
            // PZ-0002.
            Started("66666666-6666-6666-6666-000000000009", "13", "55555555-5555-5555-5555-000000000002");
            StartAs();
            Do("tap finishItem");
            var s = Do("item finishTaskList 3");
            // Both of the order's approvers are listed, and the new work starts as not filled in.
            Assert.Contains("btnApprovedByText TextView \"Petr Svoboda, Eva Černá\"", s);
            Assert.Contains("detailNotReady", s);

            Do("tap btnWorkType");
            // Choosing a work type clears the work reason, which then has to be picked again from
            // its own list.
            s = Do("item listView 1");
            Assert.Contains("btnWorkReasonText TextView \"\"", s);
            Do("tap btnWorkReason");
            s = Do("item listView 1");
            Assert.DoesNotContain("btnWorkReasonText TextView \"\"", s);

            Do("tap btnApprovedBy");
            // B1001 is refused as a wrong person code; B1005 is accepted and replaces the two
            // approvers shown, leaving Eva Černá alone.
            Assert.Contains("dialog: \"Chybný kód osoby\"", Do("nfc B1001"));
            Do("dialog ok");
            s = Do("nfc B1005");
            Assert.Contains("btnApprovedByText TextView \"Eva Černá\"", s);

            Do("tap btnAttendance");
            // A scan of the first ID is refused with a dialog and the third confirms attendance,
            // yet the task stays not filled in until a part is selected below.
            Assert.Contains("dialog: \"", Do("nfc 44444444-4444-4444-4444-000000000001"));
            Do("dialog ok");
            s = Do("nfc 44444444-4444-4444-4444-000000000003");
            Assert.Contains("btnAttendanceText TextView \"Docházka potvrzena\"", s);
            Assert.Contains("detailNotReady", s);
            s = Do("item taskParts 1 taskPartSelected");
            Assert.DoesNotContain("detailNotReady", s);
            s = Do("back");
            // The line now ends right after the empty taskCoaction, so the not-filled-in flag is
            // gone.
            Assert.Contains("3. taskDocNo \"PZ-0002\", taskCirTask \"Mazání ložisek\", taskCoaction \"\"\n", s.Replace("\r", ""));

            // The meter may not go back below its last reading.
            Do("item finishTaskList 1");
            Do("tap btnMetricsReading");
            // Each refused entry leaves the picker open, so the next Enter types into it again;
            // 4000 is not below the last reading 3980 and is kept.
            Enter("100", "Hodnota nesmí být menší než poslední odečet 3980");
            Enter("abc", "Hodnota není číslo");
            s = Enter("4000");
            Assert.Contains("btnMetricsReadingText TextView \"4000\"", s);
            s = Do("back");
            Assert.Contains("1. taskDocNo \"PZ-0008\", taskCirTask \"Odečet motohodin\", taskCoaction \"Petr Svoboda\"\n", s.Replace("\r", ""));
        }

        [Fact]
        public void RefusesAWrongQuantity()
        {
            // CatQty 40 on the started row is the upper bound the quantity picker enforces, as the
            // refusal of 41 shows.
            Started("66666666-6666-6666-6666-000000000009", "04", catQty: "40");
            StartAs();
            Do("tap finishItem");
            Do("item finishTaskList 3");
            Do("tap btnQuantity");
            Enter("x", "Hodnota není číslo");
            Enter("-1", "Hodnota nesmí být záporná");
            Enter("0", "Hodnota musí být větší než 0");
            Enter("41", "Nejvyšší povolená hodnota je 40");
            // A comma decimal is accepted and shown with the unit l.
            Assert.Contains("btnQuantityText TextView \"12,5 l\"", Enter("12,5"));
        }

        [Fact]
        public void AddsEditsAndRemovesRelatedTasks()
        {
            Started("66666666-6666-6666-6666-000000000009", "04", catQty: "40");
            StartAs();
            Do("tap finishItem");
            Do("item finishTaskList 3");
            var s = Do("tab related");
            Assert.Contains("1. relatedSelected \"Kontrola tlaku\" unchecked", s);

            // Another approval than the task's: refused with the server's reason.
            Do("tap btnAddRelated");
            // Going up a level and picking items 2 then 3 reaches a task with another approver,
            // while item 2 picked directly below adds Kontrola tlaku.
            Do("tap upButton");
            Do("item listView 2");
            s = Do("item listView 3");
            Assert.Contains("dialog: \"Souběžná činnost má jiného schvalovatele\"", s);
            Do("dialog ok");

            Do("tap btnAddRelated");
            s = Do("item listView 2");
            Assert.Contains("1. relatedName \"Kontrola tlaku\"", s);
            Assert.Contains("relatedSelectedText TextView \"Kontrola tlaku\"", s);
            Do("item relatedTasksWithLine 1 btnRemarks");
            s = Enter("Tlak 180 bar");
            Assert.Contains("btnRemarksText \"Tlak 180 bar\"", s);
            Do("item relatedTasksWithLine 1 btnWorkType");
            s = Do("item listView 1");
            Assert.Contains("btnWorkTypeText \"Preventivní údržba\"", s);
            // Removing the only added related task empties the list and clears the selected-task
            // text.
            s = Do("item relatedTasksWithLine 1 btnRemove");
            Assert.Contains("relatedTasksWithLine MvxLinearLayout (0 items)", s);
            Assert.Contains("relatedSelectedText TextView \"\"", s);

            // A related task's part is taken from a location that has it: Back asks nothing.
            Started("66666666-6666-6666-6666-000000000019", "13");
            // Restarting the app makes its list load the row just added, which appears as item 4.
            StartAs();
            Do("tap finishItem");
            Do("item finishTaskList 4");
            Do("tab related");
            Do("item relatedTasks 1 relatedSelected");
            Do("item relatedTasks 1 btnAssetCategory");
            Do("tap addButton");
            Do("type filter pás");
            Do("enter filter");
            Do("item listView 1");
            // The location list of the picked part gives Hlavní sklad as its first entry, with 1 m
            // taken.
            Do("item listView 1 imgEditLocation");
            Assert.Contains("1. txtName \"Dopravní pás 500 mm\", txtLocation \"Hlavní sklad\", txtPartQty \"1 m\"", Do("item listView 1"));
            Do("back");
            Assert.StartsWith("FinishTaskListView", Do("back"));
        }

        [Fact]
        public void FinishesWithDurationPriceAndParts()
        {
            const string OilWork = "66666666-6666-6666-6666-000000000009";
            // Ten units from location 0001 on the started row; after the finish the history row
            // keeps CatQty 10.
            Started(OilWork, "04", catQty: "10", locationId: "44444444-4444-4444-4444-000000000001");
            StartAs();
            Do("tap finishItem");
            Do("tap selectSwitchButton");
            // Only item 3, the oil change, is selected for finishing; its related task then gets a
            // reading of 185 and a part.
            Do("item finishTaskList 3 taskSelected");
            Do("item finishTaskList 3");
            Do("tab related");
            Do("item relatedTasks 1 relatedSelected");
            Do("item relatedTasks 1 btnMetricsReading");
            Enter("185");
            Do("item relatedTasks 1 btnMore");
            Do("item relatedTasks 1 taskPartSelected");
            var s = Do("back");
            // The work was started with no order, so its document number is empty.
            Assert.Contains("3. taskSelected \"\" checked, taskDocNo \"\", taskCirTask \"Výměna oleje\", taskCoaction \"\"\n", s.Replace("\r", ""));
            s = Do("tap finishButton");
            // Each task gets 11:59, which add up to the 23:58 shown as selected, one minute under
            // the 23:59 total.
            Assert.Contains("1. durationGroupName \"Jan Novák\", durationTotal \"Celkem 23:59, vybráno 23:58\", durationItemPriceTextView \"Výměna oleje\", setDurationButton \"11:59\", "
                + "durationItemPriceTextView \"Kontrola tlaku\", durationItemPrice \"\", setDurationButton \"11:59\"", s);

            Do("tap setDurationButton");
            Do("time 23:00");
            Assert.Contains("setDurationButton \"23:00\"", Do("dialog ok"));
            // With 23:00 set the two durations add up to 34:59, over the 23:59 total, and Finish
            // is refused.
            Assert.Contains("dialog: \"Ukončení není povoleno", Do("tap Finish"));
            Do("dialog ok");
            // A long press on the task name opens its menu, whose first entry asks for a price
            // that must be a number above zero.
            Do("long durationItemPriceTextView");
            Do("menu 1");
            Enter("abc", "Cena musí být číslo");
            Enter("0", "Cena musí být větší než 0");
            Assert.Contains("\"Výměna oleje (150 Kč)\"", Enter("150"));
            Do("tap setDurationButton");
            // With 1:00 the sum is 12:59, under the total, and Finish then goes through.
            Do("time 1:00");
            Do("dialog ok");
            s = Do("tap Finish");
            Assert.StartsWith("FinishTaskListView", s);
            Assert.Contains("toast: \"Údržba ukončena\"", s);
            // Three items become two: the oil work left the started table, while the meter work
            // stays.
            Assert.Contains("finishTaskList MvxLinearLayout (2 items)", s);

            Assert.Null(Work(OilWork));
            Assert.NotNull(Work(MeterWork));
            var oil = History(OilWork);
            // Durations are stored in minutes: 1:00 gives 60 here, and the related task's 11:59
            // gives the 719 checked below.
            Assert.Equal(("60", "150", "10"), ((string)oil.Attribute("Duration"), (string)oil.Attribute("Price"), (string)oil.Attribute("CatQty")));
            // The related task gets its own history row, pointing at the oil work through
            // MainHistoryID.
            var related = Plant.T("history").Single(h => (string)h.Attribute("MainHistoryID") == OilWork);
            Assert.Equal(("22222222-2222-2222-2222-000000000005", "719", "185", "cccccccc-cccc-cccc-cccc-000000000004"),
                ((string)related.Attribute("TaskID"), (string)related.Attribute("Duration"), (string)related.Attribute("MetricsValue"), (string)related.Attribute("TaskParts")));
        }

        [Fact]
        public void FinishingAgainAfterARefusalSendsOnlyTheWorkNotFinishedYet()
        {
            const string OilWork = "66666666-6666-6666-6666-000000000009";
            Started(OilWork, "04", catQty: "10", locationId: "44444444-4444-4444-4444-000000000001");
            // The server rolls its tables back on a refusal, so the oil's balance is looked up each time.
            XElement Oil() => Plant.T("stock").First(b => (string)b.Attribute("CatID") == "33333333-3333-3333-3333-000000000001");
            StartAs();
            Do("tap finishItem");
            Do("tap selectSwitchButton");
            // Items 2 and 3 are sent in one finish, and the stock is changed only after the
            // duration screen is open.
            Do("item finishTaskList 2 taskSelected");
            Do("item finishTaskList 3 taskSelected");
            Do("tap finishButton");

            // The oil was taken meanwhile: the stock-in is finished, the oil change refused.
            Oil().SetAttributeValue("Qty", "5");
            // Five units in stock against the work's CatQty of 10.
            Assert.Contains("dialog: \"Nedostatek zásob na skladovém místě.\"", Do("tap Finish"));
            Do("dialog ok");
            Assert.Null(Work(StockInWork));
            Assert.NotNull(Work(OilWork));

            // Once the oil is back, finishing again sends the oil change alone.
            Oil().SetAttributeValue("Qty", "120");
            var s = Do("tap Finish");
            Assert.Contains("toast: \"Údržba ukončena\"", s);
            // Single fails if the stock-in gets a second history row, so it proves the second
            // finish did not send it again.
            Assert.Single(Plant.T("history"), h => (string)h.Attribute("ID") == StockInWork);
            Assert.NotNull(History(OilWork));
        }

        [Fact]
        public void CancelsStartedWork()
        {
            // Every seeded started row is moved to three minutes ago before the app loads them.
            foreach (var w in Plant.T("started"))
                w.SetAttributeValue("StartTime", DateTime.Now.AddMinutes(-3).ToString("s"));
            Started("66666666-6666-6666-6666-000000000009", "13", "55555555-5555-5555-5555-000000000002");
            StartAs();
            var s = Do("tap finishItem");
            // Storno is enabled before anything is selected.
            Assert.Contains("TopRightButton Button \"Storno\" enabled", s);
            s = Do("tap TopRightButton");
            Assert.Contains("dialog: \"Opravdu stornovat údržbu?\" [OK] [Storno]", s);
            s = Do("dialog ok");
            // Before any selection, confirming is met by a demand for a note on the coaction of
            // PZ-0008.
            Assert.Contains("dialog: \"Úkol Odečet motohodin (PZ-0008): u souběžné činnosti Petr Svoboda vyplňte poznámku\"", s);
            Do("dialog ok");

            // Selecting items 2 and 3 leaves PZ-0008 out; the cancel then asks for a person's NFC
            // code, and B1002 completes it.
            Do("tap selectSwitchButton");
            Do("item finishTaskList 2 taskSelected");
            Do("item finishTaskList 3 taskSelected");
            Do("tap TopRightButton");
            s = Do("dialog ok");
            Assert.Contains("NfcValuePickerPage", s);
            s = Do("nfc B1002");
            Assert.Contains("toast: \"Údržba stornována\"", s);
            Assert.Contains("finishTaskList MvxLinearLayout (1 items)", s);
            // Only the meter work is left in the started table.
            Assert.NotNull(Work(MeterWork));
            Assert.Null(Work(StockInWork));
            Assert.Null(Work("66666666-6666-6666-6666-000000000009"));
        }

        [Fact]
        public void ViewsTheWorkStartedNow()
        {
            StartAs();
            var s = Do("tap startedItem");
            // The started list shows work of all users, not only Novák's: four rows, the first by
            // Marie Dvořáková.
            Assert.Contains("startedTaskList MvxLinearLayout (4 items)", s);
            Assert.Contains("1. startedDocNo \"PZ-0007\", startedCirTask \"Kontrola tlaku\", startedPerson \"Marie Dvořáková\"", s);

            // Added after the app loaded, so it shows up only after the pull to refresh below.
            Started("66666666-6666-6666-6666-000000000009", "13", "55555555-5555-5555-5555-000000000002");
            s = Do("pull swiperefresh");
            Assert.Contains("5. startedDocNo \"PZ-0002\", startedCirTask \"Mazání ložisek\", startedPerson \"Jan Novák\"", s);
            s = Do("item startedTaskList 5");
            Assert.Contains("StartedTaskDetailView", s);
            Assert.Contains("startedCirPath TextView \"Závod Brno / Linka L2 / Dopravník\"", s);
            s = Do("tab dms");
            Assert.Contains("1. dmsName \"navod-mazani.txt\", dmsInfo \"Návody\"", s);
        }
    }
}

/*
 * Drives the request and history screens on the simulated phone through Run commands, then checks
 * both the dumped screen text and the rows left in the plant tables. Row finds one row of a table
 * by its ID, Job(n) builds the job IDs that Row is given, and TextColor reads a view's colour in
 * the form the state colours are written. Several tests change plant rows before StartAs or while
 * a screen is open, and where each change falls among the Run steps is what the scenario checks.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Widget;
using Xunit;

namespace LantanoMaintenance.DeviceTests
{
    /// <summary>
    /// The request and history jobs from the main screen: list and filter requests, create a request with a photo,
    /// order or save a request, list and filter history, edit a history record and start a follow-up request.
    /// </summary>
    public class RequestHistoryJobTests : DeviceTest
    {
        /// <summary>
        /// Single throws when no row or more than one row has the ID, so a wrong ID fails the test
        /// at this lookup rather than at a later assertion.
        /// </summary>
        XElement Row(string table, string id) => Plant.T(table).Single(r => (string)r.Attribute("ID") == id);

        /// <summary>
        /// Pads n to twelve digits after a fixed prefix: Job(6) gives
        /// "55555555-5555-5555-5555-000000000006".
        /// </summary>
        static string Job(int n) => "55555555-5555-5555-5555-" + n.ToString("000000000000");

        /// <summary>The text colour of the view, as the state's colour is given ("#RRGGBB").</summary>
        string TextColor(string idName) => "#" + ((TextView)Phone.Find(idName)).TextColor.ToString().Substring(3);

        /// <summary>
        /// The dump lists my requests under filterLinearLayout and the others' under
        /// MoreLinearLayout, each with its item count, which the assertions compare after every
        /// filter.
        /// </summary>
        [Fact]
        public void Requests_MineAndOthers_FilteredBySearchSuggestionScanAndNfc()
        {
            StartAs();
            string s = Run("tap requestItem");
            Assert.Contains("filterLinearLayout MvxLinearLayout (1 items)", s);
            Assert.Contains("RequestDocNo \"PZ-0005\"", s);
            Assert.Contains("MoreLinearLayout MvxLinearLayout (7 items)", s);

            // A search narrows both sections: with "Kontrola" no request of mine is left and two
            // of the others' are.
            Run("tap RequestListSearchButton");
            Run("type RequestListSearchEdit Kontrola");
            s = Run("enter RequestListSearchEdit");
            Assert.Contains("filterLinearLayout MvxLinearLayout (0 items)", s);
            Assert.Contains("MoreLinearLayout MvxLinearLayout (2 items)", s);

            // Closing the search clears the filter; reopened, the stored text is offered.
            Assert.Contains("(7 items)", Run("tap RequestListSearchButton"));
            // Reopening the search offers the stored text as suggestion 1, and picking it at the
            // next line filters to the same two requests again.
            Assert.Contains("1. \"Kontrola\"", Run("tap RequestListSearchButton"));
            Assert.Contains("MoreLinearLayout MvxLinearLayout (2 items)", Run("item RequestListSearchEdit 1"));

            // A scanned document number leaves just the request with that number.
            Run("tap RequestListScanButton");
            s = Run("scan PZ-0003");
            Assert.Contains("MoreLinearLayout MvxLinearLayout (1 items)", s);
            Assert.Contains("RequestDocNo \"PZ-0003\"", s);

            // An NFC tag holding a tree item's ID shows that item's path and filters to its
            // requests, while an ID of no item is refused with a dialog.
            s = Run("nfc 22222222-2222-2222-2222-000000000012");
            Assert.Contains("RequestListExtraTextView TextView \"Cesta: Závod Brno / Linka L2 / Dopravník\"", s);
            Assert.Contains("MoreLinearLayout MvxLinearLayout (1 items)", s);
            Assert.Contains("RequestDocNo \"PZ-0002\"", s);
            Assert.Contains("dialog: \"Zařízení nenalezeno\"", Run("nfc 22222222-2222-2222-2222-999999999999"));
            Run("dialog ok");

            // Pulled while a search waits for a busy server: each request is listed once.
            Run("tap RequestListSearchButton");
            // The three steps are passed in order (typing, confirming the search, pulling to
            // refresh), and the count of two is the same as for the search on an idle server, so
            // no request is listed twice.
            s = WhileServerBusy("type RequestListSearchEdit Kontrola", "enter RequestListSearchEdit", "pull swiperefresh");
            Assert.Contains("MoreLinearLayout MvxLinearLayout (2 items)", s);

            // Without ShowSectionOthers only my requests are shown.
            Plant.T("configs").Single(c => (string)c.Attribute("SID") == "DEMO").SetAttributeValue("ShowSectionOthers", "0");
            // The restart comes after the config row is changed, so the request list is built with
            // ShowSectionOthers at "0" and the others' section is missing from the dump, not just
            // empty.
            StartAs();
            s = Run("tap requestItem");
            Assert.Contains("filterLinearLayout MvxLinearLayout (1 items)", s);
            Assert.DoesNotContain("MoreLinearLayout", s);
        }

        [Fact]
        public void CreateRequest_WithPhoto_IsSentAndTheFormResets()
        {
            // Three temporary files: a 3-byte photo, a 2-byte file with no extension, and one set
            // to 40 × 1024 × 1024 + 1 = 41,943,041 bytes, one byte past 40 MiB.
            string photo = Path.Combine(Path.GetTempPath(), "request-pas.jpg"), big = Path.Combine(Path.GetTempPath(), "request-big.jpg");
            string noExtension = Path.Combine(Path.GetTempPath(), "request-foto");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(noExtension, new byte[] { 4, 5 });
            using (var f = File.Create(big))
                f.SetLength(40 * 1024 * 1024 + 1);
            // The finally block deletes the temporary files even when an assertion fails.
            try
            {
                StartAs();
                string s = Run("tap requestMaintenance");
                Assert.Contains("txtPriority TextView \"Normální\"", s);
                Assert.Contains("btnMakeOrder Button \"Odeslat\" disabled", s);

                // A task with variants: the variant is offered.
                Run("tap btPartId"); Run("item listView 1"); Run("item listView 2"); Run("item listView 3");
                // The task picked through the three list steps above has variants, so the variant
                // picker can be opened and its choice is shown with a quantity.
                Run("tap btWorkTypeVariant");
                Assert.Contains("txtVariant TextView \"Čerpadlo A11VO (1 ks)\"", Run("item listView 2"));

                // Picking another path leads to a task without variants, and the variant line then
                // leaves the screen.
                Run("tap btPartId"); Run("item listView 2"); Run("item listView 1");
                s = Run("item listView 2");
                Assert.Contains("txtTask TextView \"Výměna pásu (Závod Brno / Linka L2 / Dopravník)\"", s);
                Assert.DoesNotContain("txtVariant", s);
                Run("tap btPriority");
                Assert.Contains("txtPriority TextView \"Vysoká\"", Run("item listView 2"));
                Run("tap btDefinedPart"); Run("type filter pás"); Run("enter filter");
                Assert.Contains("txtDefinedPart TextView \"Dopravní pás 500 mm\"", Run("item listView 1"));
                // A quantity that is not a number is refused by a dialog, and after the dialog a
                // numeric value is shown with its unit.
                Run("tap btCatQty"); Run("type valueText abc");
                Assert.Contains("dialog: \"Hodnota není číslo\"", Run("tap okButton"));
                Run("dialog ok"); Run("type valueText 3");
                Assert.Contains("txtCatQty TextView \"3 m\"", Run("tap okButton"));
                Run("tap imgWorkType"); Run("item listView 1");
                Run("tap imgWorkReason");
                Assert.Contains("txtWorkReason TextView \"Opotřebení\"", Run("item listView 2"));
                Run("tap btNote"); Run("type valueText Natržený pás"); Run("tap okButton");
                Assert.Contains("chkDowntime CheckBox \"Prostoj\" checked", Run("check chkDowntime"));

                // The file one byte past 40 MiB is refused, and the picker has to be opened again
                // before the small photo is attached.
                Run("tap btAttachFile");
                Assert.Contains("dialog: \"Soubor je příliš velký\"", Run("file " + big));
                Run("dialog ok");
                Run("tap btAttachFile");
                Assert.Contains("txtFile TextView \"request-pas.jpg", Run("file " + photo));

                // After a successful send the form goes back to its defaults: normal priority, no
                // task and a disabled send button.
                s = Run("tap btnMakeOrder");
                Assert.Contains("toast: \"Úkol uložen\"", s);
                Assert.Contains("txtPriority TextView \"Normální\"", s);
                Assert.Contains("txtTask TextView \"\"", s);
                Assert.Contains("btnMakeOrder Button \"Odeslat\" disabled", s);

                // The new job is found by its note text, and the tuples below compare status,
                // task, priority, defined part, quantity, downtime flag, work type and work reason
                // with what was picked.
                var job = Plant.T("jobs").Single(j => (string)j.Attribute("Note") == "Natržený pás");
                Assert.Equal(("R", "22222222-2222-2222-2222-000000000014", "2"), ((string)job.Attribute("Status"), (string)job.Attribute("TaskID"), (string)job.Attribute("PriorityID")));
                Assert.Equal(("33333333-3333-3333-3333-000000000004", "3", "1"), ((string)job.Attribute("DefinedPartID"), (string)job.Attribute("CatQty"), (string)job.Attribute("IsDowntime")));
                Assert.Equal(("aaaaaaaa-aaaa-aaaa-aaaa-000000000001", "abababab-abab-abab-abab-000000000002"), ((string)job.Attribute("WorkTypeID"), (string)job.Attribute("WorkReasonID")));
                // The photo is stored as a document whose ParentID is the job's ID, with its name
                // split into the part before the dot and the extension.
                var doc = Plant.T("documents").Single(d => (string)d.Attribute("ParentID") == (string)job.Attribute("ID"));
                Assert.Equal(("request-pas", "jpg"), ((string)doc.Attribute("Name"), (string)doc.Attribute("FileExt")));

                // A photo named without an extension is attached as well.
                Run("tap btPartId"); Run("item listView 2"); Run("item listView 1"); Run("item listView 2");
                // A work type is picked again because the form was reset after the first send.
                Run("tap imgWorkType"); Run("item listView 1");
                Run("tap btAttachFile"); Run("file " + noExtension);
                Assert.Contains("toast: \"Úkol uložen\"", Run("tap btnMakeOrder"));
                // The name without an extension is kept whole, and FileExt is stored as an empty
                // string.
                Assert.Contains(Plant.T("documents"), d => (string)d.Attribute("Name") == "request-foto" && (string)d.Attribute("FileExt") == "");
            }
            finally
            {
                File.Delete(photo);
                File.Delete(big);
                File.Delete(noExtension);
            }
        }

        /// <summary>
        /// The request is first opened from the others' section, then ordered from its detail
        /// screen, after which an ordered one is edited and saved.
        /// </summary>
        [Fact]
        public void RequestDetail_RequestedIsOrdered_OrderedIsSaved()
        {
            // The defined part and quantity are set on the row before StartAs, so the detail
            // screen shows them as the part's name and "6 m".
            Row("jobs", Job(6)).SetAttributeValue("DefinedPartID", "33333333-3333-3333-3333-000000000004");
            Row("jobs", Job(6)).SetAttributeValue("CatQty", "6");
            StartAs();
            Run("tap requestItem");
            // Both the list's state text and the detail's state text use the same colour for this
            // request.
            Assert.Equal("#1565C0", TextColor("RequestState"));
            string s = Run("item MoreLinearLayout 1");
            Assert.Contains("txtDocNo TextView \"PZ-0006\"", s);
            Assert.Contains("txtUndefCat TextView \"Dopravní pás 500 mm\"", s);
            Assert.Contains("txtCatQty TextView \"6 m\"", s);
            Assert.Equal("#1565C0", TextColor("txtState"));
            Assert.Contains("btnStart Button \"Zahájit\" enabled", s);

            Run("tap btPriority"); Run("item listView 3");
            // The tolerance is validated in two steps: "x" is refused as not a number, "-1" as
            // negative, and "2" is shown as "2 h" and later stored as "2".
            Run("tap btTolerance"); Run("type valueText x");
            Assert.Contains("dialog: \"Hodnota není číslo\"", Run("tap okButton"));
            Run("dialog ok"); Run("type valueText -1");
            Assert.Contains("dialog: \"Hodnota nesmí být záporná\"", Run("tap okButton"));
            Run("dialog ok"); Run("type valueText 2");
            Assert.Contains("txtTolerance TextView \"2 h\"", Run("tap okButton"));
            Run("tap btWho"); Run("type filter Dvo");
            Assert.Contains("1. txtName \"Marie Dvořáková\"", Run("tap searchButton"));
            Assert.Contains("txtWhom TextView \"Marie Dvořáková\"", Run("item listView 1"));
            Run("tap imgCoordinator");
            Assert.Contains("txtCoordinator TextView \"Petr Svoboda\"", Run("item listView 1"));
            // The date and time pickers give "20.7.2025 10:30" on screen, which is stored as
            // "2025-07-20T10:30:00".
            Run("tap btnDeadline"); Run("date 20.7.2025"); Run("time 10:30");
            Assert.Contains("txtDeadline TextView \"20.7.2025 10:30\"", Run("tap okButton"));
            Run("tap btNote"); Run("type valueText Objednat revizi"); Run("tap okButton");
            Run("tap imgWorkType"); Run("item listView 1");
            Run("tap imgWorkReason");
            Assert.Contains("txtWorkReason TextView \"Plán údržby\"", Run("item listView 1"));

            // Ordered meanwhile by someone else: the refusal is shown and the screen stays.
            var job = Row("jobs", Job(6));
            // The row's status is changed while the detail screen is open, so the start is checked
            // against the stored state: it is refused with a dialog naming that state, and the
            // screen stays.
            job.SetAttributeValue("Status", "O");
            Assert.Contains("dialog: \"Úkol nelze spustit ve stavu Objednáno\"", Run("tap btnStart"));
            Run("dialog ok");
            // With the status back at "R" the start goes through, a toast is shown and the app
            // returns to the request list.
            job.SetAttributeValue("Status", "R");
            s = Run("tap btnStart");
            Assert.Contains("toast: \"Hlášení uloženo\"", s);
            Assert.StartsWith("RequestListView", s);
            // The two arrays pair by position: each expected value is checked against the
            // attribute at the same index.
            Assert.Equal(new[] { "O", "3", "11111111-1111-1111-1111-000000000003", "11111111-1111-1111-1111-000000000002", "2", "2025-07-20T10:30:00", "Objednat revizi", "aaaaaaaa-aaaa-aaaa-aaaa-000000000002", "abababab-abab-abab-abab-000000000003" },
                new[] { "Status", "PriorityID", "WhomID", "CoordinatorID", "Tolerance", "Deadline", "Note", "WorkTypeID", "WorkReasonID" }.Select(a => (string)job.Attribute(a)));

            // An ordered request: Save only once something changed.
            s = Run("item MoreLinearLayout 6");
            // Opening an ordered request shows Save in place of Start, disabled until a field
            // changes.
            Assert.Contains("txtDocNo TextView \"PZ-0001\"", s);
            Assert.Contains("btnStart Button \"Uložit\" disabled", s);
            Assert.Equal("#EF6C00", TextColor("txtState"));
            Run("tap btNote"); Run("type valueText Olej doplnit");
            Assert.Contains("btnStart Button \"Uložit\" enabled", Run("tap okButton"));
            s = Run("tap btnStart");
            Assert.Contains("toast: \"Hlášení aktualizováno\"", s);
            Assert.Contains("btnStart Button \"Uložit\" disabled", s);
            // The saved note lands on the row with ID Job(1), and after saving the button is
            // disabled again.
            Assert.Equal("Olej doplnit", (string)Row("jobs", Job(1)).Attribute("Note"));
        }

        /// <summary>
        /// History lists my records under layoutMyList and gives only a count for the others until
        /// imageViewShowOther is tapped.
        /// </summary>
        [Fact]
        public void History_MineAndOthers_FilteredBySearchScanAndNfc()
        {
            StartAs();
            string s = Run("tap historyItem");
            Assert.Contains("layoutMyList MvxLinearLayout (2 items)", s);
            Assert.Contains("otherHistoryCount TextView \"1\"", s);
            Assert.DoesNotContain("layoutOtherList", s);
            Assert.Contains("layoutOtherList MvxLinearLayout (1 items)", Run("tap imageViewShowOther"));

            // Searching narrows my list to one record and the others' list to none.
            Run("tap buttonZoneSearch"); Run("type searchEdit Mazání");
            s = Run("enter searchEdit");
            Assert.Contains("layoutMyList MvxLinearLayout (1 items)", s);
            Assert.Contains("historyDocNo \"PZ-0009\"", s);
            Assert.Contains("layoutOtherList MvxLinearLayout (0 items)", s);

            // A scanned document number of another user's record leaves my list empty and shows
            // that record.
            Run("tap historyScanButton");
            s = Run("scan PZ-0010");
            Assert.Contains("layoutMyList MvxLinearLayout (0 items)", s);
            Assert.Contains("historyDocNo \"PZ-0010\"", s);

            // An NFC tag of a tree item shows the extra text and filters history to that item's
            // records.
            s = Run("nfc 22222222-2222-2222-2222-000000000012");
            Assert.Contains("extraText TextView", s);
            Assert.Contains("layoutMyList MvxLinearLayout (1 items)", s);
            Assert.Contains("historyDocNo \"PZ-0009\"", s);

            // Pulled while a search waits for a busy server: each record is listed once.
            Run("tap buttonZoneSearch");
            // The same three-step sequence as for requests, and here too one record is listed, not
            // duplicates.
            s = WhileServerBusy("type searchEdit Mazání", "enter searchEdit", "pull swiper");
            Assert.Contains("layoutMyList MvxLinearLayout (1 items)", s);
        }

        [Fact]
        public void HistoryDetail_SavedAndFollowUpRequestCarriesTheRecord()
        {
            // The record's detail opens with Save disabled until something changes.
            StartAs();
            Run("tap historyItem");
            string s = Run("item layoutMyList 1");
            Assert.Contains("txtDocNo TextView \"PZ-0009\"", s);
            Assert.Contains("closeTaskButton Button \"Uložit\" disabled", s);

            // Each refused duration shows its own dialog, and the later attempt is made after
            // dismissing it; 1:00 is shown as "01:00" and stored as Duration "60".
            Run("tap editTime"); Run("time 2:00");
            Assert.Contains("dialog: \"Nová hodnota je nižší než předchozí\"", Run("tap okButton"));
            Run("dialog ok"); Run("time 0:00");
            Assert.Contains("dialog: \"Nová hodnota musí být větší než 0\"", Run("tap okButton"));
            Run("dialog ok"); Run("time 1:00");
            s = Run("tap okButton");
            Assert.Contains("txtDuration TextView \"01:00\"", s);
            Assert.Contains("closeTaskButton Button \"Uložit\" enabled", s);
            Run("tap editNote"); Run("type valueText Hotovo"); Run("tap okButton");
            // After saving, Save is disabled again, and the history row holds the new note and
            // duration.
            s = Run("tap closeTaskButton");
            Assert.Contains("toast: \"Uloženo\"", s);
            Assert.Contains("closeTaskButton Button \"Uložit\" disabled", s);
            var hist = Row("history", "77777777-7777-7777-7777-000000000001");
            Assert.Equal(("Hotovo", "60"), ((string)hist.Attribute("Note"), (string)hist.Attribute("Duration")));

            // The follow-up request: the record's document number, its part as the tree's start, the record as its report.
            s = Run("tap createNewTaskButton");
            Assert.StartsWith("RequestNewTaskView", s);
            Assert.Contains("txtMeasureInfo TextView \"Opatření k hlášení: PZ-0009\"", s);
            Assert.Contains("pathText TextView \"Závod Brno / Linka L2 / Dopravník\"", Run("tap btPartId"));
            Run("item listView 2");
            Assert.Contains("toast: \"Úkol uložen\"", Run("tap btnMakeOrder"));
            // The new job is linked to the record through ReportTrID, which holds the history
            // row's ID.
            var job = Plant.T("jobs").Single(j => (string)j.Attribute("ReportTrID") == (string)hist.Attribute("ID"));
            Assert.Equal("22222222-2222-2222-2222-000000000014", (string)job.Attribute("TaskID"));
        }
    }
}

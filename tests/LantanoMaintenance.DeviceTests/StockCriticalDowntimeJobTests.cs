/*
 * Drives the stock, critical fault and downtime screens from the dashboard through scripted
 * commands and checks the returned screen text and the stored rows. Row picks the single element
 * whose ID attribute equals the id, and throws unless exactly one matches. The fault and downtime
 * tests edit an existing row through its form, save, and compare each saved attribute. They then
 * create a new row and check that save stays disabled until the required fields are set.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Xunit.Abstractions;

namespace LantanoMaintenance.DeviceTests
{
    /// <summary>Looking up stock, critical faults and downtimes, from the main screen.</summary>
    public class StockCriticalDowntimeJobTests : DeviceTest
    {
        public StockCriticalDowntimeJobTests(ITestOutputHelper log) : base(log) { }

        XElement Row(string table, string id) => Plant.T(table).Single(r => (string)r.Attribute("ID") == id);

        [Fact]
        public void LookUpStock()
        {
            StartAs();
            Do("tap stockItem");
            Do("tap searchButton");
            Do("type searchEdit olej");
            // Entering the text runs the search; only the oil matches, not the pump.
            var screen = Do("enter searchEdit");
            Assert.Contains("Hydraulický olej HLP 46", screen);
            Assert.DoesNotContain("Čerpadlo", screen);
            // Pulled while the next search waits for a busy server: the oil is listed once.
            screen = WhileServerBusy("type searchEdit HLP", "enter searchEdit", "pull contentRefreshLayout");
            // Counting matching lines, not just testing containment, catches a duplicate row from
            // the search and the refresh both landing.
            Assert.Single(screen.Split('\n'), l => l.Contains("Hydraulický olej HLP 46"));

            // The search is kept as a suggestion.
            Do("tap searchButton");
            Do("tap searchButton");
            Assert.Contains("Hydraulický olej HLP 46", Do("item searchEdit 1"));

            Do("tap scanButton");
            // A scanned serial number goes into the search box and narrows the list to the part
            // that carries it.
            screen = Do("scan SN-A11-007");
            Assert.Contains("searchEdit AutoCompleteTextView \"SN-A11-007\"", screen);
            Assert.Contains("Čerpadlo A11VO 40", screen);
            Assert.DoesNotContain("Hydraulický olej", screen);

            // A location tag filters by the location; an unknown one says so and keeps the list.
            screen = Do("nfc 44444444-4444-4444-4444-000000000002");
            Assert.Contains("Umístění: Příruční sklad L1", screen);
            Assert.Contains("stockBalance \"15 l\"", screen);
            Assert.Contains("dialog: \"Umístění nenalezeno\"", Do("nfc 44444444-4444-4444-4444-999999999999"));
            Do("dialog ok");

            // The first row opens the stock detail; its location tab lists the available quantity
            // for each location.
            screen = Do("item stockList 1");
            Assert.Contains("StockDetailView", screen);
            Assert.Contains("stockMinBalance TextView \"20 l\"", screen);
            screen = Do("tab location");
            Assert.Contains("locationName \"Hlavní sklad\", locationAvailQty \"120 l\"", screen);
            Assert.Contains("locationName \"Příruční sklad L1\", locationAvailQty \"15 l\"", screen);
        }

        [Fact]
        public void CriticalFaults()
        {
            // Id of the existing fault that the form edits.
            const string id = "99999999-9999-9999-9999-000000000001";
            StartAs();
            Do("tap criticalItem");
            Assert.Contains("machineText TextView \"Lis L1\"", Do("item criticalList 1"));
            Do("tap editMachine");
            Do("item listView 2");
            // The shifts are loaded for the machine chosen.
            Assert.Contains("\"Noční\"", Do("tap editShift"));
            Do("item listView 3");
            // Only a time is entered, so the saved ErrorTime keeps its original day with the time
            // 07:15.
            Do("tap editErrorTime");
            Do("time 7:15");
            Do("dialog ok");
            Do("tap editErrorType");
            Do("item listView 2");
            Do("tap editComment");
            Do("type valueText Pohon vyměněn");
            Do("tap okButton");
            // Saving returns to the list, and every edited field is then compared on the stored
            // row.
            var screen = Do("tap saveButton");
            Assert.Contains("CriticalListView", screen);
            Assert.Contains("toast: \"Uloženo\"", screen);
            var c = Row("criticals", id);
            Assert.Equal("9a9a9a9a-9a9a-9a9a-9a9a-000000000002", (string)c.Attribute("MachineID"));
            Assert.Equal("9b9b9b9b-9b9b-9b9b-9b9b-000000000004", (string)c.Attribute("ShiftID"));
            Assert.Equal("2025-06-10T07:15:00", (string)c.Attribute("ErrorTime"));
            Assert.Equal("9c9c9c9c-9c9c-9c9c-9c9c-000000000002", (string)c.Attribute("ErrorTypeID"));
            Assert.Equal("Pohon vyměněn", (string)c.Attribute("Comment"));

            // A new fault is saved only once machine, shift and error type are set; its error time is now.
            var before = DateTime.Now;
            var s = Do("tap addCriticalButton");
            Assert.Contains("saveButton Button \"Uložit\" disabled", s);
            Assert.Contains(new[] { before, DateTime.Now }, t => s.Contains($"errorTimeText TextView \"{t:HH:mm}\""));
            Do("tap editMachine");
            Do("item listView 1");
            Do("tap editShift");
            // With machine and shift set but no error type, save stays disabled.
            Assert.Contains("saveButton Button \"Uložit\" disabled", Do("item listView 2"));
            Do("tap editErrorType");
            Assert.Contains("saveButton Button \"Uložit\" enabled", Do("item listView 1"));
            Assert.Contains("toast: \"Uloženo\"", Do("tap saveButton"));
            // Last is the row just added; the count of 3 is the 2 faults counted at start plus
            // this one.
            var added = Plant.T("criticals").Last();
            Assert.Equal(3, Plant.T("criticals").Count());
            Assert.Equal("9b9b9b9b-9b9b-9b9b-9b9b-000000000002", (string)added.Attribute("ShiftID"));
            Assert.Equal(NovakId, (string)added.Attribute("ReportedByID"));
            Assert.Contains("(3 items)", Do("back"));

            // A person who may not report faults gets the message and the form closes.
            Plant.T("persons").First(p => (string)p.Attribute("ID") == NovakId).SetAttributeValue("CanReportCritical", "0");
            // The right is checked when add is tapped, so clearing it mid-session takes effect
            // without a restart, and dismissing the dialog leaves the list.
            Assert.Contains("dialog: \"Osoba není mezi řešiteli\"", Do("tap addCriticalButton"));
            Assert.Contains("CriticalListView", Do("dialog ok"));
        }

        [Fact]
        public void Downtimes()
        {
            // Id of the existing downtime that the form edits.
            const string id = "d0d0d0d0-d0d0-d0d0-d0d0-000000000001";
            StartAs();
            Do("tap downtimeItem");
            Assert.Contains("subnodeText TextView \"Hydraulika\"", Do("item downtimeList 1"));
            Do("tap editFromTime");
            // The date and time pickers, then ok, set FromTime as asserted after save.
            Do("date 10.6.2025");
            Do("time 6:30");
            Do("tap okButton");
            // Another node drops the subnode.
            Do("tap editNode");
            Do("item listView 2");
            Assert.Contains("subnodeText TextView \"\"", Do("tap selectButton"));
            Do("tap editSubnode");
            Do("item listView 1");
            Do("tap selectButton");
            Do("tap editReason");
            Do("item listView 2");
            Do("tap editClassifyBy");
            Do("item listView 2");
            Do("tap editNote");
            Do("type valueText Seřízeno");
            Do("tap okButton");
            var screen = Do("tap saveButton");
            Assert.Contains("DowntimeListView", screen);
            var d = Row("downtimes", id);
            // The saved FromTime holds exactly the date and time entered above.
            Assert.Equal("2025-06-10T06:30:00", (string)d.Attribute("FromTime"));
            Assert.Equal("22222222-2222-2222-2222-000000000011", (string)d.Attribute("NodeID"));
            Assert.Equal("22222222-2222-2222-2222-000000000012", (string)d.Attribute("SubnodeID"));
            Assert.Equal("d1d1d1d1-d1d1-d1d1-d1d1-000000000002", (string)d.Attribute("ReasonID"));
            Assert.Equal("d2d2d2d2-d2d2-d2d2-d2d2-000000000002", (string)d.Attribute("ClassifyByID"));
            Assert.Equal("Seřízeno", (string)d.Attribute("Note"));

            // A new downtime, from and till now, is saved only once a node is set.
            screen = Do("tap addDowntimeButton");
            Assert.Contains("saveButton Button \"Uložit\" disabled", screen);
            // A new downtime must not show the default DateTime value; its times are filled in
            // when it opens.
            Assert.DoesNotContain("01.01.0001", screen);
            Do("tap editNode");
            Do("item listView 1");
            Assert.Contains("saveButton Button \"Uložit\" enabled", Do("tap selectButton"));
            Assert.Contains("toast: \"Uloženo\"", Do("tap saveButton"));
            // The 2 downtimes counted at start plus the new one.
            Assert.Equal(3, Plant.T("downtimes").Count());
            Assert.Equal("22222222-2222-2222-2222-000000000002", (string)Plant.T("downtimes").Last().Attribute("NodeID"));
        }
    }
}

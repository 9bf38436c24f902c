using System.Linq;
using Android.App;
using Lantano.Maintenance.Core.ViewModels;
using Lantano.Maintenance.Droid.Views;
using Xunit;

namespace LantanoMaintenance.DeviceTests
{
    /// <summary>The value-picker pages on the device: writing an NFC tag and a picked value the screen refuses.</summary>
    public class PickerJobTests : DeviceTest
    {
        static string TagText => AndroidPlatform.LastTag.Message.GetRecords().Single().Text;

        [Fact]
        public void WriteNfcTag_ForATreeItemAndForAPerson()
        {
            StartAs();
            Run("tap settingsButton");
            Run("tab about");
            var screen = Run("tap IDUploadButton");
            Assert.StartsWith("NfcWritePage", screen);
            Assert.Contains("writeButton Button \"Zapsat na NFC štítek\" disabled", screen);

            // An item of the tree: open Lis L1 › Hydraulika and select it.
            Run("tap forPathButton");
            Run("item listView 1");
            Run("item listView 1");
            screen = Run("tap selectButton");
            Assert.Contains("forPathButton Button \"Závod Brno / Lis L1 / Hydraulika\"", screen);
            Assert.Contains("writeButton Button \"Zapsat na NFC štítek\" enabled", screen);
            Assert.Contains("selectText", Run("tap writeButton"));
            screen = Run("nfc old text");
            Assert.Contains("toast: \"Zápis proběhl\"", screen);
            Assert.Equal("22222222-2222-2222-2222-000000000003", TagText);
            Assert.Contains("forPathButton Button \"Vyberte zařízení\"", screen);
            Assert.Contains("writeButton Button \"Zapsat na NFC štítek\" disabled", screen);
            Assert.DoesNotContain("selectText", screen);

            // A person is written as their badge.
            Run("tap forPersonButton");
            Assert.Contains("forPersonButton Button \"Marie Dvořáková\"", Run("item listView 2"));
            Run("tap writeButton");
            Assert.Contains("toast: \"Zápis proběhl\"", Run("nfc"));
            Assert.Equal("B1003", TagText);
        }

        /// <summary>A stock move's target location picked by NFC: a tag of no listed location is refused with the
        /// view model's text and the list stays open; a listed one is taken.</summary>
        [Fact]
        public void ListPicker_RefusedNfcLocation_ShowsTheSourceErrorAndStaysOpen()
        {
            StartAs();
            Run("tap startMaintenance");
            Run("tap selectTask");
            Run("item listView 3");
            Run("item listView 2");
            Assert.StartsWith("ListValuePickerPage", Run("tap selectTargetZone"));
            var screen = Run("nfc 44444444-4444-4444-4444-000000000099");
            Assert.StartsWith("ListValuePickerPage", screen);
            Assert.Contains("dialog: \"Chybný kód\"", screen);
            Run("dialog ok");
            Assert.StartsWith("StartNewTaskView", Run("nfc {44444444-4444-4444-4444-000000000003}"));
            var viewModel = (StartNewTaskViewModel)((StartNewTaskView)Phone.Top).ViewModel;
            Assert.Equal("Dílna údržby", viewModel.NewLocationItem.Name);
        }
    }
}

// Stands in for ZXing.Net.Mobile's camera scanner (ZXing.Mobile): the scan waits for the device's camera
// (AndroidPlatform.CompleteScan); a cancelled scan gives null. ZXing.Result is the real ZXing.Net type.
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }

    public class MobileBarcodeScanner
    {
        public bool UseCustomOverlay { get; set; }

        public string TopText { get; set; }

        public string BottomText { get; set; }

        public Task<Result> Scan(Context context, MobileBarcodeScanningOptions options) => AndroidPlatform.Scan(context);

        public Task<Result> Scan() => AndroidPlatform.Scan();
    }
}

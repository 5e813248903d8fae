// Stand-in for ZXing.Net.Mobile's barcode scanner and its permissions helper. The camera is the person
// at the device: Scan() waits for the code given with the device's "scan <code>" command.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Host;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(global::Android.App.Application app) { }

        public bool UseCustomOverlay { get; set; }

        /// <summary>Completes with the scanned code, or null when the person backs out of the scanner.</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var scan = new TaskCompletionSource<Result>();
            Device.Ui(() => Device.Scan = scan);
            return scan.Task;
        }
    }

    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Android
{
    /// <summary>The camera permission is granted on this device.</summary>
    public static class PermissionsHandler
    {
        public static bool NeedsPermissionRequest(global::Android.Content.Context context) => false;
        public static Task<bool> RequestPermissionsAsync(global::Android.App.Activity activity) => Task.FromResult(true);
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

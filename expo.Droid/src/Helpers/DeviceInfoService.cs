/*
 * Reports the platform name, a device name built from manufacturer and model, and the Android
 * release of the running device.
 */
using System;
using expo.Models;
using expo.Services;

namespace expo.Droid.Helpers
{
    public class DeviceInfoService: IDeviceInfoService
    {
        public DeviceInfoService()
        {
        }

        public DeviceInfoModel getDeviceInfo()
        {
            var deviceName = string.Empty;
            // Each part is appended only when present: manufacturer "Acme" and model "X1" give
            // "Acme[X1]", and both null give an empty name.
            if (Android.OS.Build.Manufacturer != null) deviceName += Android.OS.Build.Manufacturer;
            if (Android.OS.Build.Model != null) deviceName += "[" + Android.OS.Build.Model + "]";

            var info = new DeviceInfoModel
            {
                Platform = "Android",
                Device = deviceName,
                Version = Android.OS.Build.VERSION.Release
            };

            return info;
        }
    }
}

/*
 * Contract returning a DeviceInfoModel with platform, device and version strings.
 */
using expo.Models;

namespace expo.Services
{
  public interface IDeviceInfoService
  {
    DeviceInfoModel getDeviceInfo();
  }
}

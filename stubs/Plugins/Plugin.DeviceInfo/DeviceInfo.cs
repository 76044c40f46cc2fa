// Stand-in for Plugin.DeviceInfo (Xam.Plugin.DeviceInfo): this machine's values. Id is the machine's id
// (/etc/machine-id, else the machine name); Platform is the platform the app runs on (Xamarin.Forms' Device).
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new ThisDevice();

        sealed class ThisDevice : IDeviceInfo
        {
            public string Id
            {
                get
                {
                    try
                    {
                        var id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                        if (id.Length > 0) return id;
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                    return Environment.MachineName;
                }
            }

            public DevicePlatform Platform =>
                Enum.TryParse(Xamarin.Forms.Device.RuntimePlatform, out DevicePlatform platform) ? platform : DevicePlatform.Unknown;
        }
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public enum DevicePlatform { Unknown, iOS, Android }

    public interface IDeviceInfo
    {
        string Id { get; }
        DevicePlatform Platform { get; }
    }
}

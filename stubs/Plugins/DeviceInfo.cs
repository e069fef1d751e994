// Stands in for Plugin.DeviceInfo (NuGet Xam.Plugin.DeviceInfo, not served here): Id is a GUID made on first
// use and kept in a file in the app data folder, so it stays the same for the installation.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; set; } = new DeviceInfoImplementation();
    }

    public interface IDeviceInfo
    {
        string Id { get; }
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        public string Id
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "device-id");
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                    Console.WriteLine($"[device] new installation id in {path}");
                }
                return File.ReadAllText(path);
            }
        }
    }
}

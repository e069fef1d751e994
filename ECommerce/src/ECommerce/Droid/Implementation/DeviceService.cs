using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using AndroidX.Core.App;
using ECommerce.Droid.Implementation;
using ECommerce.IServices;
using Plugin.DeviceInfo;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceService))]
namespace ECommerce.Droid.Implementation
{
    class DeviceService : IDevice
    {
        /// <summary>The IPv4 address of the first network interface that is up, other than loopback.</summary>
        public string GetIpAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? "127.0.0.1";
        }

        /// <summary>Whether the user lets the app post notifications (Android's app settings).</summary>
        public bool AllowNotifications()
        {
            return NotificationManagerCompat.From(Android.App.Application.Context).AreNotificationsEnabled();
        }

        /// <summary>The installation's device id stands in for the IMEI, which Android keeps from apps.</summary>
        public string GetImei()
        {
            return CrossDeviceInfo.Current.Id;
        }
    }
}

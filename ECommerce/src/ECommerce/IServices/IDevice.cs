/*
 * Internal contract returning the IP address and IMEI, and whether notifications are allowed.
 */
namespace ECommerce.IServices
{
	interface IDevice
	{
		string GetIpAddress();
		bool AllowNotifications();
		string GetImei();
	}
}

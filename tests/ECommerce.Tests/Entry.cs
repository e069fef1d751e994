using Device;
using StoreApi;

namespace ECommerce.Tests
{
    // The ways into the app that the tests take on a new phone: the seeded customer's log-in, or the guest's.
    static class Entry
    {
        public const string Home = "tabs: *Inicio*";

        public static void LogIn(Phone phone, string password = "Dulce2024")
        {
            phone.Type("txt_userName", "cliente@tortador.example");
            phone.Type("txt_pass", password);
            phone.Tap("btn_Login");
        }

        // The app on a new phone, signed in as the seeded customer (or as a guest), once it shows home.
        public static Phone Start(StoreServer store, bool guest = false, string home = Home, string password = "Dulce2024")
        {
            var phone = Phone.Boot(store.BaseUrl);
            phone.WaitFor("btn_Login");
            if (guest)
                phone.Tap("btn_WithoutAuth");
            else
                LogIn(phone, password);
            phone.WaitFor(home);
            return phone;
        }
    }
}

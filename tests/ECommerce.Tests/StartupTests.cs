using Device;
using StoreApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ECommerce.Tests
{
    // Start-up as Android starts the app: MainActivity on the phone, the store stand-in in-process.
    public class StartupTests
    {
        [Fact]
        public void WithNoStoredSessionTheLoginTabsShow()
        {
            using var store = StoreServer.Start();
            var phone = Phone.Boot(store.BaseUrl);
            Assert.Contains("tabs: *Iniciar sesión* | Registrarse", phone.WaitFor("btn_Login"));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void WhenTheStoreDoesNotAnswerTheRetryPanelShows()
        {
            string url;
            using (var store = StoreServer.Start()) url = store.BaseUrl;
            var phone = Phone.Boot(url);
            Assert.DoesNotContain("btn_Login", phone.WaitFor("btn_Retry"));
        }
    }
}

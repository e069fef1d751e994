/*
 * Boots the app against an in-process StoreServer and checks which screen start-up reaches: login
 * tabs, a retry panel, a not-available message or home. Each test starts and disposes its own
 * server. Test parallelization is off for the assembly, so servers and phone boots never overlap,
 * and each test begins with no other server running. Every test but one also checks that no crash
 * was recorded.
 */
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
        public void WhenTheStoreDoesNotAnswerTheRetryPanelShowsAndRetryRunsTheStartAgain()
        {
            string url;
            // Disposing the server at once leaves a URL that nothing answers.
            using (var gone = StoreServer.Start()) url = gone.BaseUrl;
            // SNS is down too: the push registration fails and the app goes on without it.
            var phone = Phone.Boot(url);
            Assert.DoesNotContain("btn_Login", phone.WaitFor("btn_Retry"));
            // A new server on the same port lets Retry reach the store.
            using var store = StoreServer.Start(new System.Uri(url).Port);
            phone.Tap("btn_Retry");
            Assert.DoesNotContain("btn_Retry", phone.WaitFor("btn_Login"));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void WhenTheBusinessHasNoMobileStoreServiceNotAvailableShows()
        {
            // The seed sets the business's MobileStoreApplication service flag to false.
            using var store = StoreServer.Start(seed: s => s["Business"]["Services"]["MobileStoreApplication"] = false);
            var phone = Phone.Boot(store.BaseUrl);
            Assert.DoesNotContain("btn_Login", phone.WaitFor("Service not available"));
        }

        [Fact]
        public void WithAStoredSessionTheNextStartGoesHome()
        {
            using var store = StoreServer.Start();
            var guest = Phone.Boot(store.BaseUrl);
            guest.WaitFor("btn_Login");
            guest.Tap("btn_WithoutAuth");
            // keepData keeps what the guest boot stored, so this boot starts with a session.
            var phone = Phone.Boot(store.BaseUrl, keepData: true);
            Assert.DoesNotContain("btn_Login", phone.WaitFor("tabs: *Inicio*"));
            Assert.Empty(phone.Crashes);
        }
    }
}

/*
 * Drives the sign-in screens end to end. Each test starts its own store server, boots the phone
 * app against its base URL, and then taps, types and reads the screen or log the way a user would.
 * Start, Said and Menu are the shared steps. Phone.Run reads the app's own session or settings
 * from inside the phone, to confirm what the screens imply. Booting again with keepData: true
 * keeps what the app stored, which is how remember-me and the social sign-ins are checked across a
 * restart. Each test disposes its server through using, so nothing carries over between tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Device;
using Renberen.Entidades;
using Renberen.Storage;
using StoreApi;
using Xamarin.Auth.Presenters;
using Xunit;
using static ECommerce.Tests.Entry;

namespace ECommerce.Tests
{
    // What a user does on the login tabs and in the account menu, run on the phone against the store stand-in.
    public class AccountTests
    {
        // The app started on a new phone, on the login tabs.
        static Phone Start(StoreServer store)
        {
            // Waiting for the login button means every test begins only once the login tabs are
            // drawn, not while the app is still starting.
            var phone = Phone.Boot(store.BaseUrl);
            phone.WaitFor("btn_Login");
            return phone;
        }

        // The last alert, dialog or error the phone showed.
        static string Said(Phone phone) => phone.Log.Last(l => l.StartsWith("[alert]") || l.StartsWith("[dialog]") || l.StartsWith("[error]"));

        /// <summary>
        /// Opens the side menu from the home screen and returns the whole screen text once its
        /// settings entry shows. Callers can then check which account or which sign-in entry the
        /// menu lists. It needs the app to reach Home first.
        /// </summary>
        static string Menu(Phone phone)
        {
            phone.WaitFor(Home);
            phone.Menu();
            return phone.WaitFor("Configuración");
        }

        [Fact]
        public void LogInWarnsClearsAWrongPasswordAndRememberMeMakesTheNextStartGoHome()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Tap("btn_Login");
            // Empty fields are refused before the address format or the password is looked at.
            Assert.Equal("[alert] Advertencia: El correo y la contraseña son obligatorios. [Ok] -> Ok", Said(phone));
            phone.Type("txt_userName", "cliente@tortador");
            phone.Type("txt_pass", "Dulce2024");
            phone.Tap("btn_Login");
            Assert.Equal("[alert] Advertencia: El correo electrónico no es válido. [Ok] -> Ok", Said(phone));
            LogIn(phone, "Dulce2025");
            // A wrong password is reported after the format check passes.
            Assert.Equal("[alert] Error: Correo o contraseña incorrectos. [Ok] -> Ok", Said(phone));
            // The placeholder showing means the password entry was emptied after the failure.
            Assert.Contains("Entry txt_pass: (Contraseña)", phone.Screen());
            // Remember-me must be on before the login that counts. The next Boot with keepData
            // then skips the login tabs and lands home with the account in the menu.
            phone.Toggle("sw_rememberMe");
            LogIn(phone);
            phone.WaitFor(Home);
            phone = Phone.Boot(store.BaseUrl, keepData: true);
            Assert.Contains("cliente@tortador.example", Menu(phone));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AGuestGetsTheAnonymousSessionTheHomeShellAndTheMenuOffersLogIn()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Tap("btn_WithoutAuth");
            // Entering as a guest still stores a session. Read on the phone, it carries the
            // anonymous email and is not authenticated.
            Assert.Equal(("ANONIMO", false), phone.Run(() => { var s = new DatabaseManager().getSession(); return (s.Email, s.IsAuthenticated); }));
            var menu = Menu(phone);
            // The quotes make this match a menu label with exactly that text.
            Assert.Contains("\"Iniciar sesión\"", menu);
            Assert.DoesNotContain("Cerrar sesión", menu);
        }

        [Fact]
        public void SignUpChecksTheFieldsInOrderRefusesATakenEmailAndSignsANewOneIn()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Tap("Registrarse");
            // Each row types one more field and expects the message for the first field still
            // missing, which shows the checks run in form order. The first row types nothing at
            // all.
            foreach (var (field, text, said) in new[]
            {
                ("", "", "el campo Nombre."),
                ("txt_userName", "Ana", "el campo Apellido."),
                ("txt_lastName", "Pérez", "el campo Correo electrónico."),
                ("txt_eMail", "ana@", "el campo Contraseña."),
                ("txt_pass", "Clave123", "el campo Confirmar contraseña."),
                ("txt_ConfirmPass", "Clave124", "Las contraseñas no coinciden."),
            })
            {
                if (field != "")
                    phone.Type(field, text);
                phone.Tap("btn_createAccount");
                Assert.Contains(said, Said(phone));
            }
            // The password mismatch empties the confirmation entry, so both passwords are typed
            // again below.
            Assert.Contains("Entry txt_ConfirmPass: (Confirmar contraseña)", phone.Screen());
            phone.Type("txt_pass", "Clave123");
            phone.Type("txt_ConfirmPass", "Clave123");
            phone.Tap("btn_createAccount");
            // The incomplete address typed in the loop is refused only now, once every field is
            // present and the passwords match.
            Assert.Contains("El correo electrónico no es válido.", Said(phone));
            phone.Type("txt_eMail", "cliente@tortador.example");
            phone.Tap("btn_createAccount");
            // A taken address comes back as a dialog from the store rather than as an alert.
            Assert.Equal("[dialog] Error: Este correo ya está registrado.", Said(phone));
            phone.Type("txt_eMail", "ana@tortador.example");
            phone.Tap("btn_createAccount");
            // A free address creates the account and signs it in at once, so the menu lists it.
            Assert.Contains("ana@tortador.example", Menu(phone));
        }

        [Fact]
        public void ForgotPasswordChecksTheEmailAndShowsTheStoresAnswer()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Tap("lbl_forgotPassword");
            phone.Tap("btn_Send");
            // The same order as the other forms: an empty field first, then the format, then the
            // store's answer.
            Assert.Equal("[dialog] Advertencia: Por favor complete el campo Correo electrónico.", Said(phone));
            phone.Type("txt_Email", "cliente@tortador");
            phone.Tap("btn_Send");
            Assert.Equal("[dialog] Advertencia: El correo electrónico no es válido.", Said(phone));
            phone.Type("txt_Email", "cliente@tortador.example");
            phone.Tap("btn_Send");
            Assert.Equal("[dialog] : Te enviamos un correo para restablecer tu contraseña.", Said(phone));
            phone.Tap("Cerrar");
            // Closing the answer dialog leaves the login tabs with no modal over them.
            Assert.DoesNotContain("(modal)", phone.WaitFor("btn_Login"));
        }

        [Fact]
        public void FacebookSignInIsCancelledUnlessTheTestGivesAnAccount()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Tap("btn_Facebook");
            // With no account set on the presenter, the sign-in is cancelled and the login tabs
            // stay.
            Assert.Contains("btn_Login", phone.Screen());
            using var http = new HttpClient();
            // The server's graph endpoint makes a test user and answers with its access token. The
            // presenter hands that token to the app through its next account.
            var user = JsonNode.Parse(http.PostAsync(store.BaseUrl + "graph/test-users?email=luis@example.com&first_name=Luis&last_name=Mora", null).Result.Content.ReadAsStringAsync().Result);
            OAuthLoginPresenter.NextAccount = new Xamarin.Auth.Account("luis@example.com", new Dictionary<string, string> { ["access_token"] = (string)user["access_token"] });
            phone.Tap("btn_Facebook");
            phone.WaitFor(Home);
            // The app filled its user from the profile behind the token and records the sign-in
            // type.
            Assert.Equal(("luis@example.com", "Luis", "Mora", "facebook"), phone.Run(() => (AppSettings.User.Email, AppSettings.User.UserName, AppSettings.User.LastName, AppSettings.AuthenticationType)));
            // The stored Facebook session: the next start checks the token with Facebook and goes home.
            phone = Phone.Boot(store.BaseUrl, keepData: true);
            Assert.Contains("luis@example.com", Menu(phone));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void GoogleSignInIsCancelledUnlessThePhoneHasAnAccount()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Tap("Google");
            // With no account on the phone, the cancel is logged as an error.
            Assert.Equal("[error] Se canceló el inicio de sesión con Google", Said(phone));
            phone.SetGoogleAccount("marta@example.com", "Marta Ruiz");
            phone.Tap("Google");
            Assert.Contains("marta@example.com", Menu(phone));
            // The stored Google session: the next start reads the name from the id token and goes home.
            phone = Phone.Boot(store.BaseUrl, keepData: true);
            Assert.Contains("marta@example.com", Menu(phone));
            Assert.Equal("Marta Ruiz", phone.Run(() => AppSettings.User.UserName));
        }

        [Fact]
        public void AGuestLogsInFromTheMenuInAModalAndLogOffReturnsToTheLoginTabs()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Tap("btn_WithoutAuth");
            Menu(phone);
            phone.Tap("Iniciar sesión");
            // The login opened from the menu is a modal that does not offer the guest button.
            Assert.DoesNotContain("btn_WithoutAuth", phone.WaitFor("(modal)"));
            phone.Toggle("sw_rememberMe");
            LogIn(phone);
            // A successful login closes the modal back onto home.
            Assert.DoesNotContain("(modal)", phone.WaitFor(Home));
            Assert.Contains("cliente@tortador.example", Menu(phone));
            phone.Tap("Cerrar sesión");
            Assert.Contains("btn_WithoutAuth", phone.WaitFor("btn_Login"));
            // Log-off removes the stored session entirely instead of replacing it with a guest
            // one.
            Assert.Null(phone.Run(() => new DatabaseManager().getSession()));
        }

        [Fact]
        public void ARequestWithAnExpiredTokenSwitchesToTheGuestAndAsksForLogIn()
        {
            // A lifetime of 0.1 minutes is 6 seconds.
            using var store = StoreServer.Start(seed: s => s["TokenLifetimeMinutes"] = 0.1);
            var phone = Start(store);
            LogIn(phone);
            phone.WaitFor(Home);
            // Waiting 6.5 seconds outlasts the 6-second token, so the refresh below makes its
            // request with an expired token.
            Thread.Sleep(6500);
            phone.Tap("Actualizar");
            Assert.Contains("btn_Login", phone.WaitFor("(modal)"));
            // While asking for a new login, the app swaps its user for the anonymous one.
            Assert.Equal(("ANONIMO", false), phone.Run(() => (AppSettings.User.Id, AppSettings.User.IsAuthenticated)));
        }
    }
}

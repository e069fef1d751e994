/*
 * Drives the app on a headless phone against a store server that each test starts afresh, opening
 * pages through the side menu and reading what the phone showed from its screen dump and its log.
 * Each test starts its own StoreServer in a using block, so the state it changes ends with the
 * test. A second phone started on the same store sees what the first one saved. Assertions match
 * exact screen lines, so control names, labels and the Spanish or English texts must stay exactly
 * as written.
 */
using System.Linq;
using Android.Headless;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Device;
using StoreApi;
using Xunit;
using static ECommerce.Tests.Entry;

namespace ECommerce.Tests
{
    // My orders, my account, the address book, referrals, settings and contact us, as a user runs them on the
    // phone against the store stand-in.
    public class AccountPagesTests
    {
        /// <summary>
        /// Opens a page from the side menu and waits until the screen shows the given text,
        /// returning what WaitFor returned so callers can assert on that screen without taking
        /// another dump.
        /// </summary>
        static string Open(Phone phone, string menuItem, string shows)
        {
            phone.Menu();
            phone.Tap(menuItem);
            return phone.WaitFor(shows);
        }

        // The last alert, dialog, error or success message the phone showed.
        static string Said(Phone phone) => phone.Log.Last(l => l.StartsWith("[alert]") || l.StartsWith("[dialog]") || l.StartsWith("[error]") || l.StartsWith("[success]"));

        /// <summary>
        /// Walks the order list, the detail of one order, a product opened from it, and a refresh
        /// of the detail.
        /// </summary>
        [Fact]
        public void MyOrdersListsNewestFirstShowsAnOrderAgainAfterBackOpensALineAndRefreshes()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            var list = Open(phone, "Mis pedidos", "TD0901");
            // The list is newest first: TD0902, with its date and Enviado status, comes before
            // TD0903 (Cancelado) and TD0901 (Entregado), and the [\s\S]* gaps let other lines sit
            // between them.
            Assert.Matches("TD0902\"\\s+Label \"21/6/2024\"\\s+Label \"Enviado\"[\\s\\S]*TD0903[\\s\\S]*\"Cancelado\"[\\s\\S]*TD0901[\\s\\S]*\"Entregado\"", list);
            phone.Tap("TD0902");
            var detail = phone.WaitFor("[tap] stBack");
            // Amounts are written with a comma decimal and a space inside the label's quotes, as
            // the page shows them.
            Assert.Contains("Label lbl_subTotal \" C$ 724,50 \"", detail);
            Assert.Contains("Label lbl_Total \" C$ 804,50 \"", detail);
            Assert.Contains("Label \"Pastel red velvet\"", detail);
            phone.Tap("stBack");
            // Back from the detail removes its stBack button, and opening the same order again
            // shows the detail at once, so the second visit is checked with Screen and not
            // WaitFor.
            Assert.DoesNotContain("stBack", phone.Screen());
            phone.Tap("TD0902");
            Assert.Contains("[tap] stBack", phone.Screen());
            // Tapping a line opens its product page, and Back returns to the order detail rather
            // than to the list.
            phone.Tap("Pastel red velvet");
            phone.WaitFor("Código : RED-V");
            phone.Back();
            phone.WaitFor("[tap] stBack");
            // Counting the loading messages before and after the refresh proves the tap made a new
            // request, and the total checked afterwards shows the reload brought back the same
            // order.
            var loads = phone.Log.Count(l => l == "[loading] Por favor espere");
            phone.Tap("Icon_refresh");
            Assert.True(phone.Log.Count(l => l == "[loading] Por favor espere") > loads);
            Assert.Contains("Label lbl_Total \" C$ 804,50 \"", phone.Screen());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void MyAccountRefusesAWrongPasswordSavesNameAndPasswordAndLeadsToTheOtherPages()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            Open(phone, "Mi cuenta", "txt_Name");
            phone.Type("txt_Name", "Anita");
            phone.Type("txt_SurName", "López Ruiz");
            phone.Type("txt_Phone", "+505 8888 0202");
            // Dulce2025 is not the user's current password, so saving must stop with an error.
            phone.Type("txt_CurrentPassword", "Dulce2025");
            phone.Tap("btn_Save");
            Assert.Equal("[error] La contraseña actual es incorrecta.", Said(phone));
            phone.Type("txt_CurrentPassword", "Dulce2024");
            phone.Type("txt_NewPassword", "Nueva2025");
            phone.Type("txt_ConfirmPassword", "Nueva2025");
            phone.Tap("btn_Save");
            Assert.Equal("[success] Su cuenta fue actualizada.", Said(phone));
            phone.Tap("Libreta de direcciones");
            phone.WaitFor("Carretera a Masaya km 5");
            phone.Back();
            phone.Tap("Referir a un amigo");
            phone.WaitFor("Recibe un descuento");
            phone.Back();
            phone.Tap("Tarjetas de regalo");
            phone.WaitFor("Tarjeta de cumpleaños");
            Assert.Empty(phone.Crashes);

            // A second phone on the same store logs in with the new password and reads the name,
            // surname and phone back, so the changes were saved on the server and not only on the
            // page.
            phone = Start(store, password: "Nueva2025");
            var account = Open(phone, "Mi cuenta", "txt_Name");
            Assert.Contains("Entry txt_Name: \"Anita\"", account);
            Assert.Contains("Entry txt_SurName: \"López Ruiz\"", account);
            Assert.Contains("Entry txt_Phone: \"+505 8888 0202\"", account);
        }

        [Fact]
        public void MyAccountAsksForTheNameAndTwoMatchingNewPasswords()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            Open(phone, "Mi cuenta", "txt_Name");
            // The log length once the page is open marks where the checks begin, and the absence
            // of any loading message after that point shows both refusals happened in the app
            // without a call to the store.
            var opened = phone.Log.Count;
            // A name of a single space counts as empty.
            phone.Type("txt_Name", " ");
            phone.Tap("btn_Save");
            Assert.Equal("[dialog] Advertencia: Por favor complete el campo Nombre.", Said(phone));
            phone.Type("txt_Name", "Ana");
            phone.Type("txt_CurrentPassword", "Dulce2024");
            phone.Type("txt_NewPassword", "Nueva2025");
            phone.Type("txt_ConfirmPassword", "Nueva2052");
            phone.Tap("btn_Save");
            Assert.Equal("[dialog] Advertencia: Las contraseñas no coinciden.", Said(phone));
            Assert.DoesNotContain(phone.Log.Skip(opened), l => l.StartsWith("[loading]"));
        }

        [Fact]
        public void TheAddressBookChecksTheEmailAddsEditsAndDeletes()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            Open(phone, "Mi cuenta", "txt_Name");
            phone.Tap("Libreta de direcciones");
            phone.WaitFor("Carretera a Masaya km 5");
            phone.Tap("btn_AddDirection");
            // An empty form is refused first for its missing email.
            phone.Tap("btn_Add");
            Assert.Equal("[alert] Advertencia: Por favor complete el campo Correo electrónico. [Ok] -> Ok", Said(phone));
            phone.Pick("picker_DirectionType", "Dirección de facturación");
            phone.Type("txt_name", "Luis");
            phone.Type("txt_surName", "Pérez");
            phone.Type("txt_addressOne", "Barrio Martha Quezada");
            // An address with no dot after the @ is refused as invalid.
            phone.Type("txt_Email", "luis@correo");
            phone.Tap("btn_Add");
            Assert.Equal("[alert] Advertencia: El correo electrónico no es válido. [Ok] -> Ok", Said(phone));
            phone.Type("txt_Email", "luis@correo.example");
            var before = phone.Log.Count;
            phone.Tap("btn_Add");
            Assert.Equal("[success] Guardado correctamente.", Said(phone));
            // The first loading message after Add must be the Spanish wait text.
            Assert.Equal("[loading] Por favor espere", phone.Log.Skip(before).First(l => l.StartsWith("[loading] ")));
            Assert.Matches("Label \"Luis Pérez\"\\s+Label \"Dirección de facturación\"\\s+Label \"Barrio Martha Quezada\"", phone.Screen());
            // The edit and then the delete land on the Reparto San Juan address, as the screen
            // checks show.
            phone.Tap("Editar");
            phone.Type("txt_addressTwo", "Casa 3");
            phone.Tap("btn_Add");
            Assert.Matches("Label \"Reparto San Juan, casa 12\"\\s+Label \"Casa 3\"", phone.Screen());
            phone.Tap("Eliminar");
            Assert.DoesNotContain("Reparto San Juan", phone.Screen());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void ReferralsShowTheStoresProgrammeAndRefresh()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            Open(phone, "Mi cuenta", "txt_Name");
            phone.Tap("Referir a un amigo");
            var screen = phone.WaitFor("Recibe un descuento");
            // Both texts carry the programme's discount kind and amount as the store serves them.
            Assert.Contains("Label lbl_TitleReceiver \"Ingrese el correo de sus amigos para invitarlos. Recibirán un descuento PORCENTAJE de 10.\"", screen);
            Assert.Contains("Label lbl_TitleTransmitter \"Recibe un descuento PORCENTAJE de 10 cuando su amigo realice una compra.\"", screen);
            // A refresh fetches the programme again and writes the texts anew.
            phone.Run(() => HeadlessPlatform.VisiblePages(HeadlessPlatform.Root(HeadlessPlatform.App)).OfType<ContentPage>()
                .Select(page => page.FindByName<Label>("lbl_TitleReceiver")).Single(label => label != null).Text = "");
            Assert.DoesNotContain("Ingrese el correo", phone.Screen());
            phone.Tap("Icon_refresh");
            // The refreshed screen must equal the first one exactly.
            Assert.Equal(screen, phone.WaitFor("Ingrese el correo"));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void SettingsKeepTheSwitchesAndTheLanguagePickerRestartsTheAppInEnglish()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            // The switches show off until the page has read the stored settings after the languages' request.
            Open(phone, "Configuración", "SwitchCell switchCell_ChangeOrderStatus \"Cambios de estado del pedido\": on\n");
            // The Discounts toggle must survive leaving and reopening the page, and Newproducts is
            // awaited as on so that the page has read its settings before the check.
            phone.Toggle("switchCell_Discounts");
            phone.Back();
            var settings = Open(phone, "Configuración", "SwitchCell switchCell_Newproducts \"Productos nuevos\": on");
            Assert.Contains("SwitchCell switchCell_Discounts \"Descuentos\": off", settings);
            // Choosing English asks for a restart, the answer Reiniciar ahora is taken, and the
            // app comes back on the English login tabs.
            phone.Pick("picker_Languaje", "Inglés");
            Assert.Equal("[alert] : La aplicación debe reiniciarse para aplicar el cambio. [Reiniciar ahora / Cancelar] -> Reiniciar ahora", Said(phone));
            phone.WaitFor("tabs: *Log in* | Sign up");
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AGuestWhoFailedALoginSwitchesToEnglishAndTheRestartedAppIsWhollyEnglishWithItsGuestEntry()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true);
            phone.Menu();
            phone.Tap("Iniciar sesión");
            phone.WaitFor("btn_Login");
            // Dulce2023 is not the password, so this login fails and the phone stays a guest.
            LogIn(phone, "Dulce2023");
            phone.Back();
            Open(phone, "Configuración", "picker_Languaje");
            phone.Pick("picker_Languaje", "Inglés");
            // After the restart, the login page offers the guest entry in English.
            phone.WaitFor("[Button btn_WithoutAuth \"Continue without an account\"]");
            phone.Tap("btn_WithoutAuth");
            var home = phone.WaitFor("tabs: *Home*");
            Assert.Contains("Label \"Available combos\"", home);
            // Home, menu and the loading text of Settings are all in English, so the whole
            // restarted app took the language.
            Assert.Contains("Label \"Price : C$ 65\"", home);
            phone.Menu();
            Assert.Contains("Label \"Settings\"", phone.Screen());
            phone.Tap("Settings");
            phone.WaitFor("SwitchCell switchCell_Newproducts \"New products\": on");
            Assert.Equal("[loading] Please wait", phone.Log.Last(l => l.StartsWith("[loading] ")));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AGuestCannotSwitchOrderStatusNoticesAndAPhoneThatForbidsNoticesShowsTheWarning()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true);
            // For a guest, the order-status switch shows on but disabled.
            Open(phone, "Configuración", "SwitchCell switchCell_ChangeOrderStatus \"Cambios de estado del pedido\": on (disabled)");
            phone.Back();
            // AndroidSystem.NotificationsEnabled is a static setting shared by every phone, so the
            // test sets it back to true further down.
            AndroidSystem.NotificationsEnabled = false;
            var settings = Open(phone, "Configuración", "Las notificaciones de esta aplicación están desactivadas en los ajustes del dispositivo.");
            // With notices forbidden, the page shows the warning in place of every switch.
            Assert.DoesNotContain("SwitchCell", settings);
            // A language chosen meanwhile keeps the stored notices: allowed again, they are as they were.
            phone.Pick("picker_Languaje", "Inglés");
            phone.WaitFor("tabs: *Home*");
            AndroidSystem.NotificationsEnabled = true;
            Open(phone, "Settings", "SwitchCell switchCell_Newproducts \"New products\": on");
        }

        [Fact]
        public void ContactUsShowsTheStoreOpensItsAddressesAndCentresTheMapOnIt()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true);
            var screen = Open(phone, "Contáctenos", "map_Business");
            // The logo is served by the store's S3 route under the server's base address.
            Assert.Contains($"Image img_Business {store.BaseUrl}s3/TortaDor/logo.png", screen);
            Assert.Contains("Label lbl_BusinessName \"Torta d'Or Pastelería\"", screen);
            Assert.Contains("Label lbl_Direction \"Dir.: Rotonda El Güegüense 2 c. al sur, Managua, Nicaragua\"", screen);
            Assert.Contains("Label \"+505 8850 0102\"", screen);
            // The map is centred on the business coordinates with a 300 m radius and one pin named
            // after the business.
            Assert.Contains("Map map_Business centre 12.127842, -86.264965 radius 300 m; pins: Torta d'Or Pastelería (12.127842, -86.264965)", screen);
            foreach (var touch in new[] { "Correo electrónico", "Facebook", "Instagram", "WhatsApp", "img_Phone" })
                phone.Tap(touch);
            // Each tap opens exactly one link, in tap order: mail, two social pages, WhatsApp with
            // a prefilled message, and a phone call.
            Assert.Equal(new[]
            {
                "[open] mailto:contacto@tortador.example",
                "[open] https://www.facebook.com/examplestore/",
                "[open] https://www.instagram.com/examplestore/",
                "[open] https://api.whatsapp.com/send?phone=+50555550100&text=¡Hola! Podría brindarme más información",
                "[open] tel:+505 2250 0101",
            }, phone.Log.Where(l => l.StartsWith("[open]")));
            Assert.Empty(phone.Crashes);
        }
    }
}

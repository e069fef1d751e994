/*
 * Walks whole shopping journeys on the phone, each test against its own freshly started store
 * server. The journeys cover offers into the cart, cart quantities and coupons, the checkout
 * steps, each payment method and gift cards. The static helpers chain in a fixed order: AddOffer
 * fills the cart, Checkout adds an offer and passes the first payment step, and CardStep then
 * fills the card step. In these tests the gateway declines a sale unless ApproveNextSale was
 * posted first. PayPal's next result and the analytics tracker are test classes whose static
 * members a test sets or reads through Phone.Run. Waits are either on screen text or on how many
 * times the log holds a message.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;
using Device;
using PayPal.Forms;
using PayPal.Forms.Abstractions;
using PayPal.Forms.Abstractions.Enum;
using Plugin.GoogleAnalytics;
using Renberen.Entidades;
using StoreApi;
using Xunit;
using static ECommerce.Tests.Entry;

namespace ECommerce.Tests
{
    // The cart, wish list, checkout, payment and gift cards, as a user runs them on the phone against the store stand-in.
    public class CheckoutTests
    {
        // The offer's product page from the offers tab, its "add to cart", and back on the tabs.
        static void AddOffer(Phone phone, string product)
        {
            phone.Tap("Ofertas");
            TapShown(phone, product);
            phone.WaitFor("lbl_InStock \"Disponible\"");
            // The log keeps every message. Counting the confirmations before the tap and then
            // waiting for one more tells a new confirmation from an old one.
            var added = phone.Log.Count(l => l.Contains("Agregado al carrito"));
            phone.Tap("Agregar al carrito");
            Shown(phone, "Agregado al carrito", added + 1);
            // Back returns to the tabs, so the next helper can tap a tab again.
            phone.Back();
        }

        static string Cart(Phone phone)
        {
            phone.Tap("Carrito");
            // Waiting for the total means the cart has finished drawing. The returned screen holds
            // its lines, badge and amounts.
            return phone.WaitFor("lbl_Total");
        }

        // The offer into the cart, and from the cart through the payment method's first step, with the saved address picked.
        static void Checkout(Phone phone, string product, string method, string address = "Ana López")
        {
            AddOffer(phone, product);
            Cart(phone);
            phone.Tap("Continuar con el pago");
            TapShown(phone, method);
            TapShown(phone, address);
            // This step requires the identification number; clearing it later brings back the
            // Cédula warning.
            phone.Type("txt_identification", "0011203850001A");
            phone.Tap("stNext");
        }

        // The card step filled in with the scanned card; its screen as filled, then on to the summary.
        static string CardStep(Phone phone)
        {
            phone.WaitFor("Sw_DirectionCard");
            // HoldCard sets what the scan reads, so the scan tap fills the number and card type
            // from it.
            phone.HoldCard("4111111111111111", "Visa");
            phone.Tap("Escanear tarjeta");
            phone.Pick("picker_ExpirationMonth", "Marzo");
            // Two years ahead keeps the expiry in the future whatever day the test runs.
            phone.Pick("picker_ExpirationYear", (DateTime.Now.Year + 2).ToString());
            phone.Type("txt_SecurityCode", "123");
            phone.Toggle("Sw_DirectionCard");
            phone.Type("txt_identificationCardholderName", "0011203850001A");
            phone.Type("txt_IssuingBank", "BAC");
            phone.Type("txt_MemberSince", "2015");
            phone.Type("txt_PhoneContactMember", "88880101");
            // The screen is captured before stNext, because the next step no longer shows the card
            // fields.
            var card = phone.Screen();
            phone.Tap("stNext");
            return card;
        }

        /// <summary>
        /// Each call lets through only the next sale. A failed status from the server throws here
        /// through EnsureSuccessStatusCode.
        /// </summary>
        static void ApproveNextSale(StoreServer store) => new HttpClient().PostAsync(store.BaseUrl + "gateway/approve-next", null).Result.EnsureSuccessStatusCode();

        // Taps what the screen shows once it shows it (or once it shows shown).
        static void TapShown(Phone phone, string what, string shown = null)
        {
            // With shown given, it waits on text other than the one tapped, such as a heading that
            // proves the right page is up.
            phone.WaitFor(shown ?? what);
            phone.Tap(what);
        }

        // Waits until the phone has shown the message (a dialog, alert or share) count times in all.
        static void Shown(Phone phone, string message, int count = 1)
        {
            // Polls every 50 ms. After 30 s it fails with the last 8 log lines and the screen,
            // enough to see what the phone showed instead.
            for (var watch = Stopwatch.StartNew(); phone.Log.Count(l => l.Contains(message)) < count; Thread.Sleep(50))
                if (watch.Elapsed > TimeSpan.FromSeconds(30))
                    throw new TimeoutException($"\"{message}\" not shown:\n{string.Join("\n", phone.Log.TakeLast(8))}\n{phone.Screen()}");
        }

        // A line of the order summary opens its product; back on the summary, its screen once it shows the total.
        static string OpenLineAndBack(Phone phone, string product, string total)
        {
            phone.Tap(product);
            // The stock label proves the product page opened before going back.
            phone.WaitFor("lbl_InStock");
            phone.Back();
            // Returns the summary once the total shows again, so callers can check what the
            // summary kept, such as the picked city.
            return phone.WaitFor(total);
        }

        // The last alert the phone showed.
        static string Said(Phone phone) => phone.Log.Last(l => l.StartsWith("[alert]"));

        // "My orders" from the menu lists the newest order (the first row) in that state.
        static void OrderShows(Phone phone, string state)
        {
            phone.Menu();
            TapShown(phone, "Mis pedidos");
            // Only the text before the second row is checked, so the state must appear on the
            // first row.
            Assert.Contains($"Label \"{state}\"", phone.WaitFor($"Label \"{state}\"").Split("- row 2")[0]);
        }

        [Fact]
        public void AGuestAddsAProductAndACombosItemQuantitiesTheBadgeCountsAndCheckoutAsksForLogIn()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true);
            AddOffer(phone, "Pastel red velvet");
            // Back on the tabs, the cart tab's badge counts it.
            Assert.Contains("Carrito (1)", phone.Screen());
            phone.Tap("Inicio");
            phone.WaitFor(Home);
            // A combo's card in a product list goes in with the combo's own item quantities.
            phone.Tap("Ver más#2");
            // The combos heading proves the list page is up before its add button is tapped.
            TapShown(phone, "Agregar al carrito#1", "== Combos disponibles ==");
            // Two confirmations in all now: the offer's and the combo's.
            Shown(phone, "Agregado al carrito", 2);
            phone.Back();
            phone.Tap("Arma tu caja");
            phone.WaitFor("lbl_ComboCode");
            phone.Type("Entry#2", "3");
            phone.Type("txt_Quantity", "1");
            // The box goes in with the quantities typed above, making the third confirmation.
            phone.Tap("Agregar al carrito");
            Shown(phone, "Agregado al carrito", 3);
            phone.Back();
            var cart = Cart(phone);
            Assert.Contains("*Carrito (3)*", cart);
            Assert.Contains("Label \"Combo fiesta\"", cart);
            Assert.Contains("Label \"Arma tu caja\"", cart);
            Assert.Contains("C$ 494,00", cart); // 60 + 3 x 65 + 120 + 119
            phone.Tap("Continuar con el pago");
            // A guest cannot pay: continuing opens the login as a modal.
            Assert.Contains("btn_Login", phone.WaitFor("(modal)"));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void TheCartChangesQuantityTakesACouponInAndOutOpensThePaymentChoiceAndEmpties()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            AddOffer(phone, "Pastel red velvet");
            // The offer's own discount is no coupon.
            Assert.DoesNotContain("btn_RemoveCoupon", Cart(phone));
            phone.Tap("+");
            // Two red velvet at C$ 724,50 each come to C$ 1449,00.
            Assert.Contains("lbl_Total \"Total : C$ 1449,00\"", phone.WaitFor("Cantidad : 2"));
            phone.Type("txt_Coupon", "DULCE10");
            phone.Tap("Aplicar");
            // DULCE10 lifts the discount from the offer's C$ 140 to C$ 266, so the coupon adds C$
            // 126.
            Assert.Contains("lbl_Discount \"Descuento : C$ 266,00\"", phone.WaitFor("btn_RemoveCoupon"));
            phone.Tap("btn_RemoveCoupon");
            Shown(phone, "Se quitó el cupón");
            // Removing the coupon takes away only its C$ 126; the offer's C$ 140 stays.
            var cart = phone.WaitFor("lbl_Discount \"Descuento : C$ 140,00\"");
            Assert.DoesNotContain("btn_RemoveCoupon", cart);
            phone.Tap("Continuar con el pago");
            // For a signed-in user, continuing opens the payment choice, which includes sending
            // the order unpaid.
            Assert.Contains("btn_SendOrder", phone.WaitFor("== Método de pago =="));
            phone.Back();
            phone.WaitFor("lbl_Total");
            phone.Tap("Eliminar");
            // Deleting the only line empties the cart and zeroes the badge.
            Assert.Contains("*Carrito (0)*", phone.WaitFor("Su carrito está vacío"));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void TheWishListOpensItsProductAndEmptiesOnRemove()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Tap("Lista de deseos");
            // The signed-in user's wish list already holds this product when the test starts.
            TapShown(phone, "Pastel red velvet");
            Assert.Contains("productName \"Pastel red velvet\"", phone.WaitFor("lbl_InStock"));
            phone.Back();
            TapShown(phone, "Eliminar");
            phone.WaitFor("No se encontraron resultados");
            // The removal is confirmed by its own message once the list is empty.
            Shown(phone, "Eliminado de tu lista de deseos");
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void SendOrderPricesTheFareByAmountAndByWeightChecksTheFirstStepAgainAfterBackAndEmptiesTheCart()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            Checkout(phone, "Galletas con chispas (docena)", "btn_SendOrder");
            // Managua is priced by amount: up to C$ 1000, C$ 80.
            Assert.Contains("lbl_Shipping \" C$ 80,00 \"", phone.WaitFor("lbl_Total \" C$ 199,00 \""));
            phone.Tap("stBack");
            // Going back and clearing the identification shows that stNext checks the step again
            // instead of keeping the earlier pass.
            phone.Type("txt_identification", "");
            phone.Tap("stNext");
            Assert.Equal("[alert] Advertencia: Por favor complete el campo Cédula. [Ok] -> Ok", Said(phone));
            phone.Type("txt_identification", "0011203850001A");
            // Changing department and city reprices the fare on the next step. The C$ 119 line
            // plus the C$ 100 fare gives C$ 219.
            phone.Pick("picker_Department", "Masaya");
            phone.Pick("picker_City", "Masaya");
            phone.Tap("stNext");
            // Masaya is priced by weight: 0.4 kg is up to 2 kg, C$ 100.
            Assert.Contains("picker_City: \"Masaya\"", OpenLineAndBack(phone, "Galletas con chispas (docena)", "lbl_Total \" C$ 219,00 \""));
            // Sending empties the cart, and the order stays pending because nothing was paid.
            phone.Tap("btn_sendOrder");
            Assert.Contains("*Carrito (0)*", phone.WaitFor("Su carrito está vacío"));
            Assert.Equal("[alert] : Su pedido fue enviado correctamente. [Ok] -> Ok", Said(phone));
            OrderShows(phone, "Pendiente");
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void CardPaymentScansTheCardShowsTheTermsAndWhenTheGatewayApprovesPaysAndReportsTheSale()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            // The card route adds a card step between the address step and the summary.
            Checkout(phone, "Pastel red velvet", "btn_PayByCard");
            var card = CardStep(phone);
            Assert.Contains("txt_NumberCard: \"4111111111111111\"", card);
            Assert.Contains("picker_CardType: \"Visa\"", card);
            // C$ 724,50 for the cake plus the C$ 80 Managua fare.
            phone.WaitFor("lbl_Total \" C$ 804,50 \"");
            OpenLineAndBack(phone, "Pastel red velvet", "lbl_Total \" C$ 804,50 \"");
            // The terms open as a modal that is closed before sending.
            phone.Tap("Términos y condiciones");
            phone.WaitFor("(modal)");
            phone.Tap("Cerrar");
            // Approval is set only now, so the one sale this test makes goes through.
            ApproveNextSale(store);
            TapShown(phone, "btn_sendOrder");
            Assert.Contains("*Carrito (0)*", phone.WaitFor("Su carrito está vacío"));
            Assert.Equal("[alert] : Su pedido fue enviado correctamente. [Ok] -> Ok", Said(phone));
            // The tracker is read inside the app, and it must have exactly one reported
            // transaction.
            var sale = phone.Run(() => ((RecordingTracker)GoogleAnalytics.Current.Tracker).Transactions.Single());
            // The tracker keeps money in micros: 804 500 000 divided by 1 000 000 is 804,50.
            Assert.Equal(804.50m, sale.TotalCostInMicros / 1000000m);
            OrderShows(phone, "Pagado");
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void DeclinedCardsAreLoggedAndTheThirdLogsTheUserOut()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            Checkout(phone, "Galletas con chispas (docena)", "btn_PayByCard");
            CardStep(phone);
            phone.WaitFor("lbl_Total \" C$ 199,00 \"");
            // The first two declines stay on the summary and show the gateway's code in the log
            // label. They raise the stored failure count to 1, then to 2.
            for (int i = 1; i <= 2; i++)
            {
                phone.Tap("btn_sendOrder");
                Shown(phone, "[alert] Error: DECLINE", i);
                Assert.Contains("lbl_Logs \"DECLINE\"", phone.Screen());
                Assert.Equal(i, phone.Run(() => new Renberen.Storage.DatabaseManager().GetTransactionLog().NumFailedTransaction));
            }
            // The third decline signs the user out: the login tabs open on their sign-in tab, and
            // the stored session is gone.
            phone.Tap("btn_sendOrder");
            Assert.Contains("tabs: *Iniciar sesión*", phone.WaitFor("btn_Login"));
            Assert.Equal("[alert] Error: DECLINE [Ok] -> Ok", Said(phone));
            Assert.Null(phone.Run(() => new Renberen.Storage.DatabaseManager().getSession()));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AWalletThatCoversTheOrderPaysItWithItsShippingAndNoGateway()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            Checkout(phone, "Galletas con chispas (docena)", "btn_PayByCard");
            phone.WaitFor("Sw_useWallet");
            // With the wallet on, stNext goes from the card step to the summary without any card
            // details.
            phone.Toggle("Sw_useWallet");
            phone.Tap("stNext");
            TapShown(phone, "btn_sendOrder", "lbl_Total \" C$ 199,00 \"");
            phone.WaitFor("Su carrito está vacío");
            // The wallet paid C$ 119 and the C$ 80 shipping: 51 are left.
            Checkout(phone, "Galletas con chispas (docena)", "btn_PayByCard");
            // The balance shown on the next checkout means the wallet paid C$ 199 and so held C$
            // 250.
            phone.WaitFor("Tiene C$ 51,00 en su billetera");
        }

        [Fact]
        public void PayPalWhenTheAppEnablesItPaysTheRestOfAWalletOrderThroughTheStandIns()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            // The app's own setting, as a build with PayPal on would have it.
            phone.Run(() =>
            {
                // The property is static, so SetValue takes null as its target.
                typeof(AppSettings).GetProperty(nameof(AppSettings.EnablePaypalPayment)).SetValue(null, true);
                // The private method is called on a MainPage made without running any constructor,
                // only to have an instance to call it on.
                typeof(MainPage).GetMethod("EnablePaypalPayment", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(RuntimeHelpers.GetUninitializedObject(typeof(MainPage)), null);
            });
            // The server makes a test payment, whose id goes into PayPal's result below.
            var payment = JsonNode.Parse(new HttpClient().PostAsync(store.BaseUrl + "paypal/test-payments", null).Result.Content.ReadAsStringAsync().Result);
            Checkout(phone, "Pastel red velvet", "btn_PayWithPaypal");
            phone.WaitFor("lbl_Total \" C$ 804,50 \"");
            OpenLineAndBack(phone, "Pastel red velvet", "lbl_Total \" C$ 804,50 \"");
            // With the wallet on, PayPal is asked only for what the wallet leaves.
            phone.Toggle("Sw_useWallet");
            // Unpaid unless the test sets PayPal's answer.
            TapShown(phone, "btn_sendOrder");
            // WaitIdle lets the send finish, so the screen is read once the PayPal page has
            // settled.
            phone.WaitIdle();
            Assert.Contains("== PaypalPaymentPage ==", phone.Screen());
            // A successful result for that payment's id lets the next send complete the order.
            PayPalManagerImplementation.NextResult = new PaymentResult(PayPalStatus.Successful, (string)payment["id"]);
            phone.Tap("btn_sendOrder");
            Assert.Contains("Su carrito está vacío", phone.WaitFor("*Carrito (0)*"));
            OrderShows(phone, "Pagado");
            Assert.Empty(phone.Crashes);
        }

        // The online payment page from the menu, filled in with the scanned card expiring then, for the amount.
        static void OnlinePayment(Phone phone, string month, int year, string amount)
        {
            phone.Menu();
            TapShown(phone, "Pago en línea");
            phone.WaitFor("txt_MountPayable");
            phone.HoldCard("4111111111111111", "Visa");
            phone.Tap("Escanear tarjeta");
            phone.Pick("picker_CardType", "Visa");
            phone.Pick("picker_ExpirationMonth", month);
            phone.Pick("picker_ExpirationYear", year.ToString());
            // The amount uses a comma as the decimal separator, as the app's screens do.
            foreach (var (field, text) in new[] { ("txt_SecurityCode", "123"), ("txt_CardholdersName", "Ana López"), ("txt_identificationCardholderName", "0011203850001A"),
                ("txt_IssuingBank", "BAC"), ("txt_MemberSince", "2015"), ("txt_AddressRegistedByBank", "Reparto San Juan"), ("txt_PhoneContactMember", "88880101"), ("txt_MountPayable", amount) })
                phone.Type(field, text);
        }

        [Fact]
        public void OnlinePaymentFromTheMenuIsDeclinedThenPaidWhenTheGatewayApproves()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            // A card that expires at the end of this month is still good.
            var month = System.Globalization.CultureInfo.GetCultureInfo("es").DateTimeFormat.GetMonthName(DateTime.Now.Month);
            OnlinePayment(phone, char.ToUpper(month[0]) + month.Substring(1), DateTime.Now.Year, "150,50");
            Assert.Contains("txt_NumberCard: \"4111111111111111\"", phone.Screen());
            phone.Tap("btn_sendOrder");
            // Without approval the gateway declines, and its code shows in the log label and in an
            // alert.
            Assert.Contains("lbl_Logs \"DECLINE\"", phone.WaitFor("DECLINE"));
            Assert.Equal("[alert] Error: DECLINE [Ok] -> Ok", Said(phone));
            ApproveNextSale(store);
            phone.Tap("btn_sendOrder");
            // Once approved, the payment returns the user to home.
            phone.WaitFor(Home);
            Assert.Equal("[alert] : El pago se realizó correctamente. [Ok] -> Ok", Said(phone));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AGuestWhoClosedTheLoginIsLoggedOutByTheThirdDeclineAndCanEnterAgain()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true);
            phone.Menu();
            TapShown(phone, "Iniciar sesión");
            phone.WaitFor("(modal)");
            // Back closes the login modal, and the user carries on as a guest.
            phone.Back();
            OnlinePayment(phone, "Marzo", DateTime.Now.Year + 2, "80");
            // Three declines in a row sign even a guest out, back to the login tabs with the guest
            // button offered again.
            for (int i = 1; i <= 3; i++)
            {
                phone.Tap("btn_sendOrder");
                Shown(phone, "[alert] Error: DECLINE", i);
            }
            Assert.Contains("btn_WithoutAuth", phone.WaitFor("btn_Login"));
            // A normal login still works from there.
            LogIn(phone);
            phone.WaitFor(Home);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void GiftCardsSortShareReloadShowMoreAndGoInTheCartAtTheChosenAmountOnTheBadge()
        {
            using var store = StoreServer.Start();
            var phone = Start(store);
            phone.Menu();
            TapShown(phone, "Mi cuenta");
            TapShown(phone, "Tarjetas de regalo");
            phone.WaitFor("Tarjeta de agradecimiento");
            // The sort icon is tapped by its image resource name.
            phone.Tap("ECommerce.Images.sort.png");
            TapShown(phone, "Nombre: de la A a la Z");
            // The first card listed, once it is the one named (the list redraws after a sort or a reload).
            string First(string card)
            {
                string first() => phone.Screen().Split('\n').FirstOrDefault(l => l.Contains("Label \"Tarjeta de")) ?? "";
                // Polls for up to 10 s and returns the first card line either way. A card that
                // never arrives therefore fails the Contains below rather than timing out here.
                for (var watch = Stopwatch.StartNew(); !first().Contains(card) && watch.Elapsed < TimeSpan.FromSeconds(10);)
                    Thread.Sleep(50);
                return first();
            }
            Assert.Contains("agradecimiento", First("agradecimiento"));
            phone.Tap("Compartir");
            // Sharing logs a share line that ends in the card's detail path.
            Assert.Contains(phone.Log, l => l.StartsWith("[share]") && l.EndsWith("/GiftCard/Detail/GC-GRACIAS"));
            phone.Tap("Icon_refresh");
            Assert.Contains("cumpleaños", First("cumpleaños"));
            // The amount chip sets the price the card goes into the cart at.
            phone.Tap("C$ 500");
            phone.Tap("Agregar al carrito");
            Shown(phone, "Agregado al carrito");
            phone.Tap("Ver más");
            Assert.Contains("btn_AddToCart", phone.WaitFor("== Tarjeta de cumpleaños =="));
            // Three Backs leave the detail, the gift card list and the account page for the tabs.
            phone.Back();
            phone.Back();
            phone.Back();
            Assert.Contains("Carrito (1)", phone.Screen());
            var cart = Cart(phone);
            // The card goes into the cart at the chosen C$ 500.
            Assert.Contains("Label lbl_Total \"Total : C$ 500,00\"", cart);
            Assert.Empty(phone.Crashes);
        }
    }
}

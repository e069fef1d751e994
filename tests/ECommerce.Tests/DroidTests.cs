/*
 * Drives the Android side of the app on a headless phone booted against a fresh store server in
 * each test. It checks what Android-facing code produces: the SNS endpoint saved at registration,
 * notifications filtered by user, type and saved settings, notification taps that land on a page
 * whether the app is open or closed, card scan results, closing the activity, and the native views
 * the custom renderers build. Tests drive the screen with taps and waits, and most end by
 * asserting the phone logged no crash. Helpers below build JSON push payloads, write user settings
 * through phone.Run, capture the text a push posts, and walk the visible pages for the renderers
 * of one control type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Headless;
using Device;
using ECommerce.CustomControl;
using ECommerce.Droid.CustomRenderer;
using Newtonsoft.Json;
using Renberen;
using Renberen.DbContext;
using Renberen.Entidades;
using Renberen.Storage;
using StoreApi;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.PayPal.Android.CardIO.Payment;
using Xunit;
using static ECommerce.Tests.Entry;

namespace ECommerce.Tests
{
    // The Android side of the app as Android calls it: push registration and display, a tapped notification,
    // the card scanner, closing the app and the custom renderers.
    public class DroidTests
    {
        [Fact]
        public void PushRegistrationSendsTheSnsEndpointToTheStore()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true, home: "Combos disponibles");
            // The token is read through phone.Run, as every app-side value in these tests is.
            var arn = phone.Run(() => AppSettings.SNSToken);
            Assert.StartsWith("arn:aws:sns:", arn);
            // A guest registers under the user id ANONIMO, and Single also proves that exactly one
            // token was saved for the device.
            Assert.Equal(("ANONIMO", arn), store.SavedTokens().Select(t => (t.UserId, t.DeviceToken)).Single());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void APushShowsItsNotificationInTheUsersLanguageWithItsPicture()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true, home: "Combos disponibles");
            phone.Menu();
            phone.Tap("Configuración");
            phone.WaitFor("picker_Languaje: \"Español\"");
            // The NewProducts payload carries an empty value, so the English title, ticker and
            // action all come from the app in the picked language.
            phone.Pick("picker_Languaje", "Inglés");
            phone.Push(Payload("NewProducts", "BROADCAST", picture: true));
            Assert.Equal("New products |  | ticker: New products are available | picture | actions: Show products", phone.Notifications.Single().ToString());
            // A picture the store no longer has: the notification comes without it.
            phone.Push(Payload("NewProducts", "BROADCAST", picture: true).Replace("logo.png", "gone.png"));
            // Single again after a second push: the later notification replaced the first rather
            // than adding one beside it.
            Assert.Equal("New products |  | ticker: New products are available | actions: Show products", phone.Notifications.Single().ToString());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void TappingANotificationOpensItsPageWhetherTheAppIsOpenOrNot()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true, home: "Combos disponibles");
            // Settings must be saved first, because without them a broadcast push posts nothing
            // (see the filtering test).
            SaveSettings(phone);
            // Price(700, 630) is a real change; equal before and after prices post nothing.
            phone.Push(Payload("ChangeProductPrice", "BROADCAST", Price(700, 630)));
            phone.TapNotification(1);
            Assert.Contains("Pastel red velvet", phone.WaitFor("== Descripción =="));
            // The page opens inside the running MainActivity, not in an activity of another type.
            Assert.Equal("MainActivity", phone.Run(() => AndroidSystem.TopActivity.GetType().Name));
            // Closed: back out of the app, then a tap starts it on the page.
            while (!phone.Screen().StartsWith("(no app in front")) phone.Back();
            phone.Push(Payload("NewProducts", "BROADCAST"));
            phone.TapNotification(1);
            phone.WaitFor("== Nuevos productos ==");
            // The app it started is the launcher's: the card scanner answers it.
            phone.Back();
            phone.Menu();
            phone.Tap("Pago en línea");
            phone.WaitFor("txt_NumberCard");
            // HoldCard sets what the scanner reads next, and tapping Escanear tarjeta hands it
            // back to the page.
            phone.HoldCard("4012888888881881", "Visa");
            phone.Tap("Escanear tarjeta");
            phone.WaitFor("txt_NumberCard: \"4012888888881881\"");
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void ANotificationShowsOnlyForItsUserAndTheTypesTheSettingsAllow()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, guest: true, home: "Combos disponibles");
            // Before any settings are saved, a broadcast posts nothing.
            Assert.Null(Shown(phone, Payload("NewProducts", "BROADCAST")));
            SaveSettings(phone);
            // A push addressed to another user id is dropped even with every type allowed.
            Assert.Null(Shown(phone, Payload("NewProducts", "otro-usuario")));
            // A DISCOUNTMINSELL discount posts nothing while a DISCOUNTTOTALSELL one does, so the
            // discount kind is checked as well as the type switch.
            Assert.Null(Shown(phone, Payload("Discounts", "BROADCAST", Discount("DISCOUNTMINSELL"))));
            // An unchanged price (630 to 630) is not announced.
            Assert.Null(Shown(phone, Payload("ChangeProductPrice", "BROADCAST", Price(630, 630))));
            Assert.StartsWith("Descuentos | En compras mayores a 500 obtiene un descuento de 10%", Shown(phone, Payload("Discounts", "BROADCAST", Discount("DISCOUNTTOTALSELL"))));
            // Both prices print with one decimal and a comma separator, so 700 shows as 700,0.
            Assert.Equal("Pastel red velvet | Antes: 700,0  Ahora: 630,0 | ticker: Actualización de precio | actions: Ver producto", Shown(phone, Payload("ChangeProductPrice", "BROADCAST", Price(700, 630))));
            // Saving again with discounts off silences that type alone while the others stay
            // allowed.
            SaveSettings(phone, discounts: false);
            Assert.Null(Shown(phone, Payload("Discounts", "BROADCAST", Discount("DISCOUNTTOTALSELL"))));
            // A push that comes while the app starts again, before it has read the session, finds the guest's settings too.
            phone = Phone.Boot(store.BaseUrl, keepData: true, firstScreen: _ => AndroidSystem.Push(Payload("NewProducts", "BROADCAST")));
            // Exactly one notification shows the push was judged against the saved guest settings
            // even though the session had not been read yet.
            Assert.Single(phone.Notifications);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void TheCardScannerFillsTheCardNumberAndTypeAndACancelledScanLeavesThem()
        {
            using var store = StoreServer.Start();
            // Without guest: true the phone starts signed in, as card payment needs.
            var phone = Start(store, home: "Combos disponibles");
            OpenTresLeches(phone, "Agregar al carrito");
            ToCardPayment(phone);
            // Tapping the saved address picks it before the identification step.
            phone.Tap("Ana López");
            phone.Type("txt_identification", "001-010190-0001A");
            phone.Tap("stNext");
            phone.WaitFor("txt_NumberCard");
            phone.HoldCard("4111111111111111", "Visa");
            phone.Tap("Escanear tarjeta");
            // One scan fills the card type picker as well as the number.
            Assert.Contains("picker_CardType: \"Visa\"", phone.WaitFor("txt_NumberCard: \"4111111111111111\""));
            phone.Pick("picker_CardType", "Master Card");
            phone.Type("txt_NumberCard", "5500000000000004");
            // With no card in view, the next scan ends empty, as a cancelled scan does.
            CardIOActivity.CardInView = null;
            phone.Tap("Escanear tarjeta");
            // The screen is read right after the tap, so the manually set type and number must
            // have survived the cancelled scan.
            var screen = phone.Screen();
            Assert.Contains("picker_CardType: \"Master Card\"", screen);
            Assert.Contains("txt_NumberCard: \"5500000000000004\"", screen);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void CloseApplicationFinishesTheActivity()
        {
            using var store = StoreServer.Start();
            // Boot alone, not Start, so the app stays on its login screen.
            var phone = Phone.Boot(store.BaseUrl);
            phone.WaitFor("btn_Login");
            phone.Run(() => DependencyService.Get<ICloseApplication>().CloseApplication());
            // WaitIdle lets the finish take effect before the screen is read.
            phone.WaitIdle();
            Assert.Equal("(no app in front: home screen)\n", phone.Screen());
            // No top activity remains, so the activity was finished and not merely sent behind
            // another one.
            Assert.Null(phone.Run(() => AndroidSystem.TopActivity));
        }

        [Fact]
        public void TheCustomRenderersDrawTheirControls()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, home: "Combos disponibles");
            // The product's description takes the height of its content.
            OpenTresLeches(phone, "lbl_InStock \"Disponible\"");
            var web = (WebViewCustomRenderer)Rendered<CustomWebView>(phone).Single();
            Assert.Equal(20, web.Control.ContentHeight);
            // The renderer carries the native content height into the element's HeightRequest, so
            // both read 20.
            Assert.Equal(20, web.Element.HeightRequest);
            // The card payment's country picker, with no choice yet: the localized "select an option", bold and centred.
            ToCardPayment(phone);
            // Index 0 is the first CustomPicker in screen order, the country picker.
            var country = ((PickerCustomRenderer)Rendered<CustomPicker>(phone)[0]).Control;
            Assert.Equal(("Seleccione una opción", TypefaceStyle.Bold, GravityFlags.Center), (country.Text, country.TypefaceStyle, country.Gravity));
            // A gift card's amounts: filled, rounded, bordered chips, the tapped one drawn in green.
            phone.Menu();
            phone.Tap("Mi cuenta");
            phone.Tap("Tarjetas de regalo");
            phone.WaitFor("C$ 500");
            // The first chip's background before any tap, when it is the one drawn selected.
            var chip = Background(Rendered<CustomStackLayout>(phone)[0]);
            // Colours are compared as the Android ARGB ints that ToArgb produces, since that is
            // what the drawable reports.
            Assert.Equal((ToArgb("#119e5a"), 20f, 1, ToArgb("#a8a8a8")), (chip.Color, chip.CornerRadius, chip.StrokeWidth, chip.StrokeColor));
            phone.Tap("C$ 500");
            var chips = Rendered<CustomStackLayout>(phone).Take(2).Select(r => Background(r).Color);
            // After C$ 500 is tapped, the first chip turns grey and the second, the tapped one,
            // turns green, so only one chip is green at a time.
            Assert.Equal(new[] { ToArgb("#c4c4c4"), ToArgb("#119e5a") }, chips);
            Assert.Empty(phone.Crashes);
        }

        /// <summary>The most viewed list's first product, opened, once its page shows the text.</summary>
        static void OpenTresLeches(Phone phone, string shows)
        {
            phone.Menu();
            phone.Tap("Productos más vistos");
            phone.WaitFor("Pastel tres leches");
            phone.Tap("Pastel tres leches");
            // The caller names the text to wait on, so each test can wait for whatever part of the
            // product page it needs ready.
            phone.WaitFor(shows);
        }

        /// <summary>The open product into the cart, and on to the card payment's first step with the saved addresses.</summary>
        static void ToCardPayment(Phone phone)
        {
            // Expects a product page to be open already.
            phone.Tap("Agregar al carrito");
            phone.Tap("Carrito");
            phone.WaitFor("Continuar con el pago");
            phone.Tap("Continuar con el pago");
            phone.Tap("btn_PayByCard");
            // The saved address showing marks the first payment step as loaded.
            phone.WaitFor("Ana López");
        }

        /// <summary>The user's settings as the settings page saves them: first every notice allowed, then the switches.</summary>
        static void SaveSettings(Phone phone, bool discounts = true) => phone.Run(() =>
        {
            // Both saves use the id Function.getUserId returns, so they land on the current user,
            // guest or signed in, and the later pushes are judged against the second save.
            new DatabaseManager().SaveUserSettings(new UserSettings { UserId = Function.getUserId(), Languaje = "es" });
            new DatabaseManager().SaveUserSettings(new UserSettings
            {
                UserId = Function.getUserId(), Languaje = "es", AllowNotifyNewProducts = true, AllowNotifyPriceChanges = true, AllowNotifyDiscounts = discounts
            });
        });

        /// <summary>Pushes the message; the notification it posted, else null.</summary>
        static string Shown(Phone phone, string message)
        {
            // Only log lines added after this push are searched, so an earlier notification is
            // never returned.
            var before = phone.Log.Count;
            phone.Push(message);
            // Posted notifications are logged under id 1001, and Substring(20) drops the
            // 20-character "[notification 1001] " prefix, leaving the text the tests compare; with
            // no such line the result is null.
            return phone.Log.Skip(before).FirstOrDefault(l => l.StartsWith("[notification 1001] "))?.Substring(20);
        }

        /// <summary>The renderers of the views of type T on the pages shown, in screen order.</summary>
        static List<IVisualElementRenderer> Rendered<T>(Phone phone) => phone.Run(() =>
        {
            // Filled depth first, parents before children, which gives the screen order that
            // callers indexing the list rely on.
            var found = new List<IVisualElementRenderer>();
            void Walk(Element element)
            {
                if (element is T)
                    found.Add(Platform.GetRenderer((VisualElement)element));
                // LogicalChildren reaches views nested in layouts, not only a page's direct
                // content.
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child);
            }
            // Only the ContentPages among the visible pages are walked; ToList is there because
            // ForEach is a List method.
            HeadlessPlatform.VisiblePages(HeadlessPlatform.Root(HeadlessPlatform.App)).OfType<ContentPage>().ToList().ForEach(Walk);
            return found;
        });

        /// <summary>
        /// The cast expects the native view to draw a GradientDrawable background, and any other
        /// background throws InvalidCastException.
        /// </summary>
        static GradientDrawable Background(IVisualElementRenderer renderer) => (GradientDrawable)renderer.View.Background;

        /// <summary>
        /// Converts a hex colour to the packed ARGB int that Android drawables report.
        /// </summary>
        static int ToArgb(string hex) => Xamarin.Forms.Color.FromHex(hex).ToAndroid();

        /// <summary>
        /// A picture push sets HasImage and IsS3 together with an S3 image path; without a picture
        /// UrlImage stays null.
        /// </summary>
        static string Payload(string type, string userId, string value = "", bool picture = false) => JsonConvert.SerializeObject(new Notification
        {
            TypeNotification = type, UserId = userId, Value = value, HasImage = picture, IsS3 = picture, UrlImage = picture ? "TortaDor/logo.png" : null
        });

        /// <summary>
        /// The product code and name are fixed to the red velvet cake that the tests expect to see
        /// on screen.
        /// </summary>
        static string Price(decimal before, decimal after) =>
            JsonConvert.SerializeObject(new ChangedPrice { ProductCode = "RED-V", ProductName = "Pastel red velvet", BeforePrice = before, AfterPrice = after });

        /// <summary>
        /// MinAmount and DiscountValue feed the notification text, for example 500 and 10% in "En
        /// compras mayores a 500 obtiene un descuento de 10%".
        /// </summary>
        static string Discount(string type) => JsonConvert.SerializeObject(new DiscountNotification
        {
            DiscountTypeId = type, MinAmount = "500", DiscountValue = "10%", StartDate = new DateTime(2026, 12, 1), EndDate = new DateTime(2026, 12, 31)
        });
    }
}

/*
 * Runs the shopping flows end to end on the phone, each test starting a fresh store server,
 * sometimes with its seed data changed, and a new phone. The tests tap, type and wait on the
 * phone's text screen dump, then assert on it with string and regex matching. They also read the
 * phone's log for dialogs, alerts, toasts, shares, opened addresses and loading messages. Said
 * ties a touch to the first such log line it produces, while Turn, Without and Count cover pagers
 * that ignore taps mid-fade, screens that must lose a text, and counting occurrences. Several
 * tests dispose the store partway through to check that the pages keep working without it.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Device;
using Plugin.DownloadManager;
using StoreApi;
using Xunit;

namespace ECommerce.Tests
{
    // Shopping (home, search, newsletter, offers, catalog, product lists, product and combo pages) as a
    // user runs them on the phone against the store stand-in.
    public class ProductTests
    {
        /// <summary>
        /// Embedded image resource names as the screen dump shows them for the pager arrows, sort
        /// button, wish heart and selected carousel dot; tapping such a name taps that image.
        /// </summary>
        const string Next = "ECommerce.Images.next.png", Previous = "ECommerce.Images.previous.png", Sort = "ECommerce.Images.sort.png",
            Heart = "ECommerce.Images.heart.png", Dot = "ECommerce.Images.pointSelected.png";

        // The app on a new phone, on the home tab as a guest or as the seeded customer.
        static Phone Start(StoreServer store, bool signedIn) => Entry.Start(store, guest: !signedIn, home: "Productos destacados");

        // The first dialog, alert, toast, share or opened address the phone shows after the touch (answers may come
        // after the phone is idle).
        static string Said(Phone phone, System.Action touch)
        {
            // The count before the touch marks where to look, so an older message is never
            // returned.
            var before = Said(phone).Count;
            touch();
            // Waits up to 30 seconds for a new line; on timeout ElementAtOrDefault below yields
            // null, which fails the caller's Assert.Equal.
            SpinWait.SpinUntil(() => Said(phone).Count > before, 30000);
            return Said(phone).ElementAtOrDefault(before);
        }

        static System.Collections.Generic.List<string> Said(Phone phone) =>
            phone.Log.Where(l => Regex.IsMatch(l, @"^\[(alert|dialog|success|error|share|open)\]")).ToList();

        // Turns the page with an arrow once the list has settled (the pagers ignore taps while they fade).
        static void Turn(Phone phone, string arrow)
        {
            phone.WaitIdle();
            phone.Tap(arrow);
        }

        // The screen once it no longer shows the text.
        static string Without(Phone phone, string text)
        {
            string screen = null;
            // The screen is captured inside the condition, so the returned dump is the one that
            // passed; after a 30-second timeout it is the last dump read, still holding the text.
            SpinWait.SpinUntil(() => !(screen = phone.Screen()).Contains(text), 30000);
            return screen;
        }

        /// <summary>
        /// Regex.Escape makes the text literal, so the quotes, dots and dollar signs in it match
        /// themselves; matches do not overlap.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        static void Search(Phone phone, string text)
        {
            // Usable from any page that shows a Buscar button.
            phone.Tap("Buscar");
            phone.Type("txt_search", text);
            phone.Tap("btn_Buscar");
        }

        [Fact]
        public void HomeShowsTheCarouselWithItsDotsAndSectionsThatOpenProductsCombosAndWholeListsAndRefreshes()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, false);
            // The carousel starts on item 1 of 5 and draws one tappable dot per item.
            var home = phone.WaitFor("CarouselView carouselProducts 1/5");
            Assert.Equal(5, Count(home, $"Image {Dot} (tap)"));
            // Only the text between the two section headers is kept, so just the most viewed
            // list's prices are counted; Singleline lets the match span lines.
            var mostViewed = Regex.Match(home, "\"Productos más vistos\"(.*)\"Productos recientes\"", RegexOptions.Singleline).Groups[1].Value;
            Assert.Equal(5, Count(mostViewed, "Precio : C$"));
            Assert.Contains("Label \"Combos disponibles\"", home);
            Assert.Contains("Label \"Productos destacados\"", home);
            phone.Tap(Dot + "#3");
            // A "#3" suffix taps the third element with that name; the product name is read from
            // the first label two lines under the carousel line.
            var name = Regex.Match(phone.WaitFor("carouselProducts 3/5"), "carouselProducts 3/5\n.*\n *Label \"([^\"]+)\"").Groups[1].Value;
            phone.Tap("Ver más");
            phone.WaitFor($"roductName \"{name}\""); // the product page's productName or the combo page's lbl_productName
            phone.Back();
            phone.Tap("Combo fiesta");
            phone.WaitFor("lbl_ComboCode \"COMBO-FIESTA\"");
            phone.Back();
            // The third Ver más opens the whole most viewed list rather than a single product.
            phone.Tap("Ver más#3");
            Assert.Contains("Label \"3\"", phone.WaitFor("== Productos más vistos =="));
            phone.Back();
            phone.Tap("Actualizar");
            home = phone.WaitFor("Productos destacados");
            // After the refresh the header appears once, so refreshing rebuilds the sections
            // instead of appending them.
            Assert.Equal(1, Count(home, "Label \"Productos más vistos\""));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void SearchSuggestsFromThreeLettersOpensTheResultsAndSearchesAgainAfterASort()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, false);
            phone.Tap("Buscar");
            phone.Type("txt_search", "pa");
            // Two letters show no suggestion list; suggestions start at the third letter.
            Assert.DoesNotContain("list_ViewAutoComplete", phone.Screen());
            phone.Type("txt_search", "pas");
            // "pas" matches several products with the tres leches cake in row 4, and refining to
            // "tres l" moves it to row 1.
            phone.WaitFor("row 4: Pastel tres leches");
            phone.Type("txt_search", "tres l");
            phone.WaitFor("row 1: Pastel tres leches");
            phone.Tap("Pastel tres leches");
            // Picking a suggestion copies its full name into the box without searching.
            Assert.Contains("Entry txt_search: \"Pastel tres leches\"", phone.Screen());
            phone.Tap("btn_Buscar");
            Assert.Contains("Label \"Pastel tres leches\" (tap)", phone.WaitFor("== Resultados de búsqueda =="));
            phone.Tap(Sort);
            phone.Tap("Precio: de menor a mayor");
            // A search made after choosing a sort runs with that sort, and its results hold only
            // the galletas matches.
            Search(phone, "galletas");
            var results = phone.WaitFor("Galletas de avena");
            Assert.DoesNotContain("Pastel tres leches", results);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void TheNewsletterWarnsOfAMissingOrMalformedEmailSubscribesAndKnowsAnEarlierSubscriber()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, false);
            // Each press checks in order that the email is present, that the name is present, and
            // then that the email is well formed, so juan@correo fails only the last check.
            Assert.Equal("[dialog] Advertencia: Por favor complete el campo 'Correo electrónico'.", Said(phone, () => phone.Tap("btn_SendSubscribe")));
            phone.Type("txt_emailSubscribe", "juan@correo");
            Assert.Equal("[dialog] Advertencia: Por favor complete el campo 'Su nombre'.", Said(phone, () => phone.Tap("btn_SendSubscribe")));
            phone.Type("txt_NameSubscribe", "Juan");
            Assert.Equal("[dialog] Advertencia: El correo electrónico no es válido.", Said(phone, () => phone.Tap("btn_SendSubscribe")));
            phone.Type("txt_emailSubscribe", "juan@correo.example");
            Assert.Equal("[success] Ya está suscrito a nuestra lista de correo.", Said(phone, () => phone.Tap("btn_SendSubscribe")));
            // The same address sent twice: first a success toast, then a dialog with an empty
            // title saying it is already subscribed.
            Assert.Equal("[dialog] : Ya está suscrito.", Said(phone, () => phone.Tap("btn_SendSubscribe")));
        }

        [Fact]
        public void OffersShowInPagesRefreshAndSearch()
        {
            using var store = StoreServer.Start(seed: s =>
            {
                // Marks products at indexes 5 to 7 as discounted to 10 below their price, so the
                // offers fill a second page.
                foreach (var product in new[] { 5, 6, 7 }.Select(i => s["Products"][i]))
                    (product["WithDiscount"], product["DiscountValue"]) = (true, product["Price"].GetValue<decimal>() - 10);
            });
            var phone = Start(store, false);
            phone.Tap("Ofertas");
            var offers = phone.WaitFor("Pastel red velvet");
            // Five cards per page, each with its own add-to-cart button.
            Assert.Equal(5, Count(offers, "\"Agregar al carrito\""));
            Assert.Contains("Label \"2\"", offers);
            Turn(phone, Next);
            // Page 2 no longer lists the red velvet cake.
            Assert.DoesNotContain("Pastel red velvet", phone.WaitFor("Galletas con chispas"));
            phone.Tap("Actualizar");
            // The refresh returns the list to its first page.
            Assert.Equal(5, Count(phone.WaitFor("Pastel red velvet"), "\"Agregar al carrito\""));
            Search(phone, "flan");
            Assert.Contains("Flan de caramelo", phone.WaitFor("== Resultados de búsqueda =="));
        }

        [Fact]
        public void TheCatalogOpensCategoriesGoesBackPagesWithinBoundsFiltersSortsAndHearts()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, true);
            phone.Menu();
            phone.Tap("Catálogo");
            // Catálogo 2 opens the second catalog's categories, and btn_Back returns to the
            // catalog list.
            phone.Tap("Catálogo 2");
            phone.WaitFor("Label \"Galletas\"");
            phone.Tap("btn_Back");
            phone.Tap("Catálogo 1");
            var first = phone.WaitFor("Label \"Pasteles\"");
            Assert.Contains("Label \"2\"", first);
            Turn(phone, Previous);
            // Previous on the first page changes nothing: the whole dump is identical.
            Assert.Equal(first, phone.Screen());
            Turn(phone, Next);
            phone.WaitFor("Queque de naranja");
            Turn(phone, Next);
            // Next on the last of two pages stays there.
            Assert.Contains("Queque de naranja", phone.Screen());
            phone.Tap("Pasteles");
            Assert.Contains("Label \"De chocolate\"", phone.WaitFor("== Pasteles =="));
            phone.Tap("Filtrar");
            phone.Toggle("Dulce Arte");
            phone.Type("lbl_To", "700");
            // The filter combines one toggled brand, an upper price of 700 and a minimum of three
            // stars.
            phone.Tap("star3");
            phone.Tap("btn_Filter");
            // The filtered list is read only once the unfiltered product is gone, and a single
            // priced card is left.
            var filtered = Without(phone, "Queque de naranja");
            Assert.Equal(1, Count(filtered, "Precio : C$"));
            Assert.Contains("Pastel red velvet", filtered);
            phone.Type("txt_search", "naranja");
            phone.Tap("btn_Buscar");
            phone.WaitFor("== Resultados de búsqueda ==");
            phone.Back();
            // After a search from the filtered category and Back, Quitar filtro brings all six
            // products back.
            phone.Tap("Quitar filtro");
            Assert.Equal(6, Count(phone.WaitFor("Queque de naranja"), "Precio : C$"));
            phone.Tap(Sort);
            phone.Tap("Precio: de mayor a menor");
            var sorted = phone.WaitFor("== Pasteles ==");
            // Highest price first puts the large chocolate cake above the small one.
            Assert.True(sorted.IndexOf("Pastel de chocolate grande") < sorted.IndexOf("Pastel de chocolate pequeño"));
            Assert.Equal("[success] Agregado a su lista de deseos.", Said(phone, () => phone.Tap(Heart)));
            phone.Tap("btn_Back");
            // btn_Back from a category returns to the catalog's category list.
            Assert.Contains("Label \"Cupcakes\"", phone.WaitFor("== Catálogo =="));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AProductListPagesSortsAndItsCardsTakeAVariantOpenAddToCartWishAndShare()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, true);
            phone.Menu();
            phone.Tap("Productos más vistos");
            phone.WaitFor("== Productos más vistos ==");
            phone.Tap("Variantes");
            // The variant search ignores case, so GRA keeps Grande and drops Mediano.
            phone.Type("SearchBar", "GRA");
            var variants = phone.WaitFor("== VariantsPage ==");
            Assert.Contains("Label \"Grande\"", variants);
            Assert.DoesNotContain("Mediano", variants);
            phone.Tap("Grande");
            // Choosing Grande swaps the cards' images for the large variant's.
            phone.WaitFor("products/choco-l-1.png");
            phone.Tap("Pastel de chocolate pequeño");
            // The tapped card opens the chosen variant, code CHOCO-L.
            phone.WaitFor("lbl_Codigo \"      Código : CHOCO-L      \"");
            phone.Back();
            // On a list card, cart and wish replies come as alerts with an OK button, not as the
            // toasts the product page shows.
            Assert.Equal("[alert] : Agregado al carrito. [OK] -> OK", Said(phone, () => phone.Tap("Agregar al carrito")));
            Assert.Equal("[alert] : Agregado a su lista de deseos. [OK] -> OK", Said(phone, () => phone.Tap(Heart)));
            // No busy indicator is left on after the two calls.
            Assert.DoesNotContain("(busy)", phone.Screen());
            Assert.StartsWith("[share] Pastel tres leches", Said(phone, () => phone.Tap("Compartir")));
            Turn(phone, Next);
            phone.Tap(Sort);
            phone.Tap("Precio: de menor a mayor");
            // Page 2 (with "Cupcake de vainilla") shows again for a moment before the sorted first page.
            string sorted = null;
            // Both conditions must hold, so the brief reappearance of page 2 is not taken for the
            // sorted list.
            SpinWait.SpinUntil(() => (sorted = phone.Screen()).Contains("Flan de caramelo") && !sorted.Contains("Cupcake de vainilla"), 30000);
            // Lowest price first puts the flan ahead of the orange cake.
            Assert.True(sorted.IndexOf("Flan de caramelo") < sorted.IndexOf("Queque de naranja"));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void TheDescriptionShowsTheProductAndItsGalleryVariantsCartWishShareGuideRecommendQuestionAndWhatsApp()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, true);
            phone.Tap("Pastel de chocolate mediano");
            var page = phone.WaitFor("lbl_Codigo \"      Código : CHOCO-M      \"");
            // C$ 650 before and C$ 590 now save C$ 60, and 60 / 650 = 9.23 %, shown with a comma.
            foreach (var shown in new[] { "CarouselView carouselProductImage 1/1", "Label productName \"Pastel de chocolate mediano\"", "\"C$ 650 \"",
                "\"C$ 590 \"", "\"Ahorra : \"", "\"C$ 60 ( 9,23 % )\"", "lbl_InStock \"Disponible\"", "Label \"Mediano\"", "\"Productos relacionados\"" })
                Assert.Contains(shown, page);
            // Images are tapped by their address under the store's s3 path.
            phone.Tap(store.BaseUrl + "s3/TortaDor/products/choco-m-1.png");
            Assert.Contains("CarouselView carousel_Images 1/1", phone.WaitFor("== GalleryPage =="));
            phone.Back();
            phone.Type("step_Cant", "0");
            // A quantity of 0 is refused with a warning before anything is added.
            Assert.Equal("[alert] Advertencia: La cantidad debe ser mayor que cero. [Ok] -> Ok", Said(phone, () => phone.Tap("Agregar al carrito")));
            phone.Type("step_Cant", "2");
            Assert.Equal("[success] Agregado al carrito.", Said(phone, () => phone.Tap("Agregar al carrito")));
            Assert.Equal("[success] Agregado a su lista de deseos.", Said(phone, () => phone.Tap("heart.png")));
            // The share text joins the name, the description and the product's web address, built
            // from its code.
            Assert.Equal("[share] Pastel de chocolate mediano: Pastel de chocolate mediano | Bizcocho de chocolate con ganache. 15 porciones. | https://www.tortador.example/Product/Detail?Product=CHOCO-M", Said(phone, () => phone.Tap("btn_shared")));
            var downloads = Directory.CreateTempSubdirectory("downloads-").FullName;
            // Downloads go to a fresh temporary folder, so the file check sees only this test's
            // guide.
            phone.Run(() => ((DownloadManagerImplementation)CrossDownloadManager.Current).Folder = downloads);
            phone.Tap("btn_DownloadGuide");
            // The guide has up to 10 seconds to appear.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(downloads, "cuidado-pasteles.pdf")), 10000));
            phone.Tap("btn_recommendProduct");
            phone.Type("txt_email", "amigo@correo.example");
            Assert.Equal("[success] El producto fue recomendado.", Said(phone, () => phone.Tap("btn_recommend")));
            phone.Tap("Preguntar al vendedor");
            phone.Type("txt_question", "¿Lo hacen sin azúcar?");
            Assert.Equal("[success] Su pregunta fue enviada.", Said(phone, () => phone.Tap("Enviar")));
            // WhatsApp opens an external send address with the store's phone number.
            Assert.StartsWith("[open] https://api.whatsapp.com/send?phone=", Said(phone, () => phone.Tap("WhatsApp")));
            phone.Tap("Mediano");
            phone.Type("SearchBar", "gran");
            phone.Tap("Grande");
            // Picking Grande from the variant list switches the page to CHOCO-L, which is out of
            // stock.
            var grande = phone.WaitFor("lbl_Codigo \"      Código : CHOCO-L      \"");
            Assert.Contains("lbl_InStock \"Agotado\"", grande);
            Search(phone, "flan");
            Assert.Contains("Flan de caramelo", phone.WaitFor("== Resultados de búsqueda =="));
            Assert.DoesNotContain(phone.Log, l => l.Contains("plaseWait"));
            // With the store gone, a refresh brings no product; the page can still be shared.
            phone.Back();
            phone.WaitFor("lbl_Codigo");
            // From here on the store no longer answers the app's calls.
            store.Dispose();
            phone.Tap("Actualizar");
            Assert.StartsWith("[share] ", Said(phone, () => phone.Tap("btn_shared")));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AGuestAsksTheSellerWithATypedEmailAndCannotRecommend()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, false);
            phone.Tap("Pastel tres leches");
            // Guests get no recommend button.
            Assert.DoesNotContain("btn_recommendProduct", phone.WaitFor("lbl_Codigo"));
            phone.Tap("Preguntar al vendedor");
            phone.Type("txt_question", "¿Hacen entregas?");
            // A guest must give an email: missing fields and then a malformed address are refused
            // with error toasts before the question goes out.
            Assert.Equal("[error] Por favor complete todos los campos.", Said(phone, () => phone.Tap("Enviar")));
            phone.Type("txt_EmailUser", "rosa@correo");
            Assert.Equal("[error] El correo electrónico no es válido.", Said(phone, () => phone.Tap("Enviar")));
            phone.Type("txt_EmailUser", "rosa@correo.example");
            Assert.Equal("[success] Su pregunta fue enviada.", Said(phone, () => phone.Tap("Enviar")));
            phone.Tap("Comentarios");
            // Guests can read the comments but get no review form.
            Assert.DoesNotContain("txt_Nombre", phone.WaitFor("Como el de mi abuela"));
        }

        [Fact]
        public void TheDetailTabShowsAndRefreshesAndTheCommentsTabPagesAndTakesARatedReview()
        {
            using var store = StoreServer.Start(seed: s =>
            {
                // Three more comments on the first seeded product fill the first comments page, so
                // the review written below is the one that opens page 2.
                foreach (var n in new[] { 3, 4, 5 })
                    s["Products"][0]["Comments"].AsArray().Add(new JsonObject { ["Resume"] = $"Opinión {n}", ["NickName"] = "Eva", ["Comment"] = "Rico.", ["Date"] = "2024-06-01T10:00:00", ["Points"] = 4 });
            });
            var phone = Start(store, true);
            phone.Tap("Pastel de chocolate pequeño");
            phone.WaitFor("lbl_Codigo");
            phone.Tap("Detalle");
            var detail = phone.WaitFor("Dimensiones (cm)");
            foreach (var shown in new[] { "lbl_GrossWeight \"1,1\"", "lbl_GiftWrapPrice \"40\"", "lbl_Length \"18\"", "lbl_Height \"10\"" })
                Assert.Contains(shown, detail);
            var loads = phone.Log.Count(l => l == "[loading] Por favor espere");
            phone.Tap("Icon_refresh");
            // The refresh shows the loading message exactly once more.
            Assert.Equal(loads + 1, phone.Log.Count(l => l == "[loading] Por favor espere"));
            phone.Tap("Comentarios");
            var comments = phone.WaitFor("Opinión 5");
            Assert.DoesNotContain("Label \"2\" (tap)", comments);
            phone.Type("txt_Nombre", "Ana");
            phone.Type("txt_Resume", "Sexta");
            phone.Type("txt_commment", "La mejor.");
            // A review without a star rating is refused.
            Assert.Equal("[alert] Advertencia: Por favor seleccione una calificación. [Ok] -> Ok", Said(phone, () => phone.Tap("btn_Comments")));
            phone.Tap("star4");
            phone.Tap("btn_Comments");
            // The form clears once the review is saved.
            phone.WaitFor("txt_Nombre: ()");
            phone.Tap("Icon_refresh");
            // The new review shows only after a refresh, which adds page 2.
            phone.WaitFor("Label \"2\" (tap)");
            phone.Tap("2");
            comments = phone.WaitFor("Label \"Sexta\"");
            Assert.DoesNotContain("Opinión 5", comments);
            // With the store gone, a refresh brings no product and a review is not taken.
            store.Dispose();
            phone.Tap("Icon_refresh");
            phone.Type("txt_Nombre", "Ana");
            phone.Type("txt_Resume", "Otra");
            phone.Type("txt_commment", "Sin red.");
            // With the store gone, the review is refused with the connection warning.
            Assert.Equal("[alert] Advertencia: Verifique su conexión a internet. [Ok] -> Ok", Said(phone, () => phone.Tap("btn_Comments")));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AComboShowsItsItemsTakesAQuantityAndAVariantAndAsksTheSellerForASignedInUser()
        {
            using var store = StoreServer.Start();
            var phone = Start(store, true);
            phone.Tap("Combo fiesta");
            var combo = phone.WaitFor("lbl_ComboCode \"COMBO-FIESTA\"");
            // Each item is followed two lines down by its quantity: one medium cake and six
            // cupcakes.
            Assert.Matches("Label \"Pastel de chocolate mediano\"\n.*\n *Label \"Cantidad : \"\n *Label \"1\"", combo);
            Assert.Matches("Label \"Cupcake de vainilla\"\n.*\n *Label \"Cantidad : \"\n *Label \"6\"", combo);
            // Adding before a quantity is typed is refused.
            Assert.Equal("[alert] Advertencia: La cantidad debe ser mayor que cero. [Ok] -> Ok", Said(phone, () => phone.Tap("Agregar al carrito")));
            phone.Type("txt_Quantity", "1");
            Assert.Equal("[success] Agregado al carrito.", Said(phone, () => phone.Tap("Agregar al carrito")));
            // The combo page uses its own loading text.
            Assert.Contains("[loading] Cargando...", phone.Log);
            Assert.Equal("[success] Agregado a su lista de deseos.", Said(phone, () => phone.Tap("Agregar a la lista de deseos")));
            Assert.StartsWith("[share] Combo fiesta", Said(phone, () => phone.Tap("btn_shared")));
            phone.Tap("Buscar");
            phone.WaitFor("txt_search");
            phone.Tap("btn_recommendProduct");
            phone.Type("txt_email", "amigo@correo.example");
            Assert.Equal("[success] El producto fue recomendado.", Said(phone, () => phone.Tap("btn_recommend")));
            phone.Tap("Preguntar al vendedor");
            phone.Type("txt_question", "¿Incluye velas?");
            // On the combo page the question is sent with btn_Ask.
            Assert.Equal("[success] Su pregunta fue enviada.", Said(phone, () => phone.Tap("btn_Ask")));
            // An item's image opens the gallery.
            phone.Tap(store.BaseUrl + "s3/TortaDor/products/cup-van-1.png");
            phone.WaitFor("== GalleryPage ==");
            phone.Back();
            phone.Tap(store.BaseUrl + "s3/TortaDor/combos/fiesta-xl-1.png");
            // A related combo's image opens that combo, priced C$ 1390.
            Assert.Contains("lbl_price \"C$ 1390\"", phone.WaitFor("lbl_ComboCode \"COMBO-FIESTA-XL\""));
            Assert.DoesNotContain(phone.Log, l => l.Contains("plaseWait") || l.Contains("showLoading"));
            // With the store gone, a refresh brings no combo; the page can still be shared.
            store.Dispose();
            phone.Tap("Actualizar");
            Assert.StartsWith("[share] ", Said(phone, () => phone.Tap("btn_shared")));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void WithASingleCatalogTheCatalogOpensAtItsRootWithNoWayBack()
        {
            // Removing the second catalog leaves one, so the catalog page skips the catalog list.
            using var store = StoreServer.Start(seed: s => s["Catalogs"].AsArray().RemoveAt(1));
            var phone = Start(store, false);
            phone.Menu();
            phone.Tap("Catálogo");
            var root = phone.WaitFor("Label \"Pasteles\"");
            Assert.DoesNotContain("btn_Back", root);
            Assert.DoesNotContain("Catálogo 1", root);
        }
    }
}

// Stand-in of the store's web API: the endpoints under /api/, with the verbs, paths and bodies the app's
// client (Renberen/Api/*.cs) sends. Arrays in bodies are read by position, as the client builds them.
using System.Text.Json;

namespace StoreApi;

static class Api
{
    static readonly object NotSignedIn = new { Id = "ANONIMO", Email = "ANONIMO", Token = "", IsAuthenticated = false, Exists = false };

    public static void Map(WebApplication app, Store s, Func<string> baseUrl)
    {
        void On(string verb, string pattern, Func<Req, IResult> handler) =>
            app.MapMethods("/api/" + pattern, new[] { verb }, async ctx =>
            {
                var req = new Req { Ctx = ctx };
                using (var ms = new MemoryStream())
                {
                    await ctx.Request.Body.CopyToAsync(ms);
                    try { if (ms.Length > 0) req.Body = JsonSerializer.Deserialize<JsonElement>(ms.ToArray()); } catch (JsonException) { }
                }
                IResult result;
                var bid = req.R("bid");
                if (bid != null && !bid.Equals(s.BusinessId, StringComparison.OrdinalIgnoreCase)) result = Req.Fail(404, "Unknown business");
                else lock (s) result = handler(req);
                await result.ExecuteAsync(ctx);
            });

        Dictionary<string, string> Dict(string json)
        {
            try { return JsonSerializer.Deserialize<Dictionary<string, string>>(json ?? ""); } catch (JsonException) { return null; }
        }

        // The checkout form of an order; card fields arrive RSA-encrypted and only the card's last digits are kept.
        bool ReadData(Order o, string json)
        {
            var d = Dict(json);
            if (d == null) return false;
            foreach (var key in new[] { "NumberCard", "NameOwnerCard", "ExpMont", "Expyear" })
                if (d.TryGetValue(key, out var cipher))
                {
                    var plain = s.Decrypt(cipher);
                    if (plain == null) return false;
                    d.Remove(key);
                    if (key == "NumberCard") d["CardNumberEnd"] = plain.Length > 4 ? plain[^4..] : plain;
                }
            foreach (var kv in d) o.Data[kv.Key] = kv.Value;
            return true;
        }

        string Business(string field) => (string)s.Seed.Business[field];
        bool Approved(Order o, string response, string authcode) =>
            response == "1" && !string.IsNullOrEmpty(authcode) && s.Sales.Any(x => x.Approved && x.OrderId == o.OrderId && x.AuthCode == authcode);
        void Confirm(Order o) { if (Store.IsEmail(o.Email)) s.Mail(o.Email, $"Pedido {o.OrderId}: {o.Status}", $"Total {s.Totals(o).Total:0.00}"); }
        // A paid order: its stock taken, in the language the app sent (if any), and confirmed by mail.
        IResult Paid(Order o, string lng)
        {
            s.TakeStock(o, true);
            o.Status = "PAID";
            o.AwaitingPayment = false;
            o.Lng = lng ?? o.Lng;
            s.Touch(o);
            Confirm(o);
            return Req.Ok();
        }

        // ---- keys, accounts, sessions
        On("POST", "App/Hash/getHash", r => Req.Json(s.PublicKeyXml));

        On("POST", "App/Authentication", r =>
        {
            var email = s.Decrypt(r.Q("email"));
            var u = s.UserByEmail(email);
            if (s.Decrypt(r.Q("businessId")) != s.BusinessId || u == null || !Store.CheckPassword(u, s.Decrypt(r.Q("password")))) return Req.Json(NotSignedIn);
            return Req.Json(s.UserView(u));
        });

        On("POST", "App/AuthenticationSocialNetworks", r =>
        {
            var email = s.Decrypt(r.P("email"));
            var provider = r.P("provider");
            if (s.Decrypt(r.P("businessId")) != s.BusinessId || !Store.IsEmail(email) || string.IsNullOrEmpty(r.P("accessToken")) || provider is not ("google" or "facebook"))
                return Req.Json(NotSignedIn);
            var u = s.UserByEmail(email) ?? NewAccount(s, email);
            if (!u.Providers.Contains(provider)) u.Providers.Add(provider);
            if (string.IsNullOrEmpty(u.UserName) && !string.IsNullOrEmpty(r.P("userName"))) { u.UserName = r.P("userName"); u.LastName = r.P("lastName"); }
            return Req.Json(s.UserView(u));
        });

        On("POST", "App/CreateAccount", r =>
        {
            var email = s.Decrypt(r.Q("email"));
            var password = s.Decrypt(r.Q("password"));
            if (s.Decrypt(r.Q("businessId")) != s.BusinessId || !Store.IsEmail(email) || string.IsNullOrEmpty(password)) return Req.Json(NotSignedIn);
            if (s.UserByEmail(email) != null) return Req.Json(new { Email = email, IsAuthenticated = true, Exists = true });
            var u = NewAccount(s, email);
            u.UserName = s.Decrypt(r.Q("userName"));
            u.LastName = s.Decrypt(r.Q("lastName"));
            u.PhoneNumber = s.Decrypt(r.Q("phoneNumber")) ?? "";
            Store.SetPassword(u, password);
            u.Providers.Add("store");
            return Req.Json(s.UserView(u));
        });

        On("POST", "App/UpdateAccount", r =>
        {
            var u = s.UserById(r.Q("userId"));
            if (u == null) return Req.Fail(404, "Unknown user");
            if (r.TokenUser != u.Id) return Req.Fail(401, "Sign in first");
            if (!Store.CheckPassword(u, s.Decrypt(r.Q("currentPassord")))) return Req.Fail(409, "Wrong current password");
            string newPassword = null;
            if (r.Q("password") != "" && string.IsNullOrEmpty(newPassword = s.Decrypt(r.Q("password")))) return Req.Fail(400, "Bad new password");
            u.UserName = s.Decrypt(r.Q("userName")) ?? u.UserName;
            u.LastName = s.Decrypt(r.Q("lastName")) ?? u.LastName;
            u.PhoneNumber = s.Decrypt(r.Q("phoneNumber")) ?? u.PhoneNumber;
            if (newPassword != null) Store.SetPassword(u, newPassword);
            return Req.Ok();
        });

        On("POST", "App/ForgotPassword", r =>
        {
            var d = Dict(r.Q("json"));
            if (d == null || s.Decrypt(d.GetValueOrDefault("businessId")) != s.BusinessId) return Req.Fail(400, "Bad request");
            bool en = d.GetValueOrDefault("lng") == "en";
            var u = s.UserByEmail(s.Decrypt(d.GetValueOrDefault("email")));
            if (u == null) return Req.Json(en ? "There is no account with that e-mail." : "No hay ninguna cuenta con ese correo.");
            u.ResetCode = Guid.NewGuid().ToString("N");
            var url = s.Decrypt(d.GetValueOrDefault("BusinessURL")) ?? "{0}";
            s.Mail(u.Email, (s.Decrypt(d.GetValueOrDefault("businessName")) ?? "") + ": password reset", url.Replace("{0}", u.ResetCode));
            return Req.Json(en ? "We have sent you an e-mail to reset your password." : "Te enviamos un correo para restablecer tu contraseña.");
        });

        On("POST", "User/InsertSession", r =>
        {
            if (string.IsNullOrEmpty(r.A(0))) return Req.Fail(400, "No session id");
            s.Sessions[r.A(0)] = (r.A(1), r.A(2), r.A(3));
            return Req.Ok();
        });

        On("POST", "User/UpdateSession", r =>
        {
            var id = r.A(1) ?? "";
            if (!s.Sessions.TryGetValue(id, out var session)) return Req.Fail(404, "Unknown session");
            s.Sessions[id] = (session.BusinessId, session.Date, r.A(0));
            return Req.Ok();
        });

        // ---- addresses
        On("POST", "InsertAddressList", r =>
        {
            var u = s.UserById(r.A(1));
            var d = Dict(r.A(0));
            if (u == null) return Req.Fail(404, "Unknown user");
            if (d == null) return Req.Fail(400, "Bad address");
            var id = d.GetValueOrDefault("AddressId");
            Address a;
            if (string.IsNullOrWhiteSpace(id)) u.Addresses.Add(a = new Address { AddressId = s.NewId("AD") });
            else if ((a = u.Addresses.FirstOrDefault(x => x.AddressId == id)) == null) return Req.Fail(404, "Unknown address");
            a.AddresstypeType = d.GetValueOrDefault("AddressType") ?? "-";
            a.FirstName = d.GetValueOrDefault("UserName");
            a.LastName = d.GetValueOrDefault("LastName");
            a.CompanyName = d.GetValueOrDefault("CompanyName");
            a.AddressLine1 = d.GetValueOrDefault("AddressLine1");
            a.AddressLine2 = d.GetValueOrDefault("AddressLine2");
            a.EmailAddress = d.GetValueOrDefault("Email");
            a.Country = d.GetValueOrDefault("Country");
            a.StateDepartment = d.GetValueOrDefault("Department");
            a.TownCity = d.GetValueOrDefault("City");
            a.PostcodeZip = d.GetValueOrDefault("ZipCode");
            a.Phone = d.GetValueOrDefault("Phone");
            return Req.Ok();
        });

        On("POST", "DeleteAddressList", r =>
        {
            var u = s.Seed.Users.FirstOrDefault(x => x.Addresses.Any(a => a.AddressId == r.Q("AddressId")));
            if (u == null) return Req.Fail(404, "Unknown address");
            u.Addresses.RemoveAll(a => a.AddressId == r.Q("AddressId"));
            return Req.Ok();
        });

        On("GET", "GetAddressList/{userId}/{bid}", r => Req.Json(s.UserById(r.R("userId"))?.Addresses ?? new List<Address>()));

        // ---- the user's orders
        On("GET", "getorderuser/{userId}/{bid}", r => Req.Json(s.Orders.Where(o => o.UserId == r.R("userId") && o.Status != "Cart")
            .OrderByDescending(o => o.LastModified).Select(s.OrderView).ToList()));

        On("GET", "getorderdetail/{orderId}", r =>
        {
            var o = s.Order(r.R("orderId"));
            return o == null ? Req.Fail(404, "Unknown order") : Req.Json(s.LinesView(o, o.Lng));
        });

        // ---- wish list
        On("GET", "Whishlist/{userId}/{bid}/{lng}", r =>
        {
            var u = s.UserById(r.R("userId"));
            if (u == null) return Req.Json(new List<object>());
            u.Lng = r.R("lng");
            return Req.Json(u.WishList.Select(s.Product).Where(p => p != null && p.Active).Select(p => s.ProductView(p, u.Lng, false)).ToList());
        });

        On("POST", "Catalog/InsertWish", r =>
        {
            var p = s.Product(r.A(0));
            var u = s.UserById(r.A(1));
            if (p == null || u == null) return Req.Fail(404, "Unknown product or user");
            if (u.WishList.Contains(p.ProductCode)) return Req.Fail(409, "Already in the wish list");
            u.WishList.Add(p.ProductCode);
            return Req.Ok();
        });

        On("POST", "Catalog/deleteWish", r =>
        {
            var u = s.UserById(r.A(1));
            var p = s.Product(r.A(0));
            bool en = u?.Lng == "en";
            if (u == null || p == null || !u.WishList.Remove(p.ProductCode))
                return Results.Text(en ? "The product is not in your wish list." : "El producto no está en tu lista de deseos.", "text/plain", null, 404);
            return Results.Text(en ? "Removed from your wish list." : "Eliminado de tu lista de deseos.", "text/plain");
        });

        // ---- gift cards
        On("GET", "GetGiftCard/{bid}", r => Req.Json(s.Seed.GiftCards.Where(c => !c.GiftCardDeleted).Select(s.GiftCardView).ToList()));

        On("GET", "GetGiftCardById/{id}/{bid}", r =>
        {
            var c = s.Seed.GiftCards.FirstOrDefault(x => x.GiftCardId == r.R("id") && !x.GiftCardDeleted);
            return c == null ? Req.Fail(404, "Unknown gift card") : Req.Json(s.GiftCardView(c));
        });

        On("POST", "InsertGiftCard", r =>
        {
            var c = s.Seed.GiftCards.FirstOrDefault(x => x.GiftCardId == r.A(3) && x.GiftCardActive && !x.GiftCardDeleted && x.GiftCardStartDate <= DateTime.Now && DateTime.Now <= x.GiftCardEndDate);
            var amount = Store.Dec(r.A(4));
            if (c == null) return Req.Fail(404, "Unknown gift card");
            if (!c.Amounts.Contains(amount)) return Req.Fail(400, "That amount is not offered");
            var cart = s.Cart(r.A(0), r.A(1), true);
            if (cart == null) return Req.Fail(400, "No cart cookie");
            cart.Gifts.Add(new GiftLine { Id = s.NewId("GD"), GiftCardId = c.GiftCardId, Amount = amount, Created = DateTime.Now, LastModified = DateTime.Now });
            s.Touch(cart);
            return Req.Json(cart.OrderId);
        });

        On("POST", "DeleteItemGift", r =>
        {
            var cart = s.Orders.FirstOrDefault(o => o.Status == "Cart" && o.Gifts.Any(g => g.Id == r.A(0)));
            if (cart == null) return Req.Fail(404, "Unknown line");
            cart.Gifts.RemoveAll(g => g.Id == r.A(0));
            s.Touch(cart);
            return Req.Ok();
        });

        On("GET", "GetOrderDetailGiftCard/{orderId}/{bid}/{lng}", r =>
        {
            var o = s.Order(r.R("orderId"));
            return o == null ? Req.Fail(404, "Unknown order") : Req.Json(s.GiftLinesView(o));
        });

        // ---- business
        On("GET", "GetBusiness/{bid}", r =>
        {
            var b = s.Seed.Business.DeepClone().AsObject();
            b["POSUrl"] = baseUrl() + "gateway/transact.php";
            return Req.Json(b);
        });

        On("GET", "GetBusinessLanguages/{bid}", r => Req.Json(s.Seed.Languages.Select(l => new { s.BusinessId, LanguageId = l }).ToList()));

        // ---- catalogs
        On("POST", "App/Catalogs", r => r.Q("businessId") != s.BusinessId ? Req.Fail(404, "Unknown business")
            : Req.Json(s.Seed.Catalogs.Select(c => c.CatalogCode).ToList()));

        On("POST", "App/Categories", r => r.Q("businessId") != s.BusinessId ? Req.Fail(404, "Unknown business")
            : Req.Json(s.Seed.Catalogs.SelectMany(cat => cat.Categories.OrderBy(c => c.SortOrder).Select(c => s.CategoryView(cat, c, r.Q("lng"), 10))).ToList()));

        On("GET", "CatalogWithPagination/{catalog}/{category}/{bid}/{lng}/filters/{brands}/Price/{from}/{to}/{rating}/pagination/{page}/{size}", r =>
        {
            var cat = s.Catalog(r.R("catalog"));
            if (cat == null) return Req.Fail(404, "Unknown catalog");
            string lng = r.R("lng"), code = r.R("category");
            int size = Math.Max(1, int.TryParse(r.R("size"), out var z) ? z : 10), page = Math.Max(1, int.TryParse(r.R("page"), out var n) ? n : 1);
            var root = code == "''" || code == "" || code.Equals(cat.CatalogCode, StringComparison.OrdinalIgnoreCase);
            var category = cat.Categories.FirstOrDefault(c => c.CategoryCode.Equals(code, StringComparison.OrdinalIgnoreCase));
            if (!root && category == null) return Req.Fail(404, "Unknown category");
            var scope = root ? cat.Categories.Select(c => c.CategoryCode).ToHashSet(StringComparer.OrdinalIgnoreCase) : s.Subtree(cat, category.CategoryCode);
            var inScope = s.InCategories(scope).ToList();
            List<string> brands;
            try { brands = JsonSerializer.Deserialize<List<string>>(r.R("brands")) ?? new(); } catch (JsonException) { brands = new(); }
            decimal from = Store.Dec(r.R("from")), to = Store.Dec(r.R("to")), rating = Store.Dec(r.R("rating"));
            var hits = inScope.Where(p => brands.Count == 0 || brands.Contains(p.Brand, StringComparer.OrdinalIgnoreCase))
                .Where(p => { var price = p.WithDiscount ? p.DiscountValue : s.ComboPrice(p); return price >= from && (to <= 0 || price <= to); })
                .Where(p => Store.Rating(p) >= rating).ToList();
            var title = root ? cat.CatalogCode : Store.Tr(category.En, lng, "CategoryName", category.CategoryName);
            return Req.Json(new
            {
                Categories = cat.Categories.OrderBy(c => c.SortOrder).Select(c => s.CategoryView(cat, c, lng, size)).ToList(),
                Brands = inScope.Select(p => p.Brand).Where(b => b != "").Distinct().OrderBy(b => b).ToList(),
                MostViews = inScope.OrderByDescending(p => p.ViewsCount).Take(4).Select(p => s.InCatalogView(p, lng)).ToList(),
                Products = hits.Skip((page - 1) * size).Take(size).Select(p => s.InCatalogView(p, lng)).ToList(),
                metaDescription = root ? title : Store.Tr(category.En, lng, "CategoryDescription", category.CategoryDescription),
                metaKeywords = title,
                SelectedCategory = root ? cat.CatalogCode : category.CategoryCode,
                TotalPages = (hits.Count + size - 1) / size
            });
        });

        // ---- products
        On("GET", "Product/{code}/{bid}/{lng}", r =>
        {
            var p = s.Product(r.R("code"));
            if (p == null || !p.Active) return Req.Fail(404, "Unknown product");
            p.ViewsCount++;
            return Req.Json(s.ProductView(p, r.R("lng")));
        });

        List<object> Views(IEnumerable<Product> list, string lng) => list.Select(p => s.ProductView(p, lng, false)).ToList();
        IEnumerable<Product> Kind(string kind) => kind switch
        {
            "MOSTVIEWED" or "0" => s.Active().OrderByDescending(p => p.ViewsCount),
            "NEW" or "1" => s.Active().OrderByDescending(p => p.CreationDate),
            "FEATURED" or "2" => s.Active().Where(p => p.ShowInFeatured),
            _ => null
        };

        // The client always sends ".../0/1" after the kind; all products of the kind come back.
        On("GET", "App/Products/{bid}/{lng}/{kind}/{a}/{b}", r =>
        {
            var list = Kind(r.R("kind"));
            return list == null ? Req.Fail(404, "Unknown list") : Req.Json(Views(list, r.R("lng")));
        });

        On("GET", "Products/GetCarouselProducts/{bid}/{lng}/{groups}", r =>
        {
            var result = new Dictionary<string, List<object>>();
            foreach (var group in r.R("groups").Split('|'))
            {
                var parts = group.Split(':');
                var list = Kind(parts[0]);
                if (list != null) result[parts[0]] = Views(list.Take(parts.Length > 1 && int.TryParse(parts[1], out var n) ? n : 12), r.R("lng"));
            }
            return Req.Json(result);
        });

        IResult Search(Req r, string keywords, int size, string pageText)
        {
            var lng = r.R("lng");
            var words = (keywords ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var compare = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;
            var hits = s.Active(true).Where(p =>
            {
                var text = string.Join(" ", Store.Tr(p.En, lng, "ProductName", p.ProductName), p.Model, p.Brand, Store.Tr(p.En, lng, "Tags", p.Tags), p.ProductName);
                return words.Length > 0 && words.All(w => compare.IndexOf(text, w, System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreNonSpace) >= 0);
            });
            int page = Math.Max(1, int.TryParse(pageText, out var n) ? n : 1);
            return Req.Json(Views(hits.Skip((page - 1) * size).Take(size), lng));
        }

        On("GET", "Search/SearchProducts/{bid}/{keywords}/{lng}/{page}", r => Search(r, r.R("keywords"), 20, r.R("page")));
        // The client sends "false" before the page size; it changes nothing. Its keywords come form-encoded ('+' for a space).
        On("GET", "Search/SearchProducts/{bid}/{keywords}/{lng}/{flag}/{size}/{page}", r =>
            Search(r, r.R("keywords")?.Replace('+', ' '), Math.Max(1, int.TryParse(r.R("size"), out var n) ? n : 8), r.R("page")));

        On("GET", "App/Products/Offer/{bid}/{lng}", r => Req.Json(Views(s.Active().Where(p => p.WithDiscount), r.R("lng"))));

        On("GET", "App/Products/Random/{bid}/{lng}/{count}", r =>
            Req.Json(Views(s.Active().OrderBy(_ => Random.Shared.Next()).Take(int.TryParse(r.R("count"), out var n) ? n : 5), r.R("lng"))));

        On("POST", "Product/Recommend", r =>
        {
            var u = s.UserById(r.A(0));
            var p = s.Product(r.A(2));
            if (u == null || p == null) return Req.Fail(404, "Unknown user or product");
            if (!Store.IsEmail(r.A(3))) return Req.Fail(400, "Bad e-mail");
            s.Mail(r.A(3), $"{u.UserName} {u.LastName}: {Store.Tr(p.En, r.A(4), "ProductName", p.ProductName)}", $"{Business("SiteURL")}/Product/Detail?Product={p.ProductCode}");
            return Req.Ok();
        });

        IResult Question(Req r, string from)
        {
            var p = s.Product(r.A(2));
            if (p == null) return Req.Fail(404, "Unknown product");
            if (string.IsNullOrWhiteSpace(r.A(3))) return Req.Fail(400, "No question");
            s.Questions.Add((p.ProductCode, from, r.A(3)));
            s.Mail(Business("ContactMailToList"), $"{from}: {p.ProductName}", r.A(3));
            return Req.Ok();
        }

        On("POST", "Product/AskSellerQuestion", r => s.UserById(r.A(0)) is { } u ? Question(r, u.Email) : Req.Fail(404, "Unknown user"));
        On("POST", "Product/Quote", r => Store.IsEmail(r.A(0)) ? Question(r, r.A(0)) : Req.Fail(400, "Bad e-mail"));

        On("GET", "ProductCombos/{bid}/{lng}", r => Req.Json(s.Active(true).Where(p => p.IsCombo).Select(c => s.ComboView(c, r.R("lng"))).ToList()));

        // ---- cart
        On("POST", "InsertCartItem", r =>
        {
            var p = s.Product(r.A(3));
            if (p == null || !p.Active) return Req.Fail(404, "Unknown product");
            // A combo is known by its product, with or without the "COMBO" marker (product lists send every card alike).
            if (!int.TryParse(r.A(4), out var qty) || qty < 1) return Req.Fail(400, "Bad item");
            Dictionary<string, int> detail = null;
            if (p.IsCombo && p.ComboIsModifiable)
            {
                detail = string.IsNullOrEmpty(r.A(9)) ? p.ComboItems.ToDictionary(i => i.ProductFCCode, i => i.ComboDetailQuantity) : s.ParseComboDetail(p, r.A(9));
                if (detail == null) return Req.Fail(400, "Bad combo detail");
            }
            var cart = s.Cart(r.A(0), r.A(1), true);
            if (cart == null) return Req.Fail(400, "No cart cookie");
            var line = cart.Lines.FirstOrDefault(l => l.Code == p.ProductCode && SameDetail(l.Detail, detail));
            int total = (line?.Qty ?? 0) + qty;
            if (!s.InStock(p) || total > p.Quantity) return Req.Fail(409, "Out of stock");
            if (line == null) cart.Lines.Add(line = new Line { Id = s.NewId("L"), Code = p.ProductCode, Detail = detail, Created = DateTime.Now });
            line.Qty = total;
            s.Price(line);
            cart.Lng = r.A(5) ?? cart.Lng;
            s.Touch(cart);
            return Req.Json(cart.OrderId);
        });

        On("POST", "App/orderheader", r =>
        {
            if (r.Q("BID") != s.BusinessId) return Req.Fail(404, "Unknown business");
            var who = s.Decrypt(r.Q("UserId"));
            if (who == null) return Req.Fail(400, "Bad user");
            var cart = s.Cart(who, r.Q("OrderId"), false);
            return Req.Json(s.OrderView(cart ?? new Order { OrderId = "", LastModified = DateTime.Now }));
        });

        On("GET", "getorderdetail/{orderId}/{bid}/{lng}", r =>
        {
            var o = s.Order(r.R("orderId"));
            return o == null ? Req.Fail(404, "Unknown order") : Req.Json(s.LinesView(o, r.R("lng")));
        });

        On("GET", "Orders/GetItemCount/{email}/{bid}/{cookie}", r =>
        {
            var cart = s.Cart(r.R("email"), r.R("cookie"), false);
            return Req.Json(cart == null ? 0 : cart.Lines.Sum(l => l.Qty) + cart.Gifts.Count);
        });

        On("GET", "getorderpaymentonline/{cookie}/{email}/{bid}", r =>
        {
            var who = r.R("email");
            var o = s.Orders.Where(x => x.Kind == "ONLINEPAYMENT" && x.AwaitingPayment
                    && (Store.IsAnonymous(who) ? Store.IsAnonymous(x.Email) : string.Equals(x.Email, who, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(x => x.Created).FirstOrDefault();
            return o == null ? Req.Fail(404, "No pending payment") : Req.Json(s.OrderView(o));
        });

        Order OpenCart(string orderId) => s.Orders.FirstOrDefault(o => o.OrderId == orderId && o.Status == "Cart");

        On("POST", "InsertCoupon", r =>
        {
            var o = OpenCart(r.A(0));
            var c = s.Seed.Coupons.FirstOrDefault(x => x.Active && string.Equals(x.CouponId, r.A(2), StringComparison.OrdinalIgnoreCase));
            if (o == null || c == null) return Req.Fail(404, "Unknown cart or coupon");
            if (o.Lines.Sum(l => (l.Unit - l.UnitDiscount) * l.Qty) < c.MinAmount) return Req.Fail(409, "The cart does not reach the coupon's minimum");
            o.CouponId = c.CouponId;
            s.Touch(o);
            return Req.Ok();
        });

        On("POST", "DeleteCoupon", r =>
        {
            var o = OpenCart(r.A(0));
            if (o?.CouponId == null) return Req.Fail(404, "No coupon on that cart");
            o.CouponId = null;
            s.Touch(o);
            return Req.Ok();
        });

        On("POST", "DeleteItem", r =>
        {
            var o = s.Orders.FirstOrDefault(x => x.Status == "Cart" && (x.Lines.Any(l => l.Id == r.A(0)) || x.Gifts.Any(g => g.Id == r.A(0))));
            if (o == null) return Req.Fail(404, "Unknown line");
            o.Lines.RemoveAll(l => l.Id == r.A(0));
            o.Gifts.RemoveAll(g => g.Id == r.A(0));
            s.Touch(o);
            return Req.Ok();
        });

        On("POST", "UpdateCartItem", r =>
        {
            var o = s.Orders.FirstOrDefault(x => x.Status == "Cart" && x.Lines.Any(l => l.Id == r.A(0)));
            if (o == null) return Req.Fail(404, "Unknown line");
            if (!int.TryParse(r.A(1), out var qty) || qty < 1) return Req.Fail(400, "Bad quantity");
            var line = o.Lines.First(l => l.Id == r.A(0));
            if (qty > s.Product(line.Code).Quantity) return Req.Fail(409, "Out of stock");
            line.Qty = qty;
            s.Price(line);
            s.Touch(o);
            return Req.Ok();
        });

        On("POST", "MergeCartItem", r =>
        {
            var u = Store.IsAnonymous(r.A(0)) ? null : s.UserByEmail(r.A(0));
            if (u == null) return Req.Fail(400, "Sign in first");
            var anonymous = s.Orders.FirstOrDefault(o => o.Status == "Cart" && o.UserId == null && o.CartCookie == r.A(1));
            var mine = s.Orders.FirstOrDefault(o => o.Status == "Cart" && o.UserId == u.Id);
            if (anonymous != null && mine == null) { anonymous.UserId = u.Id; anonymous.Email = u.Email; }
            else if (anonymous != null)
            {
                foreach (var l in anonymous.Lines)
                {
                    var same = mine.Lines.FirstOrDefault(x => x.Code == l.Code && SameDetail(x.Detail, l.Detail));
                    if (same == null) mine.Lines.Add(l); else same.Qty += l.Qty;
                }
                mine.Gifts.AddRange(anonymous.Gifts);
                mine.CouponId ??= anonymous.CouponId;
                s.Orders.Remove(anonymous);
                s.Touch(mine);
            }
            return Req.Ok();
        });

        On("POST", "UpdateComboItem", r =>
        {
            var line = OpenCart(r.A(0))?.Lines.FirstOrDefault(l => string.Equals(l.Code, r.A(1), StringComparison.OrdinalIgnoreCase));
            if (line == null) return Req.Fail(404, "Unknown combo line");
            var p = s.Product(line.Code);
            var detail = p.ComboIsModifiable ? s.ParseComboDetail(p, r.A(4)) : null;
            if (detail == null) return Req.Fail(400, "Bad combo detail");
            line.Detail = detail;
            s.Price(line);
            s.Touch(s.Order(r.A(0)));
            return Req.Ok();
        });

        // ---- mail list, comments, menu, notification tokens
        On("GET", "GetMailListSubscriber/{bid}", r => Req.Json(s.Seed.MailList));

        On("POST", "InsertSubscriber", r =>
        {
            if (r.A(3) != s.Seed.MailList.MailListId) return Req.Fail(404, "Unknown mail list");
            if (!Store.IsEmail(r.A(1))) return Req.Fail(400, "Bad e-mail");
            if (s.Seed.Subscribers.Any(x => string.Equals(x.Email, r.A(1), StringComparison.OrdinalIgnoreCase))) return Req.Fail(409, "Already subscribed");
            s.Seed.Subscribers.Add(new Subscriber { Name = r.A(0), Email = r.A(1), Lng = r.A(2) });
            return Req.Ok();
        });

        On("POST", "Comment/Add", r =>
        {
            var u = s.UserById(r.A(0));
            var p = s.Product(r.A(4));
            var points = Store.Dec(r.A(6));
            if (u == null) return Req.Fail(403, "Sign in first");
            if (p == null) return Req.Fail(404, "Unknown product");
            if (points < 0 || points > 5 || string.IsNullOrWhiteSpace(r.A(3))) return Req.Fail(400, "Bad comment");
            p.Comments.Add(new Review { NickName = string.IsNullOrWhiteSpace(r.A(1)) ? u.UserName : r.A(1), Resume = r.A(2), Comment = r.A(3), Points = points, Date = DateTime.Now });
            return Req.Ok();
        });

        On("GET", "Menu/GetMenu/{bid}/{lng}", r => Req.Json(s.Seed.Catalogs.SelectMany(cat => cat.Categories.Select(c => new
        {
            MenuItemId = c.CategoryCode, PageId = (string)null, SortOrder = (int?)c.SortOrder, ParentId = c.ParentCategory,
            Url = $"{Business("SiteURL")}/Catalog/{cat.CatalogCode}/{c.CategoryCode}", CategoryId = c.CategoryCode,
            Title = Store.Tr(c.En, r.R("lng"), "CategoryName", c.CategoryName)
        })).ToList()));

        On("POST", "Notification/SaveToken", r =>
        {
            var device = string.IsNullOrEmpty(r.P("DeviceId")) ? r.P("deviceToken") : r.P("DeviceId");
            if (string.IsNullOrEmpty(device)) return Req.Fail(400, "No device");
            s.DeviceTokens[device] = (r.P("UserId"), r.P("deviceToken"), r.P("platfom"), r.P("cultureName"));
            return Req.Json("Saved");
        });

        On("POST", "Notification/RemoveToken", r =>
        {
            var device = string.IsNullOrEmpty(r.P("DeviceId")) ? r.P("deviceToken") : r.P("DeviceId");
            return device != null && s.DeviceTokens.Remove(device) ? Req.Json("Removed") : Req.Fail(404, "NotFound");
        });

        // ---- checkout
        // Cash orders are placed as PENDING; card ones are PENDING too, awaiting their payment; PayPal ones await theirs
        // as the cart still (the app has no call for a PayPal payment the user cancelled, and tries again).
        IResult Place(Req r, bool awaitingPayment, string method)
        {
            var o = s.Order(r.A(1));
            if (o == null) return Req.Fail(404, "Unknown order");
            if (o.Status != "Cart") return Req.Fail(409, "The order is no longer open");
            if (o.Lines.Count == 0 && o.Gifts.Count == 0) return Req.Fail(409, "The cart is empty");
            if (!ReadData(o, r.A(0))) return Req.Fail(400, "Bad order data");
            if (!awaitingPayment && !s.TakeStock(o, false)) return Req.Fail(409, "Out of stock");
            o.ShippingAmount = Store.Dec(r.A(2));
            if (!Store.IsAnonymous(r.A(3))) o.Email = r.A(3);
            o.Ip = r.A(4);
            o.ClientTotal = Store.Dec(r.A(5));
            o.Status = method == "PAYPAL" ? "Cart" : "PENDING";
            o.AwaitingPayment = awaitingPayment;
            o.PaymentMethod = method;
            s.Touch(o);
            if (!awaitingPayment) Confirm(o);
            return Req.Ok();
        }

        On("POST", "InsertShippingOrder", r => Place(r, false, "CASH"));
        On("POST", "InsertOrder", r => Place(r, true, "CARD"));
        On("POST", "Paypal/ReadyToCheckoutPaypal", r => Place(r, true, "PAYPAL"));

        On("POST", "InsertOrderPayment", r =>
        {
            var amount = Store.Dec(r.A(3));
            if (amount <= 0) return Req.Fail(400, "Bad amount");
            var o = new Order
            {
                OrderId = s.NewId("TD"), Kind = "ONLINEPAYMENT", Status = "PENDING", AwaitingPayment = true, PaymentMethod = "CARD", UserId = s.UserById(r.A(4))?.Id,
                Email = r.A(1), Ip = r.A(2), OnlineAmount = amount, ClientTotal = amount, Created = DateTime.Now, LastModified = DateTime.Now
            };
            if (!ReadData(o, r.A(0))) return Req.Fail(400, "Bad order data");
            s.Orders.Add(o);
            return Req.Ok();
        });

        Order Pending(string orderId) => s.Orders.FirstOrDefault(o => o.OrderId == orderId && o.AwaitingPayment);

        On("POST", "App/InsertConvertToOrderpayment", r =>
        {
            var o = Pending(r.A(11));
            if (o == null) return Req.Fail(404, "No pending payment");
            if (!Approved(o, r.A(5), r.A(9))) return Req.Fail(402, "The payment was not approved");
            o.Status = "PAID";
            o.AwaitingPayment = false;
            o.AuthCode = r.A(9);
            s.Touch(o);
            Confirm(o);
            return Req.Ok();
        });

        On("POST", "App/ConvertToOrder", r =>
        {
            var o = Pending(r.A(0));
            if (o == null) return Req.Fail(404, "No pending payment");
            if (!Approved(o, r.A(4), r.A(8))) return Req.Fail(402, "The payment was not approved");
            if (!ReadData(o, r.A(1))) return Req.Fail(400, "Bad order data");
            if (!s.SpendWalletAndPoints(o, false)) return Req.Fail(409, "Bad wallet or points");
            o.AuthCode = r.A(8);
            return Paid(o, r.A(9));
        });

        On("POST", "Paypal/ConvertToOrder", r =>
        {
            var o = Pending(r.A(0));
            if (o == null) return Req.Fail(404, "No pending payment");
            // The payment PayPal approved (a test's own call makes one), paid by the payer the app read from PayPal.
            if (!s.PayPalPayments.TryGetValue(r.A(2) ?? "", out var payer) || payer != r.A(3)) return Req.Fail(402, "No approved PayPal payment by that payer");
            if (!ReadData(o, r.A(5))) return Req.Fail(400, "Bad order data");
            var u = s.UserById(o.UserId);
            decimal rest = Math.Max(0, s.Totals(o).Total - Store.Dec(r.A(1))), wallet = 0;
            int points = 0;
            if (u != null && r.A(6) != "WALLETISNOTCHECKED" && r.A(6) != u.WalletId) return Req.Fail(409, "Unknown wallet");
            if (u != null && r.A(6) != "WALLETISNOTCHECKED") wallet = Math.Min(u.WalletBalance, rest);
            if (u != null && r.A(7) == "True") points = Math.Min(u.Points, (int)Math.Ceiling((rest - wallet) / s.Seed.Points.Convertion));
            s.Spend(o, u, wallet, points);
            o.AuthCode = r.A(2);
            s.PayPalPayments.Remove(r.A(2));
            return Paid(o, r.A(4));
        });

        On("POST", "ConvertOrderWallet", r =>
        {
            var o = s.Order(r.A(1));
            if (o == null) return Req.Fail(404, "Unknown order");
            if ((o.Status != "Cart" && !o.AwaitingPayment) || (o.Lines.Count == 0 && o.Gifts.Count == 0)) return Req.Fail(409, "The order is not open");
            if (!ReadData(o, r.A(0))) return Req.Fail(400, "Bad order data");
            var shipping = o.ShippingAmount;
            o.ShippingAmount = Store.Dec(r.A(4));
            if (!s.SpendWalletAndPoints(o, true)) { o.ShippingAmount = shipping; return Req.Fail(409, "Wallet and points do not cover the order"); }
            o.PaymentMethod = "WALLET";
            o.Ip = r.A(3);
            return Paid(o, r.A(6));
        });

        // A declined card sends the order back to be the cart (unless another cart was opened meanwhile).
        On("POST", "App/SendEmailFailTransaction", r =>
        {
            var o = Pending(r.A(0));
            if (o == null) return Req.Fail(404, "No pending payment");
            ReadData(o, r.A(1));
            s.Mail(Business("CheckoutFailMailToList"), $"Pago rechazado: pedido {o.OrderId}", r.A(6));
            bool otherCart = s.Orders.Any(x => x != o && x.Status == "Cart" && (o.UserId != null ? x.UserId == o.UserId : x.UserId == null && x.CartCookie == o.CartCookie));
            o.Status = otherCart ? "CANCELLED" : "Cart";
            o.AwaitingPayment = false;
            s.Touch(o);
            return Req.Ok();
        });

        On("POST", "App/SenEmailFailTransactionOnlinePayment", r =>
        {
            var o = Pending(r.A(0));
            if (o == null) return Req.Fail(404, "No pending payment");
            s.Mail(Business("CheckoutFailMailToList"), $"Pago en línea rechazado: {o.OrderId}", r.A(7));
            o.Status = "CANCELLED";
            o.AwaitingPayment = false;
            s.Touch(o);
            return Req.Ok();
        });

        // ---- points, wallet, referral
        On("GET", "GetPoint/{bid}", r => Req.Json(new { s.BusinessId, s.Seed.Points.Convertion, s.Seed.Points.PointsPerAmount }));

        On("GET", "GetpointLog/{userId}/{bid}", r => Req.Json(s.UserById(r.R("userId")) is { } u
            ? u.PointsLog.Select(l => (object)new { TransactionId = l.Id, UserId = u.Id, Points = (int)l.Amount, l.Description, l.Date }).ToList() : new List<object>()));

        On("GET", "GetPointsUser/{bid}/{userId}", r => s.UserById(r.R("userId")) is { } u
            ? Req.Json(new { Remaining = u.Points, s.Seed.Points.Convertion }) : Req.Fail(404, "Unknown user"));

        On("POST", "App/SetCodeRedeemUser", r =>
        {
            var u = s.UserById(r.A(1));
            var code = s.Decrypt(r.A(2));
            var redeem = s.Seed.RedeemCodes.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
            if (u == null || redeem == null) return Req.Fail(404, "Unknown user or code");
            if (redeem.Used) return Req.Fail(409, "Code already used");
            redeem.Used = true;
            u.WalletBalance += redeem.Amount;
            u.WalletLog.Add(new LogEntry { Id = s.NewId("WL"), Amount = redeem.Amount, Description = "Código " + redeem.Code, Date = DateTime.Now });
            return Req.Ok();
        });

        On("GET", "GetWalletUser/{userId}/{bid}", r => s.UserById(r.R("userId")) is { } u
            ? Req.Json(new { u.WalletId, s.BusinessId, Balance = u.WalletBalance }) : Req.Fail(404, "Unknown user"));

        On("GET", "GetwalletLog/{userId}/{bid}", r => Req.Json(s.UserById(r.R("userId")) is { } u
            ? u.WalletLog.Select(l => (object)new { WalletLogId = l.Id, u.WalletId, l.Amount, l.Description, l.Date }).ToList() : new List<object>()));

        On("GET", "referral/{bid}", r => Req.Json(s.Seed.Referral));

        // ---- routes and fares
        Route RouteOf(Req r) => s.Seed.Routes.FirstOrDefault(x => x.DestinationId == r.R("destination"));

        On("GET", "GetRoute/{bid}", r => Req.Json(s.Seed.Routes.Select(x => new { x.DestinationId, x.Country, x.Department, x.City }).ToList()));
        On("GET", "GetRouteByDestination/{destination}", r => RouteOf(r) is { } x ? Req.Json(x.Fares) : Req.Fail(404, "Unknown destination"));
        On("GET", "GetTypeRoute/{destination}", r => RouteOf(r) is { } x ? Req.Json(x.RouteType) : Req.Fail(404, "Unknown destination"));

        On("GET", "GetAmountTotalWeight/{codes}/{bid}/{lng}", r =>
        {
            List<string> codes;
            try { codes = JsonSerializer.Deserialize<List<string>>(r.R("codes")); } catch (JsonException) { return Req.Fail(400, "Bad list"); }
            return Req.Json(codes.Select(s.Product).Where(p => p != null).Sum(s.Weight));
        });
    }

    static Account NewAccount(Store s, string email)
    {
        var u = new Account { Id = Guid.NewGuid().ToString(), Email = email, WalletId = s.NewId("W"), PhoneNumber = "" };
        s.Seed.Users.Add(u);
        return u;
    }

    static bool SameDetail(Dictionary<string, int> a, Dictionary<string, int> b) =>
        a == null ? b == null : b != null && a.Count == b.Count && a.All(kv => b.TryGetValue(kv.Key, out var v) && v == kv.Value);
}

// Stand-in of the store's web API: the seed data, the in-memory state and the work behind the endpoints
// (keys, accounts, tokens, catalog views, carts, orders, wallet and points).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StoreApi;

/// <summary>
/// Holds the seed read from a JSON file and the state that changes while the program runs. The
/// constructor can hand the parsed JSON to an edit callback before deserializing it into Seed. It
/// then indexes products by code, replaces each user's plain password with a PBKDF2 salt and hash,
/// starts the wallet and points logs, and gathers file-like strings as S3 keys. Carts are orders
/// with status "Cart" that Cart finds or creates. Price fills each line's unit, discount and tax,
/// Totals adds lines, gift lines, coupon and shipping, and TakeStock and SpendWalletAndPoints take
/// stock, wallet and points when an order goes through. Ids of every prefix come from one shared
/// counter.
/// </summary>
class Category { public string CategoryCode, CategoryName, CategoryDescription, ParentCategory, ImageFileName; public int SortOrder; public Dictionary<string, string> En; }
class Catalog { public string CatalogCode; public List<Category> Categories = new(); }
class Image { public string ResourceLink; public bool Featured; }
class Review { public string Resume, NickName, Comment; public DateTime Date; public decimal Points; }
class VariantField { public string CustomName, CustomValue, Color, CustomNameEn, CustomValueEn; }
class ComboItem { public string ProductFCCode; public int ComboDetailQuantity, AllowedAmountForCombo; }
class Product
{
    public string ProductCode, ProductName, ProductDescription, ProductType = "PRODUCT", Brand = "", Model = "", Color = "", Tags = "",
        UnitMeasureSize, UnitMeasureWeight, productGuide, VariantGroup, ComboParent;
    public decimal Price, DiscountValue, GiftWrapPrice, GrossWeight, NetWeight, Height, Length, Width;
    public int Quantity, ViewsCount, SortOrder;
    public bool WithDiscount, Active = true, CollectTax, GiftOptions, ShowInFeatured, ComboIsModifiable;
    public DateTime CreationDate;
    public List<string> Categories = new(), Related = new();
    public List<Image> Images = new();
    public List<Review> Comments = new();
    public List<VariantField> Variant = new();
    public List<ComboItem> ComboItems = new();
    public Dictionary<string, string> En;
    public bool IsCombo => ProductType == "COMBO";
}
class GiftCard
{
    public string GiftCardId, GiftCardName, GiftCardFilename;
    public int GiftCardValidDays;
    public bool GiftCardActive, GiftCardDeleted;
    public DateTime GiftCardCreatedDate, GiftCardStartDate, GiftCardEndDate;
    public List<decimal> Amounts = new();
}
class Coupon { public string CouponId, Type; public decimal Value, MinAmount; public bool Active = true; }
class Fare { public string FareId, RouteId, FareDeliveryOption; public decimal FareRate, FareAmount; public bool IsDeleted; }
class Route { public string DestinationId, Country, Department, City, RouteType; public List<Fare> Fares = new(); }
class MailList { public string MailListId, BusinessId, MailListName, Where, TypeList; public bool Deleted; }
class Subscriber { public string Name, Email, Lng; }
class Referral { public string TypeDiscount, TypeRedemption; public decimal Amount; }
class PointsSetting { public decimal Convertion, PointsPerAmount; }
class RedeemCode { public string Code; public decimal Amount; public bool Used; }
class GeoRange
{
    public string From, To, country_code, country_name, region_code, region_name, city, zip_code, time_zone;
    public double latitude, longitude;
    public int metro_code;
}
class Address { public string AddressId, AddresstypeType, FirstName, LastName, CompanyName, AddressLine1, AddressLine2, EmailAddress, Phone, Country, StateDepartment, TownCity, PostcodeZip, DeliveryNote; }
class LogEntry { public string Id, Description; public decimal Amount; public DateTime Date; }
class Account
{
    public string Id, Email, Password, UserName, LastName, PhoneNumber, WalletId, ResetCode, Lng = "es";
    public decimal WalletBalance;
    public int Points;
    public List<string> Providers = new(), WishList = new();
    public List<Address> Addresses = new();
    public List<LogEntry> WalletLog = new(), PointsLog = new();
    public byte[] Salt, Hash;
}
class Seed
{
    public JsonObject Business;
    public List<string> Languages = new();
    public double TokenLifetimeMinutes = 120;
    public List<Catalog> Catalogs = new();
    public List<Product> Products = new();
    public List<GiftCard> GiftCards = new();
    public List<Coupon> Coupons = new();
    public List<Route> Routes = new();
    public MailList MailList;
    public List<Subscriber> Subscribers = new();
    public Referral Referral;
    public PointsSetting Points;
    public List<RedeemCode> RedeemCodes = new();
    public List<Account> Users = new();
    public List<Order> Orders = new();
    public List<GeoRange> GeoIp = new();
}
class Line { public string Id, Code; public int Qty; public Dictionary<string, int> Detail; public decimal Unit, UnitDiscount, UnitTax; public DateTime Created, LastModified; }
class GiftLine { public string Id, GiftCardId; public decimal Amount; public DateTime Created, LastModified; }
class Order
{
    // Status: "Cart" while it is the open cart, then PENDING, PAID, SHIPPED, DELIVERED or CANCELLED (resource keys of the app).
    public string OrderId, Status = "Cart", Kind = "CART", UserId, Email, CartCookie, CouponId, Ip, PaymentMethod, AuthCode, Lng = "es";
    public decimal ShippingAmount, OnlineAmount, WalletUsed, ClientTotal;
    public int PointsUsed;
    public bool AwaitingPayment;
    public Dictionary<string, string> Data = new();
    public List<Line> Lines = new();
    public List<GiftLine> Gifts = new();
    public DateTime Created, LastModified;
}
class Sale { public string OrderId, Amount, AuthCode, TransactionId; public bool Approved; }

class Store
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null, IncludeFields = true, PropertyNameCaseInsensitive = true, AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public readonly Seed Seed;
    public readonly string BusinessId;
    public readonly HashSet<string> S3Keys = new(StringComparer.Ordinal);
    public readonly RSA Rsa = RSA.Create(1024);
    readonly byte[] tokenKey = RandomNumberGenerator.GetBytes(32);
    public readonly Dictionary<string, Product> Products = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<Order> Orders = new();
    public readonly Dictionary<string, (string BusinessId, string Date, string User)> Sessions = new();
    public readonly Dictionary<string, (string UserId, string DeviceToken, string Platform, string Culture)> DeviceTokens = new();
    public readonly Dictionary<string, string> SnsEndpoints = new();
    public readonly List<Sale> Sales = new();
    public readonly List<(string ProductCode, string From, string Question)> Questions = new();
    public bool ApproveNext;
    public readonly Dictionary<string, (string Email, string First, string Last)> FacebookTokens = new();
    public readonly HashSet<string> PayPalTokens = new();
    public readonly Dictionary<string, string> PayPalPayments = new();
    public Action<string> Log = _ => { };
    int counter = 1000;

    public Store(string seedPath, Action<JsonNode> edit = null)
    {
        var text = File.ReadAllText(seedPath);
        if (edit != null)
        {
            var seed = JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            edit(seed);
            text = seed.ToJsonString();
        }
        Seed = JsonSerializer.Deserialize<Seed>(text, Json);
        BusinessId = (string)Seed.Business["BusinessId"];
        foreach (var p in Seed.Products) Products[p.ProductCode] = p;
        Orders.AddRange(Seed.Orders);
        foreach (var u in Seed.Users)
        {
            SetPassword(u, u.Password);
            u.Password = null;
            u.Providers.Add("store");
            u.WalletLog.Add(new LogEntry { Id = NewId("WL"), Amount = u.WalletBalance, Description = "Saldo inicial", Date = DateTime.Now });
            u.PointsLog.Add(new LogEntry { Id = NewId("PT"), Amount = u.Points, Description = "Puntos iniciales", Date = DateTime.Now });
        }
        CollectKeys(JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }));
    }

    // Every string of the seed that names a file (images, guides) is an S3 key the S3 route serves.
    void CollectKeys(JsonNode node)
    {
        if (node is JsonObject o) foreach (var kv in o) CollectKeys(kv.Value);
        else if (node is JsonArray a) foreach (var n in a) CollectKeys(n);
        else if (node is JsonValue v && v.TryGetValue(out string s) && !s.Contains(' ') && !s.Contains("://")
                 && (s.EndsWith(".png") || s.EndsWith(".jpg") || s.EndsWith(".pdf"))) S3Keys.Add(s);
    }

    public string NewId(string prefix) => prefix + (++counter);

    // ---- keys, passwords, tokens
    public string PublicKeyXml => Rsa.ToXmlString(false);

    public string Decrypt(string cipher)
    {
        try
        {
            var s = cipher.Trim().Replace('-', '+').Replace('_', '/').Replace(' ', '+').TrimEnd('=');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Rsa.Decrypt(Convert.FromBase64String(s), RSAEncryptionPadding.Pkcs1));
        }
        catch { return null; }
    }

    public static void SetPassword(Account u, string password)
    {
        u.Salt = RandomNumberGenerator.GetBytes(16);
        u.Hash = Rfc2898DeriveBytes.Pbkdf2(password, u.Salt, 10000, HashAlgorithmName.SHA256, 32);
    }

    public static bool CheckPassword(Account u, string password) =>
        u.Hash != null && password != null && CryptographicOperations.FixedTimeEquals(u.Hash, Rfc2898DeriveBytes.Pbkdf2(password, u.Salt, 10000, HashAlgorithmName.SHA256, 32));

    static string B64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    static byte[] FromB64Url(string s) { s = s.Replace('-', '+').Replace('_', '/'); return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=')); }

    public string MakeToken(Account u)
    {
        var now = DateTimeOffset.UtcNow;
        var head = B64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
        var body = B64Url(JsonSerializer.SerializeToUtf8Bytes(new { sub = u.Id, email = u.Email, iat = now.ToUnixTimeSeconds(), exp = now.AddMinutes(Seed.TokenLifetimeMinutes).ToUnixTimeSeconds() }));
        return head + "." + body + "." + B64Url(HMACSHA256.HashData(tokenKey, Encoding.ASCII.GetBytes(head + "." + body)));
    }

    // The user id the token was made for, or null when the token is forged, malformed or expired.
    public string TokenUser(string token)
    {
        try
        {
            var parts = token.Split('.');
            if (parts.Length != 3) return null;
            var sig = FromB64Url(parts[2]);
            if (!CryptographicOperations.FixedTimeEquals(sig, HMACSHA256.HashData(tokenKey, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1])))) return null;
            var payload = JsonDocument.Parse(FromB64Url(parts[1])).RootElement;
            if (payload.GetProperty("exp").GetInt64() <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            var id = payload.GetProperty("sub").GetString();
            return UserById(id) != null ? id : null;
        }
        catch { return null; }
    }

    public object UserView(Account u) => new { u.Id, u.Email, u.UserName, u.LastName, u.PhoneNumber, Token = MakeToken(u), IsAuthenticated = true, Exists = false };

    // ---- look-ups
    public Account UserById(string id) => Seed.Users.FirstOrDefault(u => u.Id == id);
    public Account UserByEmail(string email) => Seed.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
    public Product Product(string code) => code != null && Products.TryGetValue(code, out var p) ? p : null;
    public Order Order(string id) => Orders.FirstOrDefault(o => o.OrderId == id);
    public Catalog Catalog(string code) => Seed.Catalogs.FirstOrDefault(c => string.Equals(c.CatalogCode, code, StringComparison.OrdinalIgnoreCase));
    public IEnumerable<Product> Active(bool withCombos = false) => Seed.Products.Where(p => p.Active && (withCombos || !p.IsCombo));
    public static bool IsEmail(string s) => s != null && System.Text.RegularExpressions.Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public void Mail(string to, string subject, string text)
    {
        Log($"[mail] to {to}: {subject}{(string.IsNullOrEmpty(text) ? "" : " - " + text)}");
    }

    public static decimal Dec(string s)
    {
        s = (s ?? "").Trim();
        int comma = s.LastIndexOf(','), dot = s.LastIndexOf('.');
        s = comma > dot ? s.Replace(".", "").Replace(',', '.') : s.Replace(",", "");
        return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : 0;
    }

    // ---- texts in the asked language (Spanish is the seed's own, English comes from "En")
    public static string Tr(Dictionary<string, string> en, string lng, string field, string text) =>
        lng == "en" && en != null && en.TryGetValue(field, out var t) ? t : text;

    // ---- catalog views
    public static string Featured(Product p) => (p.Images.FirstOrDefault(i => i.Featured) ?? p.Images.FirstOrDefault())?.ResourceLink;
    public static decimal Rating(Product p) => p.Comments.Count == 0 ? 0 : Math.Round(p.Comments.Average(c => c.Points), 1);
    public static decimal ItemPrice(Product p) => p.WithDiscount ? p.DiscountValue : p.Price;
    public decimal ComboPrice(Product p) => p.IsCombo && p.ComboIsModifiable
        ? p.ComboItems.Sum(i => ItemPrice(Product(i.ProductFCCode)) * i.ComboDetailQuantity) : p.Price;
    public bool InStock(Product p) => p.Quantity > 0 && (!p.IsCombo || p.ComboIsModifiable || p.ComboItems.All(i => Product(i.ProductFCCode).Quantity >= i.ComboDetailQuantity));
    public decimal Weight(Product p) => p.IsCombo ? p.ComboItems.Sum(i => Product(i.ProductFCCode).GrossWeight * i.ComboDetailQuantity) : p.GrossWeight;

    public object ProductView(Product p, string lng, bool withRelated = true)
    {
        var name = Tr(p.En, lng, "ProductName", p.ProductName);
        return new
        {
            p.ProductCode, ProductName = name, ProductDescription = Tr(p.En, lng, "ProductDescription", p.ProductDescription), p.ProductType,
            p.Brand, p.Model, p.Color, BusinessId, Tags = Tr(p.En, lng, "Tags", p.Tags), ResourceLink = Featured(p), ImageFileName = Featured(p),
            ImageAlternativeText = name, ImageRedirectTo = "", p.UnitMeasureSize, p.UnitMeasureWeight, p.productGuide,
            Price = ComboPrice(p), p.DiscountValue, p.GiftWrapPrice, p.GrossWeight, p.NetWeight, p.Height, p.Length, p.Width,
            p.Quantity, p.ViewsCount, p.WithDiscount, InStock = InStock(p), p.Active, p.CollectTax, p.GiftOptions, p.ShowInFeatured,
            p.ComboIsModifiable, p.CreationDate,
            p.Images,
            Related = withRelated ? p.Related.Select(Product).Where(r => r != null && r.Active).Select(r => ProductView(r, lng, false)).ToList() : new List<object>(),
            p.Comments,
            CustomFields = p.VariantGroup == null ? new List<object>() : Active().Where(v => v.VariantGroup == p.VariantGroup)
                .SelectMany(v => v.Variant.Select(f => (object)new { v.ProductCode, CustomName = lng == "en" ? f.CustomNameEn ?? f.CustomName : f.CustomName, CustomValue = lng == "en" ? f.CustomValueEn ?? f.CustomValue : f.CustomValue, ResourceLink = Featured(v), f.Color })).ToList(),
            ComboDetail = ComboDetail(p, lng),
            ComboVariants = p.ComboParent == null ? new List<object>() : Active(true).Where(c => c.ComboParent == p.ComboParent).Select(c => (object)new
            {
                ComboBusinessId = BusinessId, ComboCode = c.ProductCode, c.ComboParent, ComboViewsCount = c.ViewsCount, ComboResourceLink = Featured(c),
                ComboRedirectTo = "", ComboPrice = ComboPrice(c), ComboQuantity = c.Quantity, ComboTags = c.Tags,
                ComboName = Tr(c.En, lng, "ProductName", c.ProductName), TaxAmount = c.CollectTax ? Tax(ComboPrice(c)) : 0,
                ComboDescription = Tr(c.En, lng, "ProductDescription", c.ProductDescription), ComboAlternativeText = c.ProductName
            }).ToList()
        };
    }

    public List<object> ComboDetail(Product p, string lng) => p.ComboItems.Select(i =>
    {
        var item = Product(i.ProductFCCode);
        return (object)new
        {
            i.ProductFCCode, productFCName = Tr(item.En, lng, "ProductName", item.ProductName), ProductFCResourceLink = Featured(item),
            ProductFCInStock = InStock(item), ProductFCPrice = ItemPrice(item), i.ComboDetailQuantity, i.AllowedAmountForCombo, Quantity = i.ComboDetailQuantity
        };
    }).ToList();

    public object ComboView(Product c, string lng) => new
    {
        ComboCode = c.ProductCode, ComboName = Tr(c.En, lng, "ProductName", c.ProductName), ComboDescription = Tr(c.En, lng, "ProductDescription", c.ProductDescription),
        ComboResourceLink = Featured(c), ComboRedirectTo = "", ComboTags = c.Tags, ComboPrice = ComboPrice(c), ComboGiftWrapPrice = c.GiftWrapPrice,
        ComboQuantity = c.Quantity, ComboViewsCount = c.ViewsCount, ComboIsActive = c.Active, ComboCollectTax = c.CollectTax, ComboGiftOption = c.GiftOptions,
        ComboShowInFeatured = c.ShowInFeatured, ComboCreationDate = c.CreationDate, ComboDetail = ComboDetail(c, lng), c.Comments, c.Images
    };

    public object InCatalogView(Product p, string lng)
    {
        var name = Tr(p.En, lng, "ProductName", p.ProductName);
        return new
        {
            p.ProductCode, ProductName = name, ProductDescription = Tr(p.En, lng, "ProductDescription", p.ProductDescription),
            FeaturedImage = Featured(p), SecondImage = p.Images.Select(i => i.ResourceLink).FirstOrDefault(l => l != Featured(p)),
            Rating = Rating(p), p.Brand, Price = ComboPrice(p), p.ViewsCount, ImageAlternativeText = name, SecondImageAlternativeText = name,
            p.SortOrder, p.ProductType, images = p.Images, p.WithDiscount, p.DiscountValue, RoyaltiesType = "",
            Discount = p.WithDiscount ? p.Price - p.DiscountValue : 0
        };
    }

    // A category and every category under it.
    public HashSet<string> Subtree(Catalog cat, string code)
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { code };
        for (bool grew = true; grew;)
        {
            grew = false;
            foreach (var c in cat.Categories)
                if (set.Contains(c.ParentCategory) && set.Add(c.CategoryCode)) grew = true;
        }
        return set;
    }

    public IEnumerable<Product> InCategories(HashSet<string> codes) =>
        Active(true).Where(p => p.Categories.Any(codes.Contains)).OrderBy(p => p.SortOrder).ThenBy(p => p.ProductName);

    public object CategoryView(Catalog cat, Category c, string lng, int pageSize)
    {
        int count = InCategories(Subtree(cat, c.CategoryCode)).Count();
        var name = Tr(c.En, lng, "CategoryName", c.CategoryName);
        var description = Tr(c.En, lng, "CategoryDescription", c.CategoryDescription);
        return new
        {
            c.CategoryCode, CategoryName = name, CategoryDescription = description, CategoryMetadescription = description, CategoryMetakeywords = name,
            c.ParentCategory, RedirectTo = "", c.ImageFileName, ProductsCount = count, c.SortOrder, DetailType = "PRODUCTS",
            TotalPages = (count + pageSize - 1) / pageSize
        };
    }

    // ---- carts and orders
    public static bool IsAnonymous(string who) => string.IsNullOrEmpty(who) || who.Equals("ANONIMO", StringComparison.OrdinalIgnoreCase);

    // The open cart: a signed-in user's own (taking over the anonymous cart of this cookie if the user has none),
    // else the anonymous cart of the cookie.
    public Order Cart(string who, string cookie, bool create)
    {
        var u = IsAnonymous(who) ? null : UserByEmail(who);
        var cart = u == null ? null : Orders.FirstOrDefault(o => o.Status == "Cart" && o.UserId == u.Id);
        if (cart == null && !string.IsNullOrEmpty(cookie))
        {
            cart = Orders.FirstOrDefault(o => o.Status == "Cart" && o.UserId == null && o.CartCookie == cookie);
            if (cart != null && u != null) { cart.UserId = u.Id; cart.Email = u.Email; }
        }
        if (cart == null && create && !string.IsNullOrEmpty(cookie))
        {
            cart = new Order { OrderId = NewId("TD"), UserId = u?.Id, Email = u?.Email ?? "Anonimo", CartCookie = cookie, Created = DateTime.Now, LastModified = DateTime.Now };
            Orders.Add(cart);
        }
        return cart;
    }

    public decimal Tax(decimal amount) => Math.Round(amount * Seed.Business["Tax"].GetValue<decimal>() / 100, 2);

    public void Price(Line l)
    {
        var p = Product(l.Code);
        l.Unit = p.IsCombo && p.ComboIsModifiable && l.Detail != null ? l.Detail.Sum(d => ItemPrice(Product(d.Key)) * d.Value) : ComboPrice(p);
        l.UnitDiscount = !p.IsCombo && p.WithDiscount ? p.Price - p.DiscountValue : 0;
        l.UnitTax = p.CollectTax ? Tax(l.Unit - l.UnitDiscount) : 0;
        l.LastModified = DateTime.Now;
    }

    // The per-item quantities of a modifiable combo, checked against the combo; null when they do not fit.
    public Dictionary<string, int> ParseComboDetail(Product combo, string json)
    {
        try
        {
            var d = JsonSerializer.Deserialize<Dictionary<string, int>>(json);
            foreach (var kv in d)
            {
                var item = combo.ComboItems.FirstOrDefault(i => string.Equals(i.ProductFCCode, kv.Key, StringComparison.OrdinalIgnoreCase));
                if (item == null || kv.Value < 0 || kv.Value > item.AllowedAmountForCombo) return null;
            }
            return d.Values.Sum() > 0 ? d.Where(kv => kv.Value > 0).ToDictionary(kv => combo.ComboItems.First(i => string.Equals(i.ProductFCCode, kv.Key, StringComparison.OrdinalIgnoreCase)).ProductFCCode, kv => kv.Value) : null;
        }
        catch { return null; }
    }

    public (decimal Sub, decimal Discount, decimal ShippingDiscount, decimal Tax, decimal Total) Totals(Order o)
    {
        decimal products = o.Lines.Sum(l => (l.Unit - l.UnitDiscount) * l.Qty);
        decimal sub = o.Lines.Sum(l => l.Unit * l.Qty) + o.Gifts.Sum(g => g.Amount) + o.OnlineAmount;
        decimal discount = o.Lines.Sum(l => l.UnitDiscount * l.Qty), shippingDiscount = 0;
        decimal tax = o.Lines.Sum(l => l.UnitTax * l.Qty);
        var c = Seed.Coupons.FirstOrDefault(x => x.CouponId == o.CouponId);
        if (c != null)
            switch (c.Type)
            {
                case "PERCENT": discount += Math.Round(products * c.Value / 100, 2); break;
                case "AMOUNT": discount += Math.Min(c.Value, products); break;
                case "SHIPPING": shippingDiscount = c.Value; break;
            }
        return (sub, discount, shippingDiscount, tax, sub - discount - shippingDiscount + tax + o.ShippingAmount);
    }

    public object OrderView(Order o)
    {
        var t = Totals(o);
        return new { o.OrderId, o.Status, SubTotal = t.Sub, DiscountAmount = t.Discount, ShippingDiscount = t.ShippingDiscount, TaxAmount = t.Tax, o.ShippingAmount, ShippingTax = 0m, o.LastModified };
    }

    public List<object> LinesView(Order o, string lng) => o.Lines.Select(l =>
    {
        var p = Product(l.Code);
        return (object)new
        {
            o.OrderId, IdReference = p.ProductCode, GroupItemID = l.Id, Description = Tr(p.En, lng, "ProductName", p.ProductName), ImageUrl = Featured(p),
            p.ProductType, Comment = l.Detail == null ? "" : string.Join(", ", l.Detail.Select(d => $"{d.Value} x {Tr(Product(d.Key).En, lng, "ProductName", Product(d.Key).ProductName)}")),
            Quantity = (decimal)l.Qty, QtyGeneralProduct = p.Quantity, UnitPriceAmount = l.Unit, UnitDiscountAmount = l.UnitDiscount, UnitTaxAmount = l.UnitTax,
            IsGiftCard = false, l.Created, l.LastModified
        };
    }).ToList();

    public List<object> GiftLinesView(Order o) => o.Gifts.Select(g =>
    {
        var card = Seed.GiftCards.First(c => c.GiftCardId == g.GiftCardId);
        return (object)new
        {
            OrderDetailGiftCardId = g.Id, o.OrderId, IdReference = card.GiftCardId, Description = card.GiftCardName, ImageUrl = card.GiftCardFilename,
            UnitPriceAmount = g.Amount, Comment = $"{card.GiftCardName} {g.Amount:0.00}", g.Created, g.LastModified
        };
    }).ToList();

    public object GiftCardView(GiftCard c) => new
    {
        c.GiftCardId, BusinessId, c.GiftCardValidDays, c.GiftCardActive, c.GiftCardDeleted, c.GiftCardName,
        GiftCardMountOne = c.Amounts.ElementAtOrDefault(0), GiftCardMountTwo = c.Amounts.ElementAtOrDefault(1), GiftCardMountThree = c.Amounts.ElementAtOrDefault(2),
        GiftCardMountFour = c.Amounts.ElementAtOrDefault(3), GiftCardMountFive = c.Amounts.ElementAtOrDefault(4),
        c.GiftCardCreatedDate, c.GiftCardStartDate, c.GiftCardEndDate, c.GiftCardFilename, c.Amounts
    };

    // Takes the order's items out of stock; false (and nothing taken) when some item is short, unless forced.
    public bool TakeStock(Order o, bool force)
    {
        var need = o.Lines.GroupBy(l => l.Code).Select(g => (P: Product(g.Key), Qty: g.Sum(l => l.Qty))).ToList();
        if (!force && need.Any(n => n.P.Quantity < n.Qty)) return false;
        foreach (var n in need) n.P.Quantity = Math.Max(0, n.P.Quantity - n.Qty);
        return true;
    }

    // Pays part or all of the order from the user's wallet (WalletId in the order data) and points
    // (Pointsischeked / PointsAcummulate); with full set, fails unless they cover the order's total.
    public bool SpendWalletAndPoints(Order o, bool full)
    {
        var u = UserById(o.UserId);
        decimal due = Totals(o).Total, wallet = 0;
        int points = 0;
        o.Data.TryGetValue("WalletId", out var walletId);
        if (!string.IsNullOrEmpty(walletId))
        {
            if (u == null || u.WalletId != walletId) return false;
            wallet = Math.Min(u.WalletBalance, due);
        }
        if (o.Data.TryGetValue("Pointsischeked", out var usePoints) && usePoints == "True")
        {
            points = int.TryParse(o.Data.GetValueOrDefault("PointsAcummulate"), out var n) ? n : 0;
            if (u == null || points < 0 || points > u.Points) return false;
        }
        if (full && wallet + points * Seed.Points.Convertion < due - 0.005m) return false;
        Spend(o, u, wallet, points);
        return true;
    }

    public void Spend(Order o, Account u, decimal wallet, int points)
    {
        if (wallet > 0)
        {
            u.WalletBalance -= wallet;
            u.WalletLog.Add(new LogEntry { Id = NewId("WL"), Amount = -wallet, Description = "Pedido " + o.OrderId, Date = DateTime.Now });
        }
        if (points > 0)
        {
            u.Points -= points;
            u.PointsLog.Add(new LogEntry { Id = NewId("PT"), Amount = -points, Description = "Pedido " + o.OrderId, Date = DateTime.Now });
        }
        o.WalletUsed = wallet;
        o.PointsUsed = points;
    }

    public void Touch(Order o) => o.LastModified = DateTime.Now;
}

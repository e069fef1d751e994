// Stand-in of the store's web API: the outside services it hosts beside /api/ - the card gateway
// (Business.POSUrl), geo-IP, AWS SNS (CreatePlatformEndpoint, query protocol), Facebook's Graph API, Google's tokeninfo, PayPal's REST API and the S3 files the seed names.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;

namespace StoreApi;

static class Outside
{
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    public static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    public static void Map(WebApplication app, Store s, Func<string> baseUrl)
    {
        // Card gateway (a billing stand-in): declines unless a test's own call to approve-next came first.
        app.MapPost("/gateway/transact.php", async ctx =>
        {
            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            var f = QueryHelpers.ParseQuery(body.Length > 0 ? body : ctx.Request.QueryString.Value);
            string Field(string k) => f.TryGetValue(k, out var v) ? v.ToString() : "";
            string key, orderId = Field("orderid"), amount = Field("amount");
            Sale sale;
            bool valid;
            lock (s)
            {
                key = (string)s.Seed.Business["POSPrivateKey"];
                valid = Field("type") == "sale" && Field("hash") == Md5($"{orderId}|{amount}|{Field("time")}|{key}");
                sale = new Sale { OrderId = orderId, Amount = amount, Approved = valid && s.ApproveNext, TransactionId = s.NewId("7") };
                if (valid) s.ApproveNext = false;
                sale.AuthCode = sale.Approved ? RandomNumberGenerator.GetInt32(100000, 1000000).ToString() : "";
                s.Sales.Add(sale);
            }
            string response = sale.Approved ? "1" : valid ? "2" : "3", avs = sale.Approved ? "Y" : "N", cvv = sale.Approved ? "M" : "N";
            string time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            var reply = new (string, string)[]
            {
                ("response", response), ("responsetext", sale.Approved ? "SUCCESS" : valid ? "DECLINE" : "Invalid request"), ("authcode", sale.AuthCode),
                ("transactionid", sale.TransactionId), ("avsresponse", avs), ("cvvresponse", cvv), ("orderid", orderId), ("type", "sale"),
                ("response_code", sale.Approved ? "100" : valid ? "200" : "300"), ("time", time), ("amount", amount),
                ("hash", Md5($"{orderId}|{amount}|{response}|{sale.TransactionId}|{avs}|{cvv}|{time}|{key}"))
            };
            await Results.Text(string.Join("&", reply.Select(p => p.Item1 + "=" + Uri.EscapeDataString(p.Item2))), "text/plain").ExecuteAsync(ctx);
        });

        app.MapPost("/gateway/approve-next", () =>
        {
            lock (s) s.ApproveNext = true;
            return Results.Text("The next sale will be approved.", "text/plain");
        });

        // PayPal's REST API (a billing stand-in, /paypal/v1/ for STORE_PAYPAL): client-credentials tokens, and the payments
        // that a test's own call approved (POST paypal/test-payments answers the payment id the PayPal SDK is to report).
        app.MapPost("/paypal/v1/oauth2/token", async (HttpContext ctx) =>
        {
            var basic = ctx.Request.Headers.Authorization.ToString();
            string[] client;
            try { client = Encoding.UTF8.GetString(Convert.FromBase64String(basic.StartsWith("Basic ") ? basic[6..] : "")).Split(':', 2); } catch (FormatException) { client = new string[0]; }
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            // Any non-empty client id and secret get a token here, unlike PayPal, which rejects
            // credentials it did not issue. Tokens are also never removed from the set, so they
            // keep working past the expires_in that is reported.
            if (client.Length != 2 || client[0] == "" || client[1] == "" || form?["grant_type"].ToString() != "client_credentials")
                return Results.Json(new { error = "invalid_client", error_description = "Client Authentication failed" }, statusCode: 401);
            var token = "A21AA" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            lock (s) s.PayPalTokens.Add(token);
            return Results.Json(new { scope = "https://api.paypal.com/v1/payments/.*", access_token = token, token_type = "Bearer", app_id = client[0], expires_in = 32400 });
        });
        app.MapGet("/paypal/v1/payments/payment/{id}", (HttpContext ctx, string id) =>
        {
            var bearer = ctx.Request.Headers.Authorization.ToString();
            string payer;
            lock (s)
            {
                if (!bearer.StartsWith("Bearer ") || !s.PayPalTokens.Contains(bearer[7..])) return Results.Json(new { error = "invalid_token" }, statusCode: 401);
                if (!s.PayPalPayments.TryGetValue(id, out payer)) return Results.Json(new { name = "INVALID_RESOURCE_ID", message = "The requested resource ID was not found" }, statusCode: 404);
            }
            return Results.Json(new { id, intent = "order", state = "approved", payer = new { payment_method = "paypal", status = "VERIFIED", payer_info = new { payer_id = payer } } });
        });
        app.MapPost("/paypal/test-payments", () =>
        {
            string id = "PAYID-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(12)), payer = Convert.ToHexString(RandomNumberGenerator.GetBytes(7));
            lock (s) s.PayPalPayments[id] = payer;
            return Results.Json(new { id, payer_id = payer });
        });

        // Geo-IP: the caller's address looked up in the seed's table of ranges.
        app.MapGet("/geoip/json/", (HttpContext ctx) =>
        {
            var ip = ctx.Connection.RemoteIpAddress.MapToIPv4();
            var n = Number(ip);
            var g = s.Seed.GeoIp.FirstOrDefault(x => Number(IPAddress.Parse(x.From)) <= n && n <= Number(IPAddress.Parse(x.To)));
            if (g == null) return Results.Json(new { ip = ip.ToString(), message = "not found" }, Store.Json, statusCode: 404);
            return Results.Json(new
            {
                ip = ip.ToString(), g.country_code, g.country_name, g.region_code, g.region_name, g.city, g.zip_code, g.time_zone, g.latitude, g.longitude, g.metro_code
            }, Store.Json);
        });

        // SNS (/sns/ and /sns): CreatePlatformEndpoint makes one endpoint ARN per application and token (the same token gets the same ARN).
        RequestDelegate sns = async ctx =>
        {
            var f = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            string Field(string k) => f != null && f.TryGetValue(k, out var v) ? v.ToString() : ctx.Request.Query[k].ToString();
            string requestId = Guid.NewGuid().ToString(), action = Field("Action"), token = Field("Token"), application = Field("PlatformApplicationArn");
            string xml;
            // Requests are not checked for an AWS signature here, and only CreatePlatformEndpoint
            // is answered. Real SNS rejects unsigned requests and supports many other actions.
            if (action != "CreatePlatformEndpoint" || token == "" || application == "")
            {
                ctx.Response.StatusCode = 400;
                xml = $"<ErrorResponse xmlns=\"http://sns.amazonaws.com/doc/2010-03-31/\"><Error><Type>Sender</Type><Code>{(action == "CreatePlatformEndpoint" ? "InvalidParameter" : "InvalidAction")}</Code>"
                    + $"<Message>{WebUtility.HtmlEncode(action == "CreatePlatformEndpoint" ? "Token and PlatformApplicationArn are required" : "Unsupported action " + action)}</Message></Error><RequestId>{requestId}</RequestId></ErrorResponse>";
            }
            else
            {
                string arn;
                lock (s)
                    if (!s.SnsEndpoints.TryGetValue(application + "\n" + token, out arn))
                    {
                        var parts = application.Split(':');
                        arn = parts.Length == 6 && parts[5].StartsWith("app/")
                            ? $"arn:aws:sns:{parts[3]}:{parts[4]}:endpoint/{parts[5].Substring(4)}/{Guid.NewGuid()}"
                            : $"arn:aws:sns:us-east-1:000000000000:endpoint/GCM/{new string(application.Where(char.IsLetterOrDigit).ToArray())}/{Guid.NewGuid()}";
                        s.SnsEndpoints[application + "\n" + token] = arn;
                    }
                xml = "<CreatePlatformEndpointResponse xmlns=\"http://sns.amazonaws.com/doc/2010-03-31/\"><CreatePlatformEndpointResult>"
                    + $"<EndpointArn>{WebUtility.HtmlEncode(arn)}</EndpointArn></CreatePlatformEndpointResult><ResponseMetadata><RequestId>{requestId}</RequestId></ResponseMetadata></CreatePlatformEndpointResponse>";
            }
            ctx.Response.ContentType = "text/xml";
            await ctx.Response.WriteAsync("<?xml version=\"1.0\"?>\n" + xml);
        };
        app.MapPost("/sns/", sns);

        // Facebook's Graph API (a sign-in stand-in, /graph/ for FACEBOOK_GRAPH): only a test user that a test's own call
        // makes (POST graph/test-users?email=&first_name=&last_name=) has an access token; me and oauth/access_token_info answer for it.
        app.MapPost("/graph/test-users", (HttpContext ctx) =>
        {
            var q = ctx.Request.Query;
            var token = "EAA" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            lock (s) s.FacebookTokens[token] = (q["email"], q["first_name"], q["last_name"]);
            return Results.Json(new { access_token = token, email = q["email"].ToString() });
        });
        IResult FacebookUser(HttpContext ctx, Func<string, (string Email, string First, string Last), object> answer)
        {
            string token = ctx.Request.Query["access_token"];
            (string, string, string) user;
            lock (s) if (!s.FacebookTokens.TryGetValue(token ?? "", out user))
                return Results.Json(new { error = new { message = "Invalid OAuth access token.", type = "OAuthException", code = 190 } }, statusCode: 400);
            return Results.Json(answer(token, user));
        }
        // The fields query parameter is ignored, so this always answers email and names and never
        // an id. The Graph API instead returns id and name by default and only the fields that are
        // asked for.
        app.MapGet("/graph/me", (HttpContext ctx) => FacebookUser(ctx, (token, u) => new { email = u.Email, first_name = u.First, last_name = u.Last }));
        app.MapGet("/graph/oauth/access_token_info", (HttpContext ctx) => FacebookUser(ctx, (token, u) => new { access_token = token, token_type = "bearer", expires_in = 5184000 }));

        // Google's tokeninfo (a sign-in stand-in, /google/ for GOOGLE_OAUTH2): answers the claims of an id token that has not
        // expired (the Google sign-in stand-in's tokens are unsigned JWTs).
        app.MapGet("/google/tokeninfo", (HttpContext ctx) =>
        {
            try
            {
                // Only the payload's exp is checked here, and any payload with a future exp is
                // echoed back. The token's signature, issuer and audience are never verified,
                // unlike Google's tokeninfo, which rejects tokens it cannot verify.
                var claims = System.Text.Json.Nodes.JsonNode.Parse(WebEncoders.Base64UrlDecode(ctx.Request.Query["id_token"].ToString().Split('.')[1]));
                if ((long)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return Results.Json(claims);
            }
            catch (Exception) { }
            return Results.Json(new { error = "invalid_token", error_description = "Invalid Value" }, statusCode: 400);
        });

        // S3: the files the seed names, as placeholder bytes (a 1x1 PNG for images, a tiny PDF for guides).
        app.MapGet("/s3/{**key}", (string key) =>
        {
            if (key == null || !s.S3Keys.Contains(key)) return Results.NotFound();
            if (key.EndsWith(".pdf"))
                return Results.Bytes(Encoding.ASCII.GetBytes($"%PDF-1.4\n% placeholder of {key}\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[]/Count 0>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n"), "application/pdf");
            return Results.Bytes(Png, "image/png");
        });
    }

    static uint Number(IPAddress ip)
    {
        var b = ip.MapToIPv4().GetAddressBytes();
        return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using Renberen;
using Renberen.DbContext;
using Renberen.Entidades;
using Renberen.Storage;
using Device;
using StoreApi;
using Xunit;

namespace ECommerce.Tests
{
    // The rules under the data layer: the RSA text sent to the server, token expiry and the lock-out
    // after failed payments.
    public class DataLayerTests
    {
        readonly DatabaseManager db;

        public DataLayerTests()
        {
            // A phone left on the retry panel (no store answers): the app's own SQLite file and platform.
            string url;
            using (var store = StoreServer.Start()) url = store.BaseUrl;
            Phone.Boot(url).WaitFor("btn_Retry");
            db = new DatabaseManager();
            db.destroySession();
            db.DestroyFailedTransactionLog();
            AppSettings.User = null;
            AppSettings.BusinessId = "B1";
            AppSettings.Business = new Business { MaxFailedAttempts = 3 };
        }

        [Fact]
        public void EncrypterGivesUrlSafeTextTheKeyOwnerCanDecrypt()
        {
            using var server = RSA.Create(1024);
            string publicKey = server.ToXmlString(false);
            for (int i = 0; i < 20; i++)
            {
                string input = "usuario" + i + "@tienda.example ñ";
                string sent = Renberen.Encryptor.EncryptorRSA.encrypter(input, publicKey, 1024, i % 2 == 0);
                Assert.Matches("^[A-Za-z0-9_-]+$", sent);
                string base64 = sent.Replace('-', '+').Replace('_', '/');
                byte[] cipher = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
                Assert.Equal(input, Encoding.UTF8.GetString(server.Decrypt(cipher, RSAEncryptionPadding.Pkcs1)));
            }
            // MainPage treats "" as a bad key; input longer than one 1024-bit block also fails.
            Assert.Equal("", ECommerce.Encryptor.EncryptorRSA.encrypter("a", "not a key"));
            Assert.Equal("", ECommerce.Encryptor.EncryptorRSA.encrypter(new string('a', 118), publicKey));
        }

        static string Base64Url(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        [Theory]
        [InlineData(3600, true)]
        [InlineData(-60, false)]
        public void TokenIsValidUntilItsExpiry(int secondsLeft, bool valid)
        {
            long exp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + secondsLeft;
            // "sub" lengths 1..3 make payloads that need 0, 1 or 2 padding characters.
            foreach (string sub in new[] { "u", "u1", "u12" })
            {
                AppSettings.User = new User { Id = sub, Token = $"{Base64Url("{\"alg\":\"HS256\"}")}.{Base64Url($"{{\"sub\":\"{sub}\",\"exp\":{exp}}}")}.c2ln" };
                Assert.Equal(valid, Function.ValidateExpirationToken());
            }
        }

        [Fact]
        public void PaymentsStopAtMaxFailedAttemptsUntilTheWaitHasPassed()
        {
            AppSettings.User = new User { Id = "u1", Email = "a@b.example", IsAuthenticated = true };
            Assert.True(Function.canContinue());

            // The pages log each failure this way, then ask canContinue.
            OrdersTransactionsLog Failure() => new OrdersTransactionsLog { Id = "u1", BusinessId = "B1", LastTransactionDate = DateTime.Now, NumFailedTransaction = 1 };
            db.MergeFailedTransaction(Failure());
            db.MergeFailedTransaction(Failure());
            Assert.True(Function.canContinue());
            db.MergeFailedTransaction(Failure());
            Assert.False(Function.canContinue());

            // Another user's failures do not count.
            AppSettings.User = new User { Id = "u2", IsAuthenticated = true };
            Assert.True(Function.canContinue());

            // At the limit, but the last failure is older than the wait time.
            db.MergeFailedTransaction(new OrdersTransactionsLog { Id = "u2", BusinessId = "B1", LastTransactionDate = DateTime.Now.AddMinutes(-20), NumFailedTransaction = 3, WaitTime = 15 });
            Assert.True(Function.canContinue());
        }
    }
}

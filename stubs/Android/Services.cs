// Stands in for AndroidX.Core.App (NotificationCompat), card.io (Xamarin.PayPal.Android.CardIO) and Google
// sign-in (Android.Gms.Auth.Api.SignIn). card.io's scan activity is a camera: it answers with the card the
// phone holds up (a test's own call or the phone's scan command) and is cancelled when there is none.
// Google's sign-in activity answers cancelled unless a test's own call has set an account on the phone; the
// account's id token is an unsigned JWT that the store stand-in's tokeninfo route reads.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public abstract class Style
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            string text;

            public BigTextStyle BigText(string text) { this.text = text; return this; }

            internal override void Apply(Notification notification) => notification.BigText = text;
        }

        public class BigPictureStyle : Style
        {
            Bitmap picture;

            public BigPictureStyle BigPicture(Bitmap picture) { this.picture = picture; return this; }

            internal override void Apply(Notification notification) => notification.HasPicture = picture != null;
        }

        public class Builder
        {
            readonly Notification notification = new Notification();
            Style style;

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            /// <summary>
            /// Ignores the flags, where Android's builder sets the notification's default sound,
            /// vibration or lights from them.
            /// </summary>
            public Builder SetDefaults(int defaults) => this;
            public Builder SetWhen(long when) { notification.When = when; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetPriority(int priority) { notification.Priority = priority; return this; }
            public Builder SetContentInfo(string info) { notification.Info = info; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetTicker(string ticker) { notification.Ticker = ticker; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetStyle(Style style) { this.style = style; return this; }

            public Builder AddAction(int icon, string title, PendingIntent intent)
            {
                notification.Actions.Add((icon, title, intent));
                return this;
            }

            /// <summary>
            /// Hands back the one Notification this builder holds, so a second Build returns the
            /// same object again, where NotificationCompat builds a new notification on each call.
            /// </summary>
            public Notification Build()
            {
                notification.BigText = null;
                notification.HasPicture = false;
                style?.Apply(notification);
                return notification;
            }
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>The user lets the app notify unless the phone's settings say otherwise.</summary>
        public bool AreNotificationsEnabled() => Android.Headless.AndroidSystem.NotificationsEnabled;
    }
}

namespace Xamarin.PayPal.Android.CardIO.Payment
{
    public class CardType : Java.Lang.Object
    {
        CardType(string name) { Name = name; }

        public string Name { get; }

        public static readonly CardType Amex = new CardType("AmEx");
        public static readonly CardType Jcb = new CardType("JCB");
        public static readonly CardType Visa = new CardType("Visa");
        public static readonly CardType Mastercard = new CardType("MasterCard");
        public static readonly CardType Discover = new CardType("Discover");
        public static readonly CardType Dinersclub = new CardType("DinersClub");
        public static readonly CardType Unknown = new CardType("Unknown");

        /// <summary>The card type by its name (AmEx, JCB, Visa, MasterCard, Discover, DinersClub), else Unknown.</summary>
        public static CardType FromName(string name)
        {
            foreach (var type in new[] { Amex, Jcb, Visa, Mastercard, Discover, Dinersclub })
                if (string.Equals(type.Name, name, StringComparison.OrdinalIgnoreCase))
                    return type;
            return Unknown;
        }

        public override string ToString() => Name;
    }

    public class CreditCard : Java.Lang.Object
    {
        public CreditCard(string cardNumber, CardType cardType, string cardholderName)
        {
            CardNumber = cardNumber;
            CardType = cardType;
            CardholderName = cardholderName;
        }

        public string CardNumber { get; }
        public CardType CardType { get; }
        public string CardholderName { get; }
    }

    public class CardIOActivity : Activity
    {
        public const string ExtraScanResult = "io.card.payment.scanResult";

        /// <summary>The card held up to the camera, if any.</summary>
        public static CreditCard CardInView { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var card = CardInView;
            Console.WriteLine(card == null ? "[card.io] no card in view: cancelled" : $"[card.io] scanned {card.CardType} {card.CardNumber}");
            if (card != null)
                SetResult(Result.Ok, new Intent().PutExtra(ExtraScanResult, card));
            else
                SetResult(Result.Canceled);
            Finish();
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

        public bool RequestsEmail { get; private set; }

        public class Builder
        {
            readonly GoogleSignInOptions options = new GoogleSignInOptions();

            /// <summary>
            /// Ignores the options passed in, so the built options start empty, where Google's
            /// builder copies them (DefaultSignIn asks for the user's ID and basic profile).
            /// </summary>
            public Builder(GoogleSignInOptions options) { }

            public Builder RequestEmail() { options.RequestsEmail = true; return this; }

            public GoogleSignInOptions Build() => options;
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        public GoogleSignInAccount(string email, string displayName)
        {
            Email = email;
            DisplayName = displayName;
        }

        public string Email { get; }
        public string DisplayName { get; }
        /// <summary>
        /// A new random id for each account object, where Google's id stays the same for the same
        /// account.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString("N");
        // A JWT like Google's, unsigned: its claims are the account's e-mail and name, for an hour.
        public string IdToken => Part("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Part($"{{\"email\":\"{Escape(Email)}\",\"name\":\"{Escape(DisplayName)}\",\"exp\":{DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()}}}") + ".";

        static string Part(string json) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static string Escape(string text) => text.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        internal GoogleSignInResult(GoogleSignInAccount account) { SignInAccount = account; }

        public bool IsSuccess => SignInAccount != null;

        public GoogleSignInAccount SignInAccount { get; }
    }

    public static class GoogleSignIn
    {
        /// <summary>
        /// Drops the options, where Google's client signs in with the scopes they request.
        /// </summary>
        public static GoogleSignInClient GetClient(Activity activity, GoogleSignInOptions options) => new GoogleSignInClient(activity);
    }

    public class GoogleSignInClient : Java.Lang.Object
    {
        readonly Activity activity;

        internal GoogleSignInClient(Activity activity) { this.activity = activity; }

        public Intent SignInIntent => new Intent(activity, typeof(SignInHubActivity));

        /// <summary>
        /// Clears the signed-in account at once and returns nothing, where Google's SignOut returns
        /// a task that completes later.
        /// </summary>
        public void SignOut() => SignInHubActivity.SignedIn = null;
    }

    /// <summary>Google's account picker: answers with the phone's Google account, else cancelled.</summary>
    public class SignInHubActivity : Activity
    {
        const string ExtraAccount = "googleSignInAccount";

        /// <summary>The Google account on the phone, if any.</summary>
        public static GoogleSignInAccount AccountOnPhone { get; set; }

        internal static GoogleSignInAccount SignedIn { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            SignedIn = AccountOnPhone;
            Console.WriteLine(SignedIn == null ? "[google] sign-in cancelled" : $"[google] signed in as {SignedIn.Email}");
            SetResult(SignedIn == null ? Result.Canceled : Result.Ok, new Intent().PutExtra(ExtraAccount, SignedIn));
            Finish();
        }

        internal static GoogleSignInResult ResultOf(Intent data) => new GoogleSignInResult(data?.GetParcelableExtra(ExtraAccount) as GoogleSignInAccount);
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static readonly GoogleSignInApi GoogleSignInApi = new GoogleSignInApi();
    }

    public class GoogleSignInApi
    {
        public SignIn.GoogleSignInResult GetSignInResultFromIntent(Intent data) => SignIn.SignInHubActivity.ResultOf(data);
    }
}

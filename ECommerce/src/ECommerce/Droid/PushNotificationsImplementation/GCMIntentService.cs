/*
 * Receives Google Cloud Messaging intents on Android and turns them into either an Amazon SNS
 * platform endpoint or a system notification. RunIntentInService takes a shared partial wake lock
 * and starts this IntentService. OnHandleIntent sends registration intents to HandleRegistration
 * and received messages to HandleMessage, then releases the wake lock. A message is parsed as a
 * JSON Notification and checked against the current user's settings, which are read from the local
 * SQLite Store.db. It is then built into a notification whose title, text, style and actions
 * depend on the notification type.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Newtonsoft.Json;
using ECommerce.Extensions;
using Renberen;
using Renberen.DbContext;
using Renberen.Entidades;
using SQLite;
using SQLitePCL;
using Xamarin.Forms.Platform.Android;
using Notification = Renberen.Entidades.Notification;

namespace ECommerce.Droid.PushNotificationsImplementation
{
    [Service]
    public class GCMIntentService : IntentService
    {
        /// <summary>
        /// Created on first use and reused for every intent. Each RunIntentInService call acquires
        /// it and each OnHandleIntent releases it, so acquires and releases are meant to pair one
        /// to one.
        /// </summary>
        static PowerManager.WakeLock sWakeLock;
        /// <summary>
        /// Shared by all callers and service instances; it guards creation and release of the
        /// static wake lock.
        /// </summary>
        static object LOCK = new object();
        
        /// <summary>
        /// Per-instance SNS client for the US East 1 region, used only by HandleRegistration to
        /// create platform endpoints.
        /// </summary>
        Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceClient SnsClient = new Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceClient
        (
            "YOUR_AWS_ACCESS_KEY_ID",
            "YOUR_AWS_SECRET_ACCESS_KEY",
            Amazon.RegionEndpoint.USEast1
        );

        /// <summary>
        /// Entry point for code outside the service. It keeps the CPU awake before handing the
        /// intent over, because the service may start only after the caller has returned.
        /// </summary>
        public static void RunIntentInService(Context context, Intent intent)
        {
            lock (LOCK)
            {
                // Only creation happens under the lock, so two concurrent first calls cannot
                // create two wake locks; Acquire itself runs outside it.
                if (sWakeLock == null)
                {
                    PowerManager pm = PowerManager.FromContext(context);
                    sWakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "My WakeLock Tag");
                }
            }
            sWakeLock.Acquire();
            // Retargets the same intent, with its action and extras intact, to this service class
            // so OnHandleIntent receives the original payload.
            intent.SetClass(context, typeof(GCMIntentService));
            context.StartService(intent);
        }

        /// <summary>
        /// Runs on the IntentService worker thread, one intent at a time. An action other than the
        /// two handled ones does nothing, but the wake lock is still released.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                Context context = this.ApplicationContext;
                string action = intent.Action;

                if (action.Equals("com.google.android.c2dm.intent.REGISTRATION"))
                {
                    HandleRegistration(intent);
                }

                if (action.Equals("com.google.android.c2dm.intent.RECEIVE"))
                {
                    HandleMessage(intent);
                }

            }
            finally
            {
                // Releasing in finally keeps the wake lock count balanced even when a handler
                // throws.
                lock (LOCK)
                {
                    //Sanity check for null as this is a public method
                    if (sWakeLock != null)
                        sWakeLock.Release();
                }
            }
        }

        /// <summary>
        /// Declared async void, so OnHandleIntent does not wait for it: the caller continues once
        /// the SNS request is awaited, and the wake lock may be released before the response
        /// arrives.
        /// </summary>
        async void HandleRegistration(Intent intent)
        {
            string registrationId = intent.GetStringExtra("registration_id");
            string error = intent.GetStringExtra("error");
            string unregistrationId = intent.GetStringExtra("unregistered");

            // An endpoint is created only for a registration, with no error or unregistered extra.
            // The resulting endpoint ARN is stored in AppSettings.SNSToken; a failed request leaves
            // it as it was.
            if (string.IsNullOrEmpty(error) && string.IsNullOrEmpty(unregistrationId))
            {
                var serverRequest = new Amazon.SimpleNotificationService.Model.CreatePlatformEndpointRequest();
                serverRequest.Token = registrationId;
                serverRequest.PlatformApplicationArn = "YOUR_SNS_PLATFORM_APPLICATION_ARN";

                try
                {
                    var serverResponse = await SnsClient.CreatePlatformEndpointAsync(serverRequest);
                    AppSettings.SNSToken = serverResponse.EndpointArn;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Prefers the message extra and falls back to the default extra. If both are empty, the
        /// text passed on is empty or null; ShowNotification fails to parse it either way, so
        /// nothing is posted.
        /// </summary>
        void HandleMessage(Intent intent)
        {
            string message = string.Empty;

            Bundle extras = intent.Extras;

            if (!String.IsNullOrEmpty(extras.GetString("message")))
            {
                message = extras.GetString("message");
            }
            else
            {
                message = extras.GetString("default");
            }

            Log.Info("Messages", "message received = " + message);

            ShowNotification(message);
        }

        /// <summary>
        /// Parses the message as a JSON Notification, and any parse failure is dropped silently.
        /// The notification is shown only when a settings row exists for the current user and the
        /// notification's UserId equals that user's id or is BROADCAST in any letter case. Each
        /// type then fills the builder and checks its own opt-in flag before anything is posted.
        /// </summary>
        public void ShowNotification(string message)
        {
            Notification notification = null;
            try
            {
                notification = JsonConvert.DeserializeObject<Notification>(message);
            }
            catch (Exception ex)
            {
                notification = null;
            }
            if (notification != null)
            {
                UserSettings userSetting = GetUserSettings();
                // Example: UserId "broadcast" becomes "BROADCAST" after ToUpper and matches every
                // user; a null UserId only matches a settings row whose UserId is also null.
                if(userSetting != null && (userSetting.UserId == notification.UserId || notification.UserId?.ToUpper()?.Equals("BROADCAST") == true))
                {
                    var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                    var intent = new Intent(global::Android.App.Application.Context, typeof(NotificationsActivity));
                    intent.PutExtra("CommandId", notification.TypeNotification);
                    intent.PutExtra("Value", notification.Value);

                    // The tap on the notification and every action button added below share this
                    // single one-shot pending intent, which carries CommandId and Value to
                    // NotificationsActivity.
                    var pendingIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.OneShot, new Bundle());

                    // Build a NotificationChannel for Android O (26+) Oreo
                    if ((int)global::Android.OS.Build.VERSION.SdkInt >= 26)
                    {
                        // Create a NotificationChannel
                        NotificationChannel notificationChannel = new NotificationChannel("miscellaneous", "My Notifications", NotificationImportance.Max)
                        {
                            Description = "Notificaciones",
                            LightColor = (int)(string.IsNullOrEmpty(notification.LightColor?.Trim()) ? global::Android.Graphics.Color.Red : Xamarin.Forms.Color.FromHex(notification.LightColor).ToAndroid())
                        };
                        // Durations in milliseconds, alternating off and on: wait 0, vibrate 1000,
                        // pause 500, vibrate 1000.
                        notificationChannel.SetVibrationPattern(new long[] { 0L, 1000L, 500L, 1000L });
                        notificationChannel.EnableLights(true);
                        notificationChannel.EnableVibration(true);
                        notificationManager.CreateNotificationChannel(notificationChannel);
                    }

                    // Always posts to the miscellaneous channel created above. The type switch
                    // below adds content, and any return inside it ends the method before Notify,
                    // so nothing is shown.
                    AndroidX.Core.App.NotificationCompat.Builder builder = new AndroidX.Core.App.NotificationCompat.Builder(this, "miscellaneous")
                        .SetDefaults((int)NotificationDefaults.All)
                        .SetWhen(notification.When)
                        .SetSmallIcon(Resource.Drawable.icon)
                        .SetPriority(notification.Priority)
                        .SetContentInfo(notification.Info)
                        .SetAutoCancel(true);

                    // Set before the GetResource lookups below, with es used when the settings
                    // give no language.
                    AppSettings.Language = userSetting?.Languaje ?? "es";
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo(Function.getCultureInfo());

                    switch (notification.TypeNotification)
                    {
                        case "NewProducts":
                            builder.SetContentIntent(pendingIntent)
                                .SetContentTitle("newProducts".GetResource())
                                .SetTicker("newProductsAvailable".GetResource())
                                .SetContentInfo(notification.Info)
                                .AddAction(Resource.Drawable.ic_dg_service_pack_light, "showProducts".GetResource(), pendingIntent);

                            // The content is built first and the opt-in is checked afterwards; a
                            // disabled preference returns before Notify, so the built notification
                            // is discarded.
                            if (userSetting == null || !userSetting.AllowNotifyNewProducts) return;

                            break;
                        case "Discounts":
                            builder.SetContentTitle("discounts".GetResource());
                            string discountMessage = string.Empty;
                            DiscountNotification discountNotification = null;
                            try
                            {
                                // Value carries a nested JSON DiscountNotification. A parse
                                // failure, or a null result that then throws on DiscountTypeId,
                                // lands in the catch below, and nothing is posted.
                                discountNotification = JsonConvert.DeserializeObject<DiscountNotification>(notification.Value);
                                switch (discountNotification.DiscountTypeId)
                                {
                                    case "DISCOUNTTOTALSELL":
                                        // Format arguments map in order to {0} minimum amount, {1}
                                        // discount value, {2} start date and {3} end date of the
                                        // localized template.
                                        discountMessage = string.Format("minimumPurchase".GetResource(),
                                            discountNotification.MinAmount,
                                            discountNotification.DiscountValue,
                                            discountNotification.StartDate,
                                            discountNotification.EndDate);

                                        builder.SetStyle(new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText(discountMessage))
                                            .SetContentText(discountMessage);
                                        break;

                                    case "DISCOUNTPRODUCT":
                                    case "DISCOUNTCATEGORY":
                                        discountMessage = string.Format("discountsAvailable".GetResource(),
                                            discountNotification.StartDate,
                                            discountNotification.EndDate);

                                        builder.SetStyle(new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText(discountMessage))
                                            .SetContentText(discountMessage)
                                            .SetContentIntent(pendingIntent)
                                            .AddAction(Resource.Drawable.ic_dg_service_pack_light, "SeeTodayDiscounts".GetResource(), pendingIntent);
                                        break;

                                    case "DISCOUNTUSER":
                                        // User-specific discounts need a second match, on the
                                        // discount's own UserId, besides the outer notification
                                        // user check.
                                        if (!discountNotification.UserId.Equals(userSetting.UserId)) return;

                                        discountMessage = string.Format("youHaveDiscount".GetResource(),
                                            discountNotification.DiscountValue,
                                            discountNotification.StartDate,
                                            discountNotification.EndDate);

                                        builder.SetStyle(new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText(discountMessage))
                                            .SetContentText(discountMessage);
                                        break;

                                    // These discount kinds never produce a notification. An
                                    // unlisted DiscountTypeId falls through with only the title
                                    // set, subject to the discount opt-in below.
                                    case "DISCOUNTMINSELL":
                                    case "DISCOUNTSHIPPMENT":
                                        return;
                                }
                            }
                            catch(Exception ex)
                            {
                                return;
                            }

                            if (userSetting?.AllowNotifyDiscounts != true) return;
                            break;

                        case "OrderStatusChange":
                            // Value is read as two '|'-separated parts. For "1234|Shipped", {0} is
                            // 1234 and {1} is the localized text for Shipped, or Shipped itself
                            // when no resource is found.
                            builder.SetContentIntent(pendingIntent)
                                .SetContentTitle("changeOrder".GetResource())
                                .SetStyle(new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText(string.Format("statusChanged".GetResource(),
                                    notification.Value.SplitOrEmpty('|', 0),
                                    notification.Value.SplitOrEmpty('|', 1).GetResource() ?? notification.Value.SplitOrEmpty('|', 1))))
                                .AddAction(Resource.Drawable.ic_dg_service_pack_light, "showOrder".GetResource(), pendingIntent);

                            if (userSetting?.AllowNotifyOrderStatusChanges != true) return;
                            break;

                        case "ChangeProductPrice":
                            builder.SetContentIntent(pendingIntent)
                                .SetTicker("priceUpdate".GetResource())
                                .AddAction(Resource.Drawable.ic_dg_service_pack_light, "showProduct".GetResource(), pendingIntent);
                            try
                            {
                                ChangedPrice changedPrice = JsonConvert.DeserializeObject<ChangedPrice>(notification.Value);

                                // Equal before and after prices return without posting, as does a
                                // payload that cannot be parsed into a ChangedPrice.
                                if (changedPrice.AfterPrice == changedPrice.BeforePrice) return;

                                builder.SetContentTitle(changedPrice.ProductName);
                                builder.SetContentText(string.Format("beforeAfter".GetResource(), changedPrice.BeforePrice, changedPrice.AfterPrice));
                            }
                            catch (Exception ex)
                            {
                                return;
                            }

                            if (userSetting?.AllowNotifyPriceChanges != true) return;
                            break;

                        // Content comes entirely from the payload and has no opt-in check, so it
                        // is shown to every user who passes the user check.
                        case "Customized":
                            builder.SetTicker(notification.Ticker)
                                .SetContentTitle(notification.Title)
                                .SetContentText(notification.Text)
                                .SetContentInfo(notification.Info)
                                .SetStyle(new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText(notification.SubText));
                            break;

                        default:
                            // Unknown types are posted with only the common builder settings from
                            // above.
                            break;
                    }

                    // The builder keeps one style, so an image replaces any BigTextStyle set in
                    // the switch. An IsS3 UrlImage is treated as a path appended to
                    // AppSettings.UrlS3; otherwise it is used as a full URL.
                    if (notification.HasImage)
                    {
                        builder.SetStyle(new AndroidX.Core.App.NotificationCompat.BigPictureStyle()
                            .BigPicture(GetImage(notification.IsS3 ? AppSettings.UrlS3 + notification.UrlImage : notification.UrlImage)));
                    }

                    // Because the id is fixed, each new notification from this service replaces
                    // the previous one instead of stacking.
                    notificationManager.Notify(1001, builder.Build());
                }
            }
        }

        /// <summary>
        /// The user is resolved in this order: the in-memory user when it has an email, then the
        /// first stored UserLogin (its email when not authenticated, as Function.getUserId), then
        /// "ANONIMO". Returns null when no settings row exists for that id.
        /// </summary>
        public UserSettings GetUserSettings()
        {
            // Initializes the SQLitePCL native provider before any connection is opened.
            Batteries.Init();
            string DB_NAME = "Store.db";
            string userId;
            // Opens Store.db in the personal documents folder on each call. The true argument
            // stores DateTime values as ticks, and the connection is disposed when the using block
            // ends.
            using (var SQLiteDb = new SQLiteConnection(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), DB_NAME), true))
            {
                if (AppSettings.User?.Email != null)
                {
                    userId = AppSettings.User.Id;
                }
                else
                {
                    UserLogin user = SQLiteDb.Table<UserLogin>().Select(s => s).FirstOrDefault();
                    if (user == null)
                    {
                        userId = "ANONIMO";
                    }
                    else
                    {
                        userId = user.IsAuthenticated ? user.Id : user.Email;
                    }
                }

                // A missing row gives null, which ShowNotification treats as a reason to show
                // nothing.
                return SQLiteDb.Table<UserSettings>().Where(userSet => userSet.UserId.Equals(userId)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the first stored UserLogin, or null when the table is empty, opening the
        /// database the same way GetUserSettings does.
        /// </summary>
        public UserLogin GetSession()
        {
            Batteries.Init();
            string DB_NAME = "Store.db";
            using (var SQLiteDb = new SQLiteConnection(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), DB_NAME), true))
            {
                return SQLiteDb.Table<UserLogin>().Select(user => user).FirstOrDefault();
            }
        }

        /// <summary>
        /// A malformed URL or an image that can't be read (offline, host unreachable, not found)
        /// is caught here, in which case null is returned and the picture is left empty.
        /// </summary>
        private Bitmap GetImage(string urlImage)
        {
            Bitmap bitmap = null;

            try
            {
                var imageUrl = new Java.Net.URL(urlImage);
                // The stream is disposed after decoding. DecodeStream returns null for data it
                // cannot decode, which also leaves the picture empty.
                using (var stream = imageUrl.OpenConnection().InputStream)
                    bitmap = BitmapFactory.DecodeStream(stream);
            }
            catch (Java.IO.IOException e)
            {
                e.PrintStackTrace();
            }
            return bitmap;
        }       
    }
}

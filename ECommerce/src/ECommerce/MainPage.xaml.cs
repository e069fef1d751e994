/*
 * Runs the startup splash page: it loads business settings from the web API into the static
 * AppSettings, checks a hash, recovers the user's session and then replaces the app's main page.
 * OnAppearing and the retry button both run ChangePage, which calls InitializeVariables first
 * because every later step reads the AppSettings values it fills. A recovered session leads to the
 * master-detail page, a missing one to the account tabs, and a failed load or hash check shows the
 * timeout layout. Notification and Value are only passed on to the master-detail page.
 */
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ECommerce
{
	public partial class MainPage : ContentPage
	{
		Renberen.Storage.DatabaseManager db = new Renberen.Storage.DatabaseManager();
		public string Notification { get; set; }
		public string Value { get; set; }

		/// <summary>
		/// Both arguments default to empty strings and are forwarded unchanged to
		/// MasterDetailMainPage.CreateAsync.
		/// </summary>
		public MainPage(string notification = "", string value = "")
		{
			this.InitializeComponent ();
			this.Notification = notification;
			this.Value = value;
		}

		/// <summary>
		/// The override must be async void, so the whole ChangePage sequence runs here whenever the
		/// page appears.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			await ChangePage();
		}

		/// <summary>
		/// Load the protected data and change of page
		/// </summary>
		/// <returns>The page.</returns>
		private async Task<bool>  ChangePage()
		{
			await this.progressBar.ProgressTo(0.3, 250, Easing.SinIn);
			if (await InitializeVariables())
			{
				// A null MobileStoreApplication counts as false and shows the disabled-services
				// layout instead of continuing.
				if(AppSettings.Business.Services.MobileStoreApplication ?? false)
				{

					//digital signature or hash signature
					await this.progressBar.ProgressTo(0.7, 250, Easing.SinIn);
					// Encrypts a probe string with the hash downloaded in InitializeVariables; an
					// empty result shows the timeout layout, and this is the only path that
					// returns false.
					if (string.IsNullOrEmpty(Encryptor.EncryptorRSA.encrypter("a", AppSettings.Hash)))
					{
						await this.progressBar.ProgressTo(0, 250, Easing.SinIn);
						ShowTimeOut(true);
						return false;
					}

					//Get the user's Session
					var user = await Renberen.Api.Account.recoverSession();
					await this.progressBar.ProgressTo(10, 250, Easing.SinIn);

					// A null user means there is no session to recover, so the account tabs open
					// with IsPopModal cleared.
					if (user != null)
					{
						if (user.IsAuthenticated)
						{
							AppSettings.User = user;
							AppSettings.IsEnteredAnonymously = false;
						}
						else
						{
							// An unauthenticated session keeps only its email, used as both Email
							// and Id, and the visit is marked anonymous.
							AppSettings.User = new User()
							{
								Email = user.Email,
								Id = user.Email,
								IsAuthenticated = false
							};
							AppSettings.IsEnteredAnonymously = true;
						}

						//Save Notification Token
						Renberen.Api.UserNotification.SaveNotificationToken();

						// The splash fades out before the main page is replaced.
						await this.disappear();
						AppSettings.InitializedApp = true;
						App.Current.MainPage = await View.Main.MasterDetailMainPage.CreateAsync(this.Notification, this.Value);
					}
					else
					{
						await this.disappear();
						AppSettings.IsPopModal = false;
						App.Current.MainPage = new View.AccountTabbed();
					}
				}
				else
				{
					this.sl_DisabledServices.IsVisible = true;
				}
			}
			else
			{
				await this.progressBar.ProgressTo(0, 250, Easing.SinIn);
				ShowTimeOut(true);
			}
			// Also returns true after a failed load or when services are disabled; the callers
			// shown ignore the result.
			return true;
		}

		private async Task disappear()
		{
			// Only the progress bar fade is awaited, so the image and bar fade together and the
			// method ends after about 250 ms.
			img_Splash.FadeTo(0,250);
			await progressBar.FadeTo(0, 250);
		}

		/// <summary>
		/// Initializes the variables.
		/// </summary>
		/// <returns>The variables.</returns>
		private async Task<bool> InitializeVariables()
		{
			// Any exception makes this return false and ChangePage shows the timeout, but values
			// already assigned stay in AppSettings.
			try
			{
				db.DestroyFailedTransactionLog();
				AppSettings.WebApi = Environment.GetEnvironmentVariable("STORE_WEBAPI") ?? "https://api30.store.example/api/";
				AppSettings.BusinessId = "TortaDor";
				// Business must load here because the lines that follow dereference it.
				AppSettings.Business = await Renberen.Api.Business.getBusiness();

				// With MainCurrencyCode "USD" and POSProcessorIdUSD "", this is true; any other
				// currency tests POSProcessorIdCOR instead.
				AppSettings.Business.SkipPOSProcessorId = AppSettings.Business.MainCurrencyCode == "USD" ? AppSettings.Business.POSProcessorIdUSD == "" : AppSettings.Business.POSProcessorIdCOR == "";

				AppSettings.BusinessPhone = new List<Model.Phone>();
				// Each comma-separated number becomes a Phone with the same social links, so
				// "123,456" gives two entries; a null BusinessPhone adds none.
				AppSettings.BusinessPhone.AddRange(AppSettings.Business.BusinessPhone?.Split(',').Select(phone => new Model.Phone()
				{
					Facebook = "https://www.facebook.com/examplestore/",
					Instragram = "https://www.instagram.com/examplestore/",
					Whatsapp = "+50555550100",
					PhoneNumber = phone
				}) ?? new List<Model.Phone>());

				// Falls back to "es" when no user settings are stored.
				AppSettings.Language = db.GetUserSettings()?.Languaje ?? "es";
				AppSettings.CartCookie = Renberen.Function.getCartCookie();
				AppSettings.EnableOnlinePayment = true;
				// The {0} placeholder is kept for the reset code.
				AppSettings.ForgotPasswordURL = string.Concat(AppSettings.Business.SiteURL, "/Account/ResetPassword?code={0}");
				// This hash is the key the signature check in ChangePage encrypts with.
				AppSettings.Hash = await Renberen.Api.PublicHash.GetHash();
				AppSettings.PageSizeInCatalogs = 10;
				AppSettings.ShareProductUrl = string.Concat(AppSettings.Business.SiteURL, "/Product/Detail?Product");
				AppSettings.SessionId = Renberen.Function.getSessionId();
				AppSettings.UrlS3 = Environment.GetEnvironmentVariable("STORE_S3") ?? "https://s3.amazonaws.com/";
				AppSettings.EnablePaypalPayment = false;
				AppSettings.MailListVM = await Renberen.Api.MailList.getMailList();

				if (AppSettings.EnablePaypalPayment)
					EnablePaypalPayment();

				//Google Analytics
				Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.TrackingId = AppSettings.Business.GoogleAnalyticsId;
				Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppId = "_trackPageview";
				Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppName = "_trackPageview";
				Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppVersion = "1.0.0.0";
				Plugin.GoogleAnalytics.GoogleAnalytics.Current.InitTracker();//Initialize tracking.

				// Runs after Language is set so the language setup can use it.
				Renberen.Function.setLanguajes();
			}
			catch (Exception ex)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Enables the paypal payment.
		/// </summary>
		private void EnablePaypalPayment()
		{
			//ClientId Envairoment variables
			AppSettings.PayPalEnvironment = PayPal.Forms.Abstractions.Enum.PayPalEnvironment.Sandbox;

			// The environment variable wins; otherwise the URL is chosen by the PayPal environment
			// set just above.
			AppSettings.PayPalApi = Environment.GetEnvironmentVariable("STORE_PAYPAL") ?? (AppSettings.PayPalEnvironment == PayPal.Forms.Abstractions.Enum.PayPalEnvironment.Production ? "https://api.paypal.com/v1/" : "https://api.sandbox.paypal.com/v1/");
			AppSettings.PayPalClientId = "YOUR_PAYPAL_CLIENT_ID";
			AppSettings.PayPalSecretCode = "YOUR_PAYPAL_SECRET";

			PayPal.Forms.CrossPayPalManager.Init(new PayPal.Forms.Abstractions.PayPalConfiguration(AppSettings.PayPalEnvironment, AppSettings.PayPalClientId)
			{
				AcceptCreditCards = false,
				MerchantName = AppSettings.BusinessId,
				MerchantPrivacyPolicyUri = "https://www.example.com/privacy",
				MerchantUserAgreementUri = "https://www.example.com/legal",
				ShippingAddressOption = PayPal.Forms.Abstractions.Enum.ShippingAddressOption.None,
				Language = AppSettings.Language
			});
		}


		#region Methods of TimeOut
		/// <summary>
		/// Hides the timeout layout first, then reruns the whole startup sequence on the main
		/// thread.
		/// </summary>
		private void Btn_Retry_Clicked(object sender, EventArgs e)
		{
			ShowTimeOut(false);
			Device.BeginInvokeOnMainThread(Retry);
		}

		/// <summary>
		/// Retries this instance.
		/// </summary>
		private async void Retry()
		{
			await ChangePage();
		}

		/// <summary>
		/// Show or hide the TimeOut layout
		/// </summary>
		/// <param name="isVisibe">If set to <c>true</c> is visibe.</param>
		private void ShowTimeOut(bool isVisibe)
		{
			sl_TimeOut.IsVisible = isVisibe;
		}

		#endregion
	}
}

/*
 * Signs a user in by email and password, Google, Facebook or anonymously, then hands control to
 * the main app. Each path calls a Renberen.Api method, writes the outcome into the shared
 * AppSettings (user details, authentication type, anonymous flag) and ends in InitApplication.
 * InitApplication saves the notification token and then either replaces the main page or pops this
 * page. AppSettings.IsPopModal drives both that choice and whether the anonymous button is shown.
 */
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.Extensions;
using ECommerce.IServices;
using ECommerce.Model;
using ECommerce.View.ForgotPassword;
using ECommerce.View.Main;
using Renberen;
using Renberen.Api;
using Renberen.Entidades;
using Renberen.Storage;
using System;
using System.Linq;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Login
{
    public partial class LoginPage : XNativeBasePageView
    {
        /// <summary>
        /// Holds the user returned by the latest email, Google or Facebook attempt; each attempt
        /// overwrites it.
        /// </summary>
        Renberen.Entidades.User user = new Renberen.Entidades.User();

        public LoginPage(String cityName, String image, String icon)
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it attaches a gesture recognizer to
            // lbl_forgotPassword, which the XAML creates.
            createEvent();

            Title = cityName;
            Icon = icon;

            loadBusinessImage();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When the page was opened modally, anonymous entry is hidden; in that case
            // InitApplication pops back instead of building the main page.
            btn_WithoutAuth.IsVisible = !AppSettings.IsPopModal;
        }

        protected async void btn_Login_Clicked(object sender, EventArgs e)
        {
            // All three buttons stay disabled while the attempt awaits and are re-enabled after
            // whichever outcome is reached, so a second tap cannot start a parallel login.
            btn_Login.IsEnabled = false;
            btn_Facebook.IsEnabled = false;
            btn_WithoutAuth.IsEnabled = false;

            // The checks run in a fixed order: both fields are non-empty, then the email format is
            // valid, and only then is the server called. Each failed check shows its own alert.
            if (!string.IsNullOrEmpty(txt_userName.Text) && !string.IsNullOrEmpty(txt_pass.Text))
            {
                if (Renberen.Function.validateEmail(txt_userName.Text))
                {
                    Renberen.Function.showLoading(true, "pleaseWait", true);

                    user = await Renberen.Api.Account.Login(txt_userName.Text, txt_pass.Text, false, sw_rememberMe.IsToggled);

                    Renberen.Function.showLoading(false, "", true);

                    if (user.IsAuthenticated)
                    {
                        // Only the typed email is copied into AppSettings.User, and the type is
                        // recorded as "store" before the page is left.
                        AppSettings.User.Email = txt_userName.Text;
                        AppSettings.IsEnteredAnonymously = false;
                        AppSettings.AuthenticationType = "store";
                        InitApplication();
                    }
                    else
                    {
                        // Only the password is cleared, so the email stays filled in for a retry.
                        txt_pass.Text = string.Empty;
                        await DisplayAlert("Error", AppResources.Extensions.Resources.GetString("incorrectEmailPassword"), "Ok");
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("invalidEmail"), "Ok");
                }
            }
            else
            {
                await DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("requiredFields"), "Ok");
            }

            btn_Login.IsEnabled = true;
            btn_Facebook.IsEnabled = true;
            btn_WithoutAuth.IsEnabled = true;
        }

        protected async void btn_WithoutAuth_Clicked(object sender, EventArgs e)
        {
            Renberen.Function.showLoading(true, "pleaseWait", true);
            try
            {
                var database = new DatabaseManager();

                // A fresh session id is set before the session is saved locally and then inserted
                // remotely, both under the fixed id "ANONIMO".
                AppSettings.SessionId = Renberen.Function.getSessionId();

                database.saveSession("ANONIMO", "", " ", " ", false, "store");

                await Sessions.InsertSession("ANONIMO");

                // Here AppSettings.User is replaced by a new object, whereas the other paths set
                // fields on the existing one.
                AppSettings.User = new Renberen.Entidades.User() { IsAuthenticated = false, Email = "ANONIMO", Id = "ANONIMO" };

                AppSettings.IsEnteredAnonymously = true;

                InitApplication();
            }
            catch (Exception) { }
            // Placed after the try/catch, so the loading indicator closes whether or not a step
            // above throws.
            Renberen.Function.showLoading(false, "", true);
        }

        private void facebook_Clicked(object sender, EventArgs e)
        {
            Renberen.Function.showLoading(true, "pleaseWait", true);
            btn_Facebook.IsEnabled = false;

            // AuthFacebookCompleted receives the result once the user finishes the Facebook flow.
            var auth = Renberen.Api.Account.loginFacebook();
            auth.Completed += AuthFacebookCompleted;

            if (auth != null)
            {
                var presenter = new OAuthLoginPresenter();
                auth.IsLoadableRedirectUri = false;
                auth.AllowCancel = true;
                auth.Title = ECommerce.Extensions.StringExtension.GetResource("login");
                // Login only opens the sign-in UI, so the button and loading state below are
                // restored straight away; AuthFacebookCompleted shows its own loading when the
                // flow completes.
                presenter.Login(auth);
            }

            btn_Facebook.IsEnabled = true;
            Renberen.Function.showLoading(false, "", true);
        }

        private void google_Clicked(object sender, EventArgs e)
        {
            // The platform's IGoogleManager implementation performs the sign-in and reports back
            // through OnLoginComplete.
            DependencyService.Get<IGoogleManager>().Login(OnLoginComplete);
        }

        async void OnLoginComplete(GoogleUser googleUser, string message)
        {
            // Success requires both an empty message and a user. Otherwise the message itself goes
            // to showError with false, while a thrown exception shows the "errorProcess" key with
            // true.
            if (string.IsNullOrEmpty(message) && googleUser != null)
            {
                try
                {
                    Renberen.Function.showLoading(true, "pleaseWait", true);

                    user = await Renberen.Api.Account.AuthenticationSocialNetworks(googleUser.Email, googleUser.Token, googleUser.Name, string.Empty, "google");

                    Renberen.Function.showLoading(false, "", true);

                    if (user.IsAuthenticated)
                    {
                        AppSettings.User.Email = googleUser.Email;
                        AppSettings.User.UserName = googleUser.Name;
                        AppSettings.User.LastName = string.Empty;
                        AppSettings.AuthenticationType = "google";
                        AppSettings.IsEnteredAnonymously = false;
                        InitApplication();
                    }
                    else
                    {
                        await DisplayAlert("Error", AppResources.Extensions.Resources.GetString("incorrectEmailPassword"), "Ok");
                    }
                }
                catch (Exception)
                {
                    Renberen.Function.showError("errorProcess", true);
                }
            }
            else
            {
                Renberen.Function.showError(message, false);
            }
        }

        void WebViewOnNavigated(object sender, WebNavigatedEventArgs e)
        {
            ExtractCodeFromUrl(e.Url);
        }

        String ExtractCodeFromUrl(string url)
        {
            if (url.Contains("code="))
            {
                return url.Split('&').FirstOrDefault(s => s.Contains("code=")).Split('=')[1];
            }
            else
            {
                return string.Empty;
            }

        }

        private void btn_Twitter_Clicked(object sender, EventArgs e)
        {
        }

        private async void AuthFacebookCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            Renberen.Function.showLoading(true, "pleaseWait", true);
            if (e.IsAuthenticated)
            {
                try
                {
                    // The same access token is used to fetch the profile fields and is sent to the
                    // server along with them. If e.IsAuthenticated is false, only the loading
                    // indicator is toggled.
                    FacebookUser fields = Renberen.Function.GetUserInfoFacebook(e.Account.Properties["access_token"]);

                    user = await Renberen.Api.Account.AuthenticationSocialNetworks(fields.email, e.Account.Properties["access_token"].ToString(), fields.first_name, fields.last_name, "facebook");

                    if (user.IsAuthenticated)
                    {
                        AppSettings.User.Email = fields.email;
                        AppSettings.User.UserName = fields.first_name;
                        AppSettings.User.LastName = fields.last_name;
                        AppSettings.AuthenticationType = "facebook";
                        AppSettings.IsEnteredAnonymously = false;
                        InitApplication();
                    }
                    else
                    {
                        await DisplayAlert("Error", AppResources.Extensions.Resources.GetString("incorrectEmailPassword"), "Ok");
                    }
                }
                catch (Exception)
                {
                    Renberen.Function.showError("errorProcess", true);
                }
            }

            Renberen.Function.showLoading(false, "", true);
        }

        private void forgotPassword_Tapped(object sender, EventArgs e)
        {
            // The forgot-password page is pushed modally and the call is not awaited.
            Navigation.PushModalAsync(new ForgotPasswordPage());
        }

        private void createEvent()
        {
            TapGestureRecognizer tapForgotPassword = new TapGestureRecognizer();
            tapForgotPassword.Tapped += forgotPassword_Tapped;
            lbl_forgotPassword.GestureRecognizers.Add(tapForgotPassword);
        }

        public void InitApplication()
        {

            // The notification token is saved on every entry path, including anonymous entry.
            Renberen.Api.UserNotification.SaveNotificationToken();

            if (!AppSettings.IsPopModal)
            {
                // Replacing MainPage discards this page and its navigation stack entirely.
                Application.Current.MainPage = new MasterDetailMainPage("", "");
            }
            else
            {
                // The flag is reset before popping, so the next successful login takes the
                // main-page path unless the flag is set again.
                AppSettings.IsPopModal = false;
                Navigation.PopModalAsync();
            }
        }

        private void loadBusinessImage()
        {
            // The logo URL is AppSettings.UrlS3 followed by the logo value; when no logo is set,
            // the embedded "logo.png" is used.
            if (!string.IsNullOrEmpty(AppSettings.Business.Logo))
            {
                img_Business.Source = AppSettings.UrlS3 + AppSettings.Business.Logo;
            }
            else
            {
                img_Business.Source = EmbeddedImage.getImageSource("logo.png");
            }
        }
    }
}

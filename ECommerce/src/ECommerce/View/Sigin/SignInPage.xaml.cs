/*
 * Registers a new account from a sign-up form and then enters the app. Tapping create account
 * first runs local checks, which stop at the first failing field. If they pass, the form values go
 * to the account-creation API. A newly created, authenticated user is stored in AppSettings with
 * authentication type "store". An already registered email or a failed request only shows a
 * message and keeps the page open.
 */
using Acr.UserDialogs;
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.Extensions;
using Renberen;
using Renberen.Entidades;
using Plugin.GoogleAnalytics;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Sigin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : XNativeBasePageView
    {
        /// <summary>
        /// Request payload for account creation, rebuilt on each click that passes validation.
        /// </summary>
        Dictionary<string, string> dataUser;
        public SignInPage(string cityName, string image, string icon)
        {
            InitializeComponent();
            Title = cityName;
            Icon = icon;
            ImageCity.Source = image;
        }

        /// <summary>
        /// Async void event handler: no network call is made unless validate() returns true.
        /// </summary>
        protected async void btn_createAccount_Clicked(object sender, EventArgs e)
        {
            User user = new Renberen.Entidades.User();
            if (validate())
            {
                // Phone number is optional, so a null entry is sent as an empty string; the other
                // text fields are guaranteed non-empty by validate().
                dataUser = new Dictionary<string, string>
                {
                    {"userName", txt_userName.Text},
                    {"lastName", txt_lastName.Text},
                    {"email", txt_eMail.Text},
                    {"password", txt_pass.Text},
                    {"phoneNumber", txt_phoneNumber.Text??""},
                    {"businessId", AppSettings.BusinessId }
                };
                //funcino para retornar el Usuario Creado en la plataforma
                using (var createTask = Renberen.Api.Account.CreateAccount(dataUser))
                {
                    // The result is awaited inside the using block, so the task is disposed only
                    // after the user has been read from it.
                    user = await createTask;
                }
                if (user.IsAuthenticated)
                {
                    // An authenticated response with Exists set means the email is already
                    // registered. It returns early, so InitApplication is skipped.
                    if (!user.Exists)
                    {
                        // Builds the session user from the form fields plus the Id and Token
                        // returned by the server, rather than storing the returned object.
                        AppSettings.User = new Renberen.Entidades.User
                        {
                            UserName = txt_userName.Text,
                            LastName = txt_lastName.Text,
                            Email = txt_eMail.Text,
                            IsAuthenticated = true,
                            Id = user.Id,
                            Token = user.Token
                        };
                        AppSettings.AuthenticationType = "store";
                    }
                    else
                    {
                        Function.showAlert("error", "emailAlreadyRegistered", true);
                        return;
                    }
                    // Reached only for a newly created account.
                    InitApplication();
                }
                else
                {
                    Function.showError("errorProcess", true);
                }
            }
        }

        /// <summary>
        /// Saves the notification token first. If the flag marks the page as shown modally, the
        /// flag is reset and the modal is popped without awaiting; otherwise the main page is
        /// replaced by a new master-detail page.
        /// </summary>
        public void InitApplication()
        {
            Renberen.Api.UserNotification.SaveNotificationToken();
            if (AppSettings.IsPopModal)
            {
                AppSettings.IsPopModal = false;
                Navigation.PopModalAsync();
            }
            else
                Application.Current.MainPage = new Main.MasterDetailMainPage("", "");
        }
        /// <summary>
        /// Checks run in a fixed order and return false at the first failure with a single alert.
        /// DisplayAlert is not awaited, so the method returns while the alert is still showing.
        /// </summary>
        private bool validate()
        {
            if (string.IsNullOrEmpty(txt_userName.Text))
            {
                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), lbl_Name.Text), "Ok");
                return false;
            }
            if (string.IsNullOrEmpty(txt_lastName.Text))
            {
                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), lbl_SurName.Text), "Ok");
                return false;
            }
            if (string.IsNullOrEmpty(txt_eMail.Text))
            {
                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), lbl_Email.Text), "Ok");
                return false;
            }
            if (string.IsNullOrEmpty(txt_pass.Text))
            {
                // The password fields have no label, so their placeholders name them in the
                // message.
                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), txt_pass.Placeholder), "Ok");
                return false;
            }
            if (string.IsNullOrEmpty(txt_ConfirmPass.Text))
            {
                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), txt_ConfirmPass.Placeholder), "Ok");
                return false;
            }
            // string.Equals is an ordinal, case-sensitive comparison. On a mismatch both password
            // boxes are cleared, so the user must retype them.
            if (!txt_pass.Text.Equals(txt_ConfirmPass.Text))
            {
                txt_pass.Text = string.Empty;
                txt_ConfirmPass.Text = string.Empty;
                DisplayAlert(StringExtension.GetResource("warning"), StringExtension.GetResource("passwordsDoNotMatch"), "Ok");
                return false;
            }
            // The email format is checked last. For example, "a@b" entered with passwords that
            // differ reports the mismatch, not an invalid email.
            if (!Function.validateEmail(txt_eMail.Text))
            {
                DisplayAlert(StringExtension.GetResource("warning"), StringExtension.GetResource("invalidEmail"), "Ok");
                return false;
            }
            return true;
        }
    }
}

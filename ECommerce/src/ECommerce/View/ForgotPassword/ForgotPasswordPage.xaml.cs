/*
 * Validates the typed email, sends it to the account API's forgotPassword call and shows whatever
 * text comes back; the close button dismisses the modal.
 */
using System;
using Renberen;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.ForgotPassword
{
    /// <summary>
    /// Asks the store to mail a password-reset link, shown modally from the login page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
        }

        private async void btn_Send_Clicked(object sender, EventArgs e)
        {
            // Trim drops surrounding spaces before the checks; a null Text stays null and is
            // caught by the empty check.
            string email = txt_Email.Text?.Trim();
            if (string.IsNullOrEmpty(email))
            {
                Function.showAlert("warning", string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString("email")), false);
                return;
            }
            if (!Function.validateEmail(email))
            {
                Function.showAlert("warning", "invalidEmail");
                return;
            }
            // The send button stays disabled for the whole request, so a second tap cannot start
            // another one, and is enabled again after either outcome.
            btn_Send.IsEnabled = false;
            Function.showLoading(true, "pleaseWait");
            // The store answers with the text to show, already in the user's language.
            string answer = await Renberen.Api.Account.forgotPassword(email);
            Function.showLoading(false);
            // An empty or null answer is the only failure signal read here; any non-empty text is
            // shown as it is.
            if (string.IsNullOrEmpty(answer))
            {
                Function.showError("errorProcess");
            }
            else
            {
                Function.showAlert("", answer, false);
            }
            btn_Send.IsEnabled = true;
        }

        private async void btn_Close_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}

using System;
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.View.AddressBook;
using ECommerce.View.GiftCard;
using ECommerce.View.Referrals;
using Renberen;
using Renberen.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Account
{
    /// <summary>
    /// The signed-in user's profile, and the way into the address book, the referrals and the
    /// gift cards.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        public AccountPage()
        {
            InitializeComponent();
            lbl_Email.Text = AppSettings.User.Email;
            txt_Name.Text = AppSettings.User.UserName;
            txt_SurName.Text = AppSettings.User.LastName;
            txt_Phone.Text = AppSettings.User.PhoneNumber;
        }

        private async void btn_Save_Clicked(object sender, EventArgs e)
        {
            if (!validate())
            {
                return;
            }
            btn_Save.IsEnabled = false;
            Function.showLoading(true, "pleaseWait");
            // An empty new password keeps the current one. The answer is already the text to
            // show: accountUpdate, incorrectPassword or errorUpdate.
            string answer = await Renberen.Api.Account.updateAccount(txt_Name.Text.Trim(), txt_SurName.Text.Trim(), txt_Phone.Text?.Trim() ?? string.Empty, txt_CurrentPassword.Text, txt_NewPassword.Text ?? string.Empty);
            if (answer == AppResources.Extensions.Resources.GetString("accountUpdate"))
            {
                Function.showSuccess(answer, false);
            }
            else
            {
                Function.showError(answer, false);
            }
            txt_CurrentPassword.Text = string.Empty;
            txt_NewPassword.Text = string.Empty;
            txt_ConfirmPassword.Text = string.Empty;
            btn_Save.IsEnabled = true;
        }

        /// <summary>
        /// Name, surnames and the current password are required; a new password must be typed
        /// twice alike. Only the first failure is shown.
        /// </summary>
        private bool validate()
        {
            string field = null;
            if (string.IsNullOrWhiteSpace(txt_Name.Text))
            {
                field = "name";
            }
            else if (string.IsNullOrWhiteSpace(txt_SurName.Text))
            {
                field = "surNames";
            }
            else if (string.IsNullOrEmpty(txt_CurrentPassword.Text))
            {
                field = "currentPassword";
            }
            if (field != null)
            {
                Function.showAlert("warning", string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString(field)), false);
                return false;
            }
            if ((txt_NewPassword.Text ?? string.Empty) != (txt_ConfirmPassword.Text ?? string.Empty))
            {
                Function.showAlert("warning", "passwordsDoNotMatch");
                return false;
            }
            return true;
        }

        private async void btn_AddressBook_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AddressBookPage());
        }

        private async void btn_Referrals_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ReferralsPage());
        }

        /// <summary>
        /// GiftCardPage looks for its NavigationPage three parents up, as the home tabs do: it
        /// goes in a tab's navigation page, in a tabbed page pushed on this page's NavigationPage.
        /// </summary>
        private async void btn_GiftCards_Clicked(object sender, EventArgs e)
        {
            string title = AppResources.Extensions.Resources.GetString("giftCards");
            var giftCards = new XNavigationPage(new GiftCardPage(title, "", "")) { BarTextColor = Color.White };
            giftCards.BarBackgroundColor = Color.FromHex("#773CAC");
            giftCards.SetTabColor(Color.FromHex("#773CAC"));
            var tabs = new XBottomTabbedPage { Title = title };
            tabs.Children.Add(giftCards);
            await Navigation.PushAsync(tabs);
        }
    }
}

/*
 * Loads the current referral offer each time the page appears, binds it as the page's data, and
 * fills the two title labels from localized templates with the offer's discount type and amount.
 * The InOtherProcess flag keeps a second load from starting while one is still awaiting. The
 * refresh button reruns the same load.
 */
using System;
using ECommerce.Extensions;
using ECommerce.IServices;
using ECommerce.View.Login;
using Renberen.Api;
using Renberen.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Referrals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferralsPage : ContentPage
    {
        ReferralVM referral = new ReferralVM();
        public bool InOtherProcess { get; private set; }

        public ReferralsPage()
        {
            InitializeComponent();
            this.BindingContext = referral;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // A call that arrives while the flag is set, such as a quick second refresh tap,
            // returns without loading anything.
            if (!InOtherProcess)
            {
                InOtherProcess = true;
                referral = await Referral.getReferral();
                this.BindingContext = referral;

                if (referral != null)
                {
                    lbl_TitleReceiver.Text = string.Format(AppResources.Extensions.Resources.GetString("enterYourFriendsEmailToInvite"),referral.TypeDiscount, referral.Amount);

                    // The sender's template depends on the redemption type: "COMPRA" in any letter
                    // case picks the purchase wording, and any other value picks the registration
                    // wording.
                    lbl_TitleTransmitter.Text = string.Format(referral.TypeRedemption.ToUpper().Equals("COMPRA") ? AppResources.Extensions.Resources.GetString("ReceiveDiscountFriendBuyTypeBuy") : AppResources.Extensions.Resources.GetString("ReceiveDiscountFriendBuyTypeRegister"), referral.TypeDiscount, referral.Amount);
                }

                InOtherProcess = false;
            }
        }
        private void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            // The refresh goes through OnAppearing, so it obeys the same in-progress guard.
            this.OnAppearing();
        }
    }
}

/*
 * Loads one gift card by id when the page first appears, then builds a button for each non-zero
 * amount, keeps the chosen amount in a field, and sends the card id with that amount to the
 * gift-card API when it is added to the cart. giftCard stays null until a load succeeds, and a
 * failed load shows the empty view instead of the content. The share button builds a site link
 * from the card id.
 */
using System;
using System.Collections.Generic;
using ECommerce.Extensions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Renberen;
using Renberen.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.GiftCardDescription
{
    /// <summary>
    /// One gift card: its image, name and amounts, added to the cart at the chosen amount or
    /// shared.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiftCardDescriptionPage : ContentPage
    {
        /// <summary>
        /// giftCardId comes from the constructor, giftCard is filled by OnAppearing and read by
        /// every handler, and amount holds the decimal of the highlighted button.
        /// </summary>
        string giftCardId;
        GiftCardVM giftCard;
        decimal amount;

        public GiftCardDescriptionPage(string giftCardId)
        {
            InitializeComponent();
            this.giftCardId = giftCardId;
        }

        /// <summary>
        /// Loads the card the first time only, so coming back from the share sheet keeps the
        /// chosen amount.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // When the load returns null, giftCard stays null, so the next appearance tries again.
            if (giftCard == null)
            {
                Function.showLoading(true, "loading");
                giftCard = await Renberen.Api.GiftCard.getGiftCardById(giftCardId);
                Function.showLoading(false);
                if (giftCard != null)
                {
                    showGiftCard();
                }
                else
                {
                    sl_Empty.IsVisible = true;
                    GeneralViews.Empty(sl_Empty);
                }
            }
        }

        private void showGiftCard()
        {
            List<decimal> amounts = new List<decimal>();
            Title = giftCard.GiftCardName ?? "";
            lbl_Name.Text = giftCard.GiftCardName ?? "";
            // A non-empty filename is joined to AppSettings.UrlS3 and turned into an ImageSource
            // by the cast; otherwise the embedded noimage.png is used.
            img_GiftCard.Source = !string.IsNullOrEmpty(giftCard.GiftCardFilename) ? (ImageSource)(AppSettings.UrlS3 + giftCard.GiftCardFilename) : EmbeddedImage.getImageSource("noimage.png");

            // As on the gift-card list: the amounts above zero, in the order one to five.
            foreach (var value in new[] { giftCard.GiftCardMountOne, giftCard.GiftCardMountTwo, giftCard.GiftCardMountThree, giftCard.GiftCardMountFour, giftCard.GiftCardMountFive })
            {
                // For example amounts 10, 0, 25, 0, 50 give three buttons: 10, 25 and 50.
                if (value > 0)
                {
                    amounts.Add(value);
                }
            }
            sl_Amounts.Children.Clear();
            foreach (var value in amounts)
            {
                Button btn_Amount = new Button();
                btn_Amount.Text = $"{AppSettings.Business.MainCurrencySymbol} {value}";
                // The amount travels in the button's BindingContext as a boxed decimal, which
                // selectAmount unboxes.
                btn_Amount.BindingContext = value;
                btn_Amount.CornerRadius = 20;
                btn_Amount.Clicked += amount_Clicked;
                sl_Amounts.Children.Add(btn_Amount);
            }
            // The first amount is preselected; with none, Amount stays 0 and nothing is shown.
            if (amounts.Count > 0)
            {
                selectAmount(sl_Amounts.Children[0] as Button);
            }
            sl_Content.IsVisible = true;
        }

        private void amount_Clicked(object sender, EventArgs e)
        {
            selectAmount(sender as Button);
        }

        /// <summary>
        /// Highlights the chosen amount in green, as the chips of the gift-card list do.
        /// </summary>
        private void selectAmount(Button selected)
        {
            // Every amount button is reset to grey first, so exactly one is highlighted after the
            // call.
            foreach (Button item in sl_Amounts.Children)
            {
                item.BackgroundColor = Color.FromHex("#c4c4c4");
                item.TextColor = Color.FromHex("#303030");
            }
            selected.BackgroundColor = Color.FromHex("#119e5a");
            selected.TextColor = Color.White;
            // The unboxing cast holds because each button's BindingContext is the decimal set in
            // showGiftCard.
            amount = (decimal)selected.BindingContext;
        }

        private async void btn_AddToCart_Clicked(object sender, EventArgs e)
        {
            // The add button stays disabled until the API answers, and a success also refreshes
            // the cart badge count.
            btn_AddToCart.IsEnabled = false;
            GeneralViews.Animation(btn_AddToCart);
            Function.showLoading(true, "addingToCart");
            if (await Renberen.Api.GiftCard.insertGiftCard(giftCard.GiftCardId, amount))
            {
                Function.showSuccess("addedToCart");
                await GeneralViews.SetBadgeQuantityItemCart();
            }
            else
            {
                Function.showError("errorProcess");
            }
            btn_AddToCart.IsEnabled = true;
        }

        private async void btn_Share_Clicked(object sender, EventArgs e)
        {
            GeneralViews.Animation(btn_Share);
            btn_Share.IsEnabled = false;
            var options = new ShareOptions
            {
                ChooserTitle = giftCard.GiftCardName ?? ""
            };
            // The link is the business site URL followed by /GiftCard/Detail/ and the card id, so
            // id 7 ends in /GiftCard/Detail/7.
            var message = new ShareMessage
            {
                Url = $"{AppSettings.Business.SiteURL}/GiftCard/Detail/{giftCard.GiftCardId}",
                Title = giftCard.GiftCardName ?? ""
            };
            await CrossShare.Current.Share(message, options);
            // The share button is enabled again only after the share sheet's task completes.
            btn_Share.IsEnabled = true;
        }
    }
}

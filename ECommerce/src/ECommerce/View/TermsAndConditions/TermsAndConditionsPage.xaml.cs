using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.TermsAndConditions
{
    /// <summary>
    /// The store's terms for online purchases, opened modally from the payment pages.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPage : ContentPage
    {
        public TermsAndConditionsPage()
        {
            InitializeComponent();
        }

        private async void btn_Close_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}

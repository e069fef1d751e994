/*
 * Builds a bottom tabbed page for one product code, with a description tab holding
 * ProductCombosPage and a comments tab holding CommentsPage, each wrapped in its own green-barred
 * navigation page. When the selected tab changes, changePage calls that tab's selectedPage
 * callback, if set, and sets the outer title to match.
 */
using AppResources;
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.View.ProductCombos;
using ECommerce.View.ProductComments;
using ECommerce.View.Products;
using System;
using System.Text;
using Xamarin.Forms;

namespace ECommerce.View.ProductsComboTabbed
{
    public class ProductsComboTabbedPage : XBottomTabbedPage
    {
        public ProductsComboTabbedPage(string productCode)
        {
            var PageProductCombo = new XNavigationPage(new ProductCombosPage(AppResources.Extensions.Resources.GetString("description"), "", "description.png",productCode))
            {
                BarTextColor = Color.White,
            };
            PageProductCombo.BarBackgroundColor = Color.FromHex("#119e5a");
            this.Children.Add(PageProductCombo);

            var PageComments = new XNavigationPage(new CommentsPage(AppResources.Extensions.Resources.GetString("comments"), "", "comments.png",productCode))
            {
                BarTextColor = Color.White
            };
            PageComments.BarBackgroundColor = Color.FromHex("#119e5a");
            this.Children.Add(PageComments);
            this.CurrentPageChanged += changePage;
            NavigationPage.SetBackButtonTitle(this, "#119e5a");
            this.BarTextColor = Color.FromHex("#00c4a6");
            Title = AppResources.Extensions.Resources.GetString("description");
        }

        private void changePage(object sender, EventArgs e)
        {
            var nav = this.CurrentPage as XNavigationPage;
            // Both tabs added in the constructor are XNavigationPage, so the cast matches them.
            // The type checks look at the page currently shown inside that tab. If another page
            // has been pushed on top, neither branch runs and the title stays as it was.
            if (nav.CurrentPage is ProductCombosPage)
            {
                (nav.CurrentPage as ProductCombosPage).selectedPage?.Invoke();
                Title = AppResources.Extensions.Resources.GetString("description");
            }
            else if (nav.CurrentPage is CommentsPage)
            {
                (nav.CurrentPage as CommentsPage).selectedPage?.Invoke();
                Title = AppResources.Extensions.Resources.GetString("comments");
            }
        }
    }
}

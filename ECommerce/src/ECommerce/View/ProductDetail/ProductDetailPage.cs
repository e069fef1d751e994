/*
 * Builds a bottom-tabbed product screen with description, detail and comments tabs, each a page
 * wrapped in its own navigation stack and given the same product code. When the selected tab
 * changes, the handler lets the newly shown page react through its optional selectedPage callback
 * and sets the shared title to match the tab.
 */
using System;
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.View.ProductComments;
using ECommerce.View.ProductDescription;
using Xamarin.Forms;

namespace ECommerce.View.ProductDetail
    {
    public class ProductDetailPage : XBottomTabbedPage
        {
        /// <summary>
        /// Children are added in order, so the description tab comes first, then detail, then
        /// comments.
        /// </summary>
        public ProductDetailPage(string productCode)
            {
            // 1
            var descriptionPage = new XNavigationPage(new DescriptionPage(AppResources.Extensions.Resources.GetString("description"),
                "", "description.png", productCode)) { BarTextColor = Color.White };
            descriptionPage.BarBackgroundColor = Color.FromHex("#119e5a");
            Children.Add(descriptionPage);
            // 2
            var detailPage = new XNavigationPage(new DetailPage(AppResources.Extensions.Resources.GetString("detail"),
                "", "detail.png", productCode)) { BarTextColor = Color.White };
            detailPage.BarBackgroundColor = Color.FromHex("#119e5a");
            Children.Add(detailPage);
            // 3
            var commentsPage = new XNavigationPage(new CommentsPage(AppResources.Extensions.Resources.GetString("comments"),
                "", "comments.png", productCode)) { BarTextColor = Color.White };
            commentsPage.BarBackgroundColor = Color.FromHex("#119e5a");
                Children.Add(commentsPage);
                    
                    
                        // The handler is attached after all three children are added.
                        CurrentPageChanged += changePage;
                        NavigationPage.SetBackButtonTitle(this, "#119e5a");
            BarBackgroundColor = Color.FromHex("#ededed");
             BarTextColor = Color.FromHex("#2d2d2d");
                        // This title matches the first tab, which is shown before any tab change
                        // has run the handler.
                        Title = AppResources.Extensions.Resources.GetString("description");
            }

        void changePage(object sender, EventArgs e)
            {

            // Each tab is a navigation wrapper, so the content page is found through its
            // CurrentPage. If another page has been pushed on that tab's stack, no branch matches,
            // and the title stays unchanged.
            var navPage = CurrentPage as XNavigationPage;
            if (navPage.CurrentPage is DescriptionPage)
                {
                (navPage.CurrentPage as DescriptionPage).selectedPage?.Invoke();

                Title = AppResources.Extensions.Resources.GetString("description");
                }
            else if (navPage.CurrentPage is DetailPage)
                {
                (navPage.CurrentPage as DetailPage).selectedPage?.Invoke();

                Title = AppResources.Extensions.Resources.GetString("detail");
                }

            else if (navPage.CurrentPage is CommentsPage)
                {
                (navPage.CurrentPage as CommentsPage).selectedPage?.Invoke();

                Title = AppResources.Extensions.Resources.GetString("comments");
                }

            }
        }
    }

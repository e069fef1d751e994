/*
 * Shows a product's comments five to a page and lets authenticated users post a new comment.
 * OnAppearing fetches the product by code, then CreatePaginationLayout rebuilds the page-number
 * strip and fills the shared pagination field, which ShowComments then reads, so that order
 * matters. The isRefreshing flag stops a second load from starting while one is running, whether
 * the call comes from the framework, the refresh icon or the selectedPage delegate. Posting a
 * comment checks the form, calls the comment API and clears the text fields on success.
 */
using ECommerce.CustomControl.RatingStars;
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.Model;
using ECommerce.View.ShoppingCart;
using Renberen.Api;
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Renberen;

namespace ECommerce.View.ProductComments
{
    public partial class CommentsPage : ContentPage
    {
        //list Comments by product
        ProductVM product = null;
        /// <summary>
        /// Comments of the last loaded product; they stay null until a product loads.
        /// </summary>
        List<CommentVM> list_comments = null;
        /// <summary>
        /// Comments split into pages of five by CreatePaginationLayout; null when there are no
        /// comments.
        /// </summary>
        List<List<CommentVM>> pagination = null;
        string productCode;
        /// <summary>
        /// Zero-based index of the page shown, set by page taps and shown again on each reload.
        /// </summary>
        int currentApge = 0;
        /// <summary>
        /// Set on entry to OnAppearing and cleared at its end, so re-entrant calls do nothing.
        /// </summary>
        bool isRefreshing=false;
        public delegate void SelectedPage();
        /// <summary>
        /// Invoking this delegate reruns OnAppearing through SelectedPageEvent.
        /// </summary>
        public SelectedPage selectedPage;
        public CommentsPage(string cityName, string image, string icon,string _productCode)
        {
            InitializeComponent();
            Title = cityName;
            Icon = icon;
            ImageCity.Source = image;
            productCode = _productCode;
            selectedPage = SelectedPageEvent;

        }

        protected override async void OnAppearing()
        {
            // A call made while a load is still in progress returns at once.
            if (!isRefreshing)
            {
                isRefreshing = true;
                base.OnAppearing();
                Function.showLoading(true, "pleaseWait", true);


                try
                {
                    // The comment form is shown only to authenticated users.
                    if (!AppSettings.User.IsAuthenticated)
                    {

                        content_CommentsForm.IsVisible = false;
                    }
                    else
                    {
                        content_CommentsForm.IsVisible = true;

                    }

                    // The product is fetched again on every appearance; a null result leaves the
                    // current display as it was.
                    product = await ProductsApi.getProduct(productCode);
                    if (product != null)
                    {
                        list_comments = product.Comments;
                        // Pagination must be rebuilt before ShowComments, which reads the
                        // pagination field.
                        sl_Comments_Up.Children.Clear();
                        sl_Comments_Up.Children.Add(CreatePaginationLayout());
                        ConfigRating();
                        ShowComments(currentApge);
                    }



                }
                catch (Exception)
                {
                }
                // Reached after success or after any caught exception, so the overlay is hidden
                // and the guard is reset.
                Function.showLoading(false, "", true);
                isRefreshing = false;
            }

        }

        void SelectedPageEvent()
        {
            OnAppearing();
        }


        /// <summary>
        /// The page is a zero-based index into pagination; with 12 comments the pages hold 5, 5 and
        /// 2, and page 2 shows the last two.
        /// </summary>
        void ShowComments(int page)
        {
            sl_ContentComments.Children.Clear();
            if (pagination != null && pagination.Count > 0)
            {
                foreach (var item in pagination[page])
                {
                    StackLayout sl_Comment = new StackLayout();
                    Label lbl_name, lbl_ResumeComment, lbl_commentBody;
                    RatingStars ratingControl;
                    Label lbl_resume;

                    lbl_ResumeComment = new Label();
                    lbl_commentBody = new Label();
                    ratingControl = new RatingStars();
                    lbl_name = new Label();

                    lbl_resume = new Label();

                    sl_Comment.Padding = new Thickness(10);
                    sl_Comment.BackgroundColor = Color.White;
                    lbl_ResumeComment.FontAttributes = Xamarin.Forms.FontAttributes.Italic;
                    lbl_name.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
                    ratingControl.ItemCount = 5;
                    ratingControl.Margin = new Thickness(0, 10, 0, 0);
                    ratingControl.IsReadonly = true;
                    ratingControl.RatedFill = Color.FromHex("#773CAC");
                    ratingControl.UnRatedFill = Color.Gray;
                    ratingControl.RatedStroke = Color.FromHex("#773CAC");
                    lbl_resume.Text = item.Resume;
                    lbl_name.Text = AppResources.Extensions.Resources.GetString("By") + " " + item.NickName;
                    // Dates use a day-first format.
                    lbl_ResumeComment.Text = item.Date.ToString("dd/MM/yyyy HH:mm:ss");
                    ratingControl.Rating = (float)item.Points;
                    lbl_commentBody.Text = item.Comment;

                    sl_Comment.Children.Add(lbl_resume);
                    sl_Comment.Children.Add(lbl_name);
                    sl_Comment.Children.Add(lbl_ResumeComment);
                    sl_Comment.Children.Add(ratingControl);
                    sl_Comment.Children.Add(lbl_commentBody);
                    sl_ContentComments.Children.Add(sl_Comment);


                }
            }
        }

        async void Btn_Comments_Clicked(object sender, EventArgs e)
        {
            // The rating is checked first, so a missing score gets its own message even when text
            // fields are empty too.
            if (string.IsNullOrEmpty(txt_Nombre.Text) || string.IsNullOrEmpty(txt_Resume.Text) || string.IsNullOrEmpty(txt_commment.Text) || rating.Rating <= 0)
            {
                if (rating.Rating <= 0)
                {
                    await DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("scoreRequired"), "Ok");
                }
                else
                {
                    await DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("allFields"), "Ok");
                }
            }
            else
            {
                Function.showLoading(true, "pleaseWait", true);
                busy_comments.IsRunning = true;
                busy_comments.IsVisible = true;
                // Sends a null product code if no product has been loaded.
                bool resp = await Renberen.Api.Comment.createComment(txt_Nombre.Text, txt_Resume.Text, txt_commment.Text,
                                                             product?.ProductCode, rating.Rating);
                busy_comments.IsRunning = false;
                busy_comments.IsVisible = false;
                Function.showLoading(false, "", true);
                if (resp)
                {
                    // Only the text fields are cleared and the list is not reloaded, so the new
                    // comment appears on the next load.
                    ClearAll();
                }
                else
                    await DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("checkInternetConnection"), "Ok");
            }
        }


        /// <summary>
        /// The rating control is left at its current value.
        /// </summary>
        void ClearAll()
        {
            txt_commment.Text = string.Empty;
            txt_Nombre.Text = string.Empty;
            txt_Resume.Text = string.Empty;
        }

        void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            OnAppearing();
        }

        void IconCart_Clicked(object sender, EventArgs e)
        {
            // The navigation page three levels up is passed to the cart and used to push it.
            ShoppingCartPage shopping = new ShoppingCartPage(AppResources.Extensions.Resources.GetString("cart"),"","shoppingcart.png", Parent.Parent.Parent as NavigationPage);
            XNavigationPage navigationPage = new XNavigationPage(shopping);
            navigationPage.BarTextColor = Color.FromHex("#f4f4f4");
            navigationPage.BarBackgroundColor = Color.FromHex("#007fc4");
            navigationPage.SetTabColor(Color.FromHex("#007fc4"));
            (Parent.Parent.Parent as NavigationPage).PushAsync(shopping);
        }

        public StackLayout CreatePaginationLayout()
        {
            StackLayout sl;
            sl = new StackLayout();
            // With a null or empty list there are no pages.
            pagination = null;
            if (list_comments != null && list_comments.Count > 0)
            {
                try
                {
                    // Grouping by index / 5 puts indices 0 to 4 on page 0 and 5 to 9 on page 1;
                    // for example, 7 comments give pages of 5 and 2.
                    pagination = list_comments.Select((x, index) => new { x, index }).GroupBy(x => x.index / 5).Select(x => x.Select(y => y.x).ToList()).ToList();
                    // One tappable page number per page; a tap shows that page.
                    sl.Orientation = StackOrientation.Horizontal;
                    for (int i = 0; i < pagination.Count; i++)
                    {
                        // Each handler needs its own copy of the loop variable; capturing i
                        // directly would give every tap pagination.Count.
                        int page = i;
                        var lbl_page = new Label { Text = (i + 1).ToString(), Padding = new Thickness(10, 5) };
                        var tap = new TapGestureRecognizer();
                        tap.Tapped += (sender, e) => { currentApge = page; ShowComments(page); };
                        lbl_page.GestureRecognizers.Add(tap);
                        sl.Children.Add(lbl_page);
                    }
                }
                catch (Exception)
                {

                }
            }
            return sl;
        }

        void ConfigRating()
        {
        }
    }
}

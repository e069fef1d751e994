/*
 * Shows the user's orders as a list and, when one is picked, a detail pane with header totals and
 * product rows built in code. The panes are children 0 and 1 of contentGroup. Currentpage and
 * PreviousPage choose which child slides in and which slides out. Selecting an order, tapping the
 * back area and pressing refresh all work through loadPage, loadDetail or OnAppearing. Tapping a
 * product row opens that product's page.
 */
using ECommerce.CustomControl;
using ECommerce.Extensions;
using ECommerce.Model;
using ECommerce.View.MethodPayment;
using ECommerce.View.ProductDetail;
using ECommerce.View.ProductsComboTabbed;
using FFImageLoading.Forms;
using Renberen;
using Renberen.Api;
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Orden
{
  public partial class OrdenPage : ContentPage
  {
    private List<OrderVM> orders = new List<OrderVM>();

    /// <summary>
    /// Index into contentGroup.Children of the pane to show (0 list, 1 detail); PreviousPage is the
    /// pane to hide, and both must be valid indexes.
    /// </summary>
    private int Currentpage = 0;
    private int PreviousPage = 0;
    public bool OnAnotherPage { get; private set; }
    private bool isRefreshing;
    private TapGestureRecognizer tap;
    /// <summary>
    /// Order whose details the detail pane shows; loadDetail does nothing while this is null.
    /// </summary>
    private OrderVM OrderSelected;
    private List<OrderDetailVM> orderDetails;

    public OrdenPage()
    {
      InitializeComponent();

      tap = new TapGestureRecognizer();
      tap.Tapped += stBack_Tapped;
      stBack.GestureRecognizers.Add(tap);
    }

    /// <summary>
    /// Returns from the detail pane (1) to the list (0).
    /// </summary>
    private void stBack_Tapped(object sender, EventArgs e)
    {
      Currentpage = 0;
      PreviousPage = 1;
      loadPage();
    }

    protected async override void OnAppearing()
    {
      // The reload is skipped while isRefreshing is set, and the flag is cleared on every call.
      if (!isRefreshing)
      {
        base.OnAppearing();
        // Runs before the await, so the current pane is shown while orders are still loading.
        loadPage();
        orders = await Order.getOrderUser();
        // Newest first by LastModified. A failed request gives an empty list.
        lvOrders.ItemsSource = orders?.OrderByDescending(order => order.LastModified).ToList();
      }
      isRefreshing = false;
    }

    private void lvOrders_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      // The selection is cleared so the same order can be chosen again; that deselection gives
      // null here and is ignored.
      if (e.SelectedItem == null)
        return;
      // A selected item that is not an OrderVM gives null, and loadDetail then skips it.
      OrderSelected = e.SelectedItem as OrderVM;
      lvOrders.SelectedItem = null;
      Currentpage = 1;
      PreviousPage = 0;
      loadPage();
    }

    private void openProduct_Tapped(object sender, EventArgs e)
    {
      // The row's BindingContext is the OrderDetailVM assigned when populateproduct built it.
      var product = (sender as Xamarin.Forms.View).BindingContext as OrderDetailVM;
      OnAnotherPage = true;
      // Only "COMBO" opens the tabbed combo page; "PRODUCT" and every other type open the product
      // detail page.
      switch (product.ProductType)
      {
        case "COMBO":
          Navigation.PushAsync(new ProductsComboTabbedPage(product.IdReference));
          break;
        case "PRODUCT":
          Navigation.PushAsync(new ProductDetailPage(product.IdReference));
          break;
        default:
          Navigation.PushAsync(new ProductDetailPage(product.IdReference));
          break;
      }
    }

    private async void Icon_refresh_Clicked(object sender, EventArgs e)
    {
      Function.showLoading(true, "pleaseWait");
      // On the list pane OnAppearing refetches the orders, and on the detail pane the selected
      // order's lines are fetched again; other values do nothing.
      switch (Currentpage)
      {
        case 0:
          OnAppearing();
          break;
        case 1:
          await loadDetail();
          break;
        default:
          break;
      }
      Function.showLoading(false, "");
    }

    private void loadPage()
    {
      // Order matters: the back label is updated, the previous pane is slid out, then the current
      // one is shown.
      actionButtons();

      unloadPage();

      StackLayout Current = contentGroup.Children[Currentpage] as StackLayout;
      // The fade and slide start without being awaited, so they run together; translating to x = 0
      // undoes the offscreen shift from unloadPage.
      Current.FadeTo(1, 150, Easing.BounceIn);
      Current.TranslateTo(0, 0, 250, Easing.BounceIn);
      Current.IsVisible = true;

      switch (Currentpage)
      {
        case 0:
          stBack.IsVisible = false;
          break;
        case 1:
          loadDetail();
          stBack.IsVisible = true;
          break;
        default:
          break;
      }
    }

    private async Task loadDetail()
    {
      if (OrderSelected != null)
      {
        Function.showLoading(true, "pleaseWait");
        // The header labels are zeroed and then refilled from OrderSelected, and the product rows
        // are rebuilt from the fetched list.
        orderDetails = await Order.getOrderDetail(OrderSelected.OrderId);
        clearHeaderOrder();
        populateHeaderOrder(OrderSelected);
        populateproduct(orderDetails);
        Function.showLoading(false, "");
      }
    }

    private void populateproduct(List<OrderDetailVM> order_Detail)
    {
      // Clearing first keeps a refresh from adding duplicate rows; a null list leaves the pane
      // empty.
      product_Content.Children.Clear();

      if (order_Detail != null)
      {
        TapGestureRecognizer tapView;
        foreach (var Product in order_Detail)
        {
          tapView = new TapGestureRecognizer();
          StackLayout FrameContent = new StackLayout();
          StackLayout PriceContent = new StackLayout();
          StackLayout contentMain = new StackLayout();
          StackLayout NumberContent = new StackLayout();

          // Line total is (UnitPriceAmount - UnitDiscountAmount) * Quantity, so price 10, discount
          // 2 and quantity 3 give 24; the int cast drops any fractional quantity.
          ItemCart context = new ItemCart
          {
            Product = new ProductVM
            {
              ProductCode = Product.GroupItemID,
              Quantity = Product.QtyGeneralProduct,
              Price = Product.UnitPriceAmount,
              WithDiscount = Product.UnitDiscountAmount > 0,
              DiscountValue = Product.UnitDiscountAmount
            },
            TotalPrice = (Product.UnitPriceAmount - Product.UnitDiscountAmount) * Product.Quantity,             
            OrderDetail = Product,
            Quantity = (int)(Product.Quantity)
          };
          NumberContent.Orientation = StackOrientation.Horizontal;
          NumberContent.HorizontalOptions = LayoutOptions.End;
          var description = populateDetail(Product, context);
          // An empty ImageUrl passes null, which makes getImage use the placeholder; otherwise the
          // path is appended to AppSettings.UrlS3.
          CachedImage image = getImage(string.IsNullOrEmpty(Product.ImageUrl) ? null : AppSettings.UrlS3 + Product.ImageUrl, 90);

          tapView = new TapGestureRecognizer();
          tapView.Tapped += openProduct_Tapped;
          // openProduct_Tapped reads this context to find the product to open.
          contentMain.BindingContext = Product;
          contentMain.GestureRecognizers.Add(tapView);
          contentMain.BackgroundColor = Color.White;
          FrameContent.Orientation = StackOrientation.Horizontal;
          PriceContent.Orientation = StackOrientation.Horizontal;
          PriceContent.HorizontalOptions = LayoutOptions.CenterAndExpand;
          PriceContent.Padding = new Thickness(5);
          PriceContent.Children.Add(getLabel($"{AppResources.Resources.Resources.price} : ", "#999999"));
          // With a discount the original price is underlined, followed by the offer label and the
          // reduced price (10 and 2 show "8").
          if (!context.Product.WithDiscount)
          {
            var price = getLabel("", "#4d4d4d");
            price.BindingContext = context;
            // The doubled braces leave a literal {0} for the binding's format, so a price of 10
            // reads as the currency symbol, a space and 10.
            price.SetBinding(Label.TextProperty, "Product.Price", BindingMode.OneWay, null, $"{AppSettings.Business.MainCurrencySymbol} {{0}}");
            PriceContent.Children.Add(price);
          }
          else
          {
            var past_price = getLabel("", "#4d4d4d", true);
            past_price.BindingContext = context;
            past_price.SetBinding(Label.TextProperty, "Product.Price", BindingMode.OneWay, null, $"{AppSettings.Business.MainCurrencySymbol} {{0}}");
            PriceContent.Children.Add(past_price);

            var offer = getLabel($"{AppResources.Resources.Resources.offer} : ", "#999999");
            offer.BindingContext = context;
            PriceContent.Children.Add(offer);

            var this_price = getLabel("", "#4d4d4d");
            this_price.BindingContext = context;
            this_price.Text = (context.Product.Price - context.Product.DiscountValue).ToString();
            PriceContent.Children.Add(this_price);
          }

          PriceContent.Children.Add(getLabel($"{AppResources.Resources.Resources.total} : ", "#999999"));

          var totalPrice = getLabel("", "#4d4d4d");
          totalPrice.BindingContext = context;
          totalPrice.SetBinding(Label.TextProperty, "TotalPrice", BindingMode.OneWay, null, $"{AppSettings.Business.MainCurrencySymbol} {{0}}");
          PriceContent.Children.Add(totalPrice);

          FrameContent.Children.Add(image);
          FrameContent.Children.Add(description);
          // Each row stacks an empty right-aligned strip, then the image and description side by
          // side, then the price line.
          contentMain.Children.Add(NumberContent);
          contentMain.Children.Add(FrameContent);
          contentMain.Children.Add(PriceContent);
          product_Content.Children.Add(contentMain);
        }
      }
    }

    private StackLayout populateDetail(OrderDetailVM product, ItemCart context)
    {
      // Builds the name and quantity labels; a null product returns an empty stack.
      StackLayout content = new StackLayout();
      Label lblName = new Label();
      Label lblQuantity = new Label();
      content.HorizontalOptions = LayoutOptions.FillAndExpand;
      if(product != null)
      {
        lblName.Text = product.Description;        
        lblName.TextColor = Color.FromHex("#4d4d4d");
        lblName.FontAttributes = FontAttributes.Bold;
        // The new label has no BindingContext yet, so this sets it to the IdReference text alone.
        lblName.BindingContext = lblName.BindingContext?.ToString() + product.IdReference;        
        
        lblQuantity.TextColor = Color.FromHex("#4d4d4d");
        lblQuantity.Text = $"{AppResources.Resources.Resources.quantity} : {product.Quantity}";
        lblQuantity.FontAttributes = FontAttributes.Bold;
        lblQuantity.Margin = new Thickness(0, 10, 0, 0);
        lblQuantity.HorizontalOptions = LayoutOptions.Start;        

        content.Children.Add(lblName);
        content.Children.Add(lblQuantity);

        context.IsChanged = false;
      }

      return content;
    }

    private CachedImage getImage(string urlImage, int hw)
    {
      // Square image of hw by hw, downsampled to that size and scaled to fit.
      CachedImage image = new CachedImage()
      {
        DownsampleToViewSize = true,
        WidthRequest = hw,
        HeightRequest = hw,
      };

      image.Source = string.IsNullOrEmpty(urlImage) ? EmbeddedImage.getImageSource("noimage.png") : urlImage;
      image.Aspect = Aspect.AspectFit;
      return image;
    }

    private CustomLabel getLabel(string title, string textColor, bool underline = false)
    {
      // Bold CustomLabel whose colour is parsed from the hex string.
      return (new CustomLabel
      {
        TextColor = Color.FromHex(textColor),
        FontAttributes = FontAttributes.Bold,
        Text = title,
        Underline = underline,
      });
    }

    public void populateHeaderOrder(OrderVM order)
    {
      // SubTotal 100, DiscountAmount 10, ShippingDiscount 5 and TaxAmount 12 show 97; with
      // ShippingAmount 20 and ShippingTax 3 the shipping label shows 23 and the total 120.
      lbl_subTotal.Text = $" {AppSettings.Business.MainCurrencySymbol} {order.SubTotal - (order.DiscountAmount + order.ShippingDiscount) + order.TaxAmount} ";
      lbl_Shipping.Text = $" {AppSettings.Business.MainCurrencySymbol} {order.ShippingAmount + order.ShippingTax} ";
      lbl_ShippingDiscount.Text = $" {AppSettings.Business.MainCurrencySymbol} {order.ShippingDiscount} ";
      lbl_Total.Text = $" {AppSettings.Business.MainCurrencySymbol} {order.SubTotal - (order.DiscountAmount + order.ShippingDiscount) + ((order.ShippingTax + order.ShippingAmount)) + order.TaxAmount} ";
    }

    public void clearHeaderOrder()
    {
      // Reset to "0" with no currency symbol before populateHeaderOrder refills them.
      lbl_subTotal.Text = "0";
      lbl_Shipping.Text = "0";
      lbl_ShippingDiscount.Text = "0";
      lbl_Total.Text = "0";
    }

    private void unloadPage()
    {
      // The old pane fades and slides left by the main page's width, but its IsVisible is left
      // unchanged.
      StackLayout previous = contentGroup.Children[PreviousPage] as StackLayout;
      previous.FadeTo(0, 150, Easing.BounceOut);
      previous.TranslateTo(-1 * Application.Current.MainPage.Width, 0, 250, Easing.BounceOut);
    }

    private void actionButtons()
    {
      // The back label appears with the localized "back" text on any pane after the list.
      if (Currentpage > 0)
      {
        lblBack.Text = AppResources.Extensions.Resources.GetString("back");
        lblBack.IsVisible = true;
      }
      else
      {
        lblBack.IsVisible = false;
      }
    }
  }

}

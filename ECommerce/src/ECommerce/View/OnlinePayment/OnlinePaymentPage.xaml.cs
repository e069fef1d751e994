/*
 * A checkout payment page collects card details, validates them, and runs a card payment for the
 * entered amount against the current order. The send button drives the flow: validate, build an
 * order dictionary with the card fields encrypted, record the payment request, fetch the order
 * header, charge the card, then check the gateway's hash before converting the order to paid.
 * Progress and errors are shown in a log panel with a progress bar. Failed charges are recorded
 * locally and may end the session. OnAnotherPage lets the page tell a return from its own modal or
 * camera capture apart from a normal appearance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ECommerce.Encryptor;
using ECommerce.IServices;
using ECommerce.View.Checkout;
using ECommerce.View.TermsAndConditions;
using Renberen;
using Renberen.Api;
using Renberen.DbContext;
using Renberen.Entidades;
using Renberen.Storage;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Xamarin.Forms.Image;

namespace ECommerce.View.OnlinePayment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnlinePaymentPage : ContentPage, INotifyPropertyChanged
    {

        /// <summary>
        /// Order header fetched after the payment request is recorded; ProcessPayment reads its
        /// OrderId, so it must be set before a charge.
        /// </summary>
        OrderVM order;
        /// <summary>
        /// Each picker shows the keys of one of these maps, and the selected key is looked up to
        /// get the value sent on, such as a localized month name mapping to "03".
        /// </summary>
        Dictionary<string, string> dic_ExpirationMonth = new Dictionary<string, string>();
        Dictionary<string, string> dic_Expirationyear = new Dictionary<string, string>();
        Dictionary<string, string> dic_CardType = new Dictionary<string, string>();

        CheckoutFunctions CheckFunt;
        /// <summary>
        /// Set to true before opening the terms modal or the card camera, so the next OnAppearing
        /// skips base.OnAppearing, and reset there afterwards.
        /// </summary>
        public bool OnAnotherPage;
        private decimal _amount;


        /// <summary>
        /// Assigning through the setter raises a change notification for "Total" rather than for
        /// Amount.
        /// </summary>
        private decimal Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged("Total");
            }
        }

        public OnlinePaymentPage()
        {

            BindingContext = this;
            InitializeComponent();


            CheckFunt = new CheckoutFunctions(this);
            populateData();

        }

        protected override void OnAppearing()
        {
            if (!OnAnotherPage)
            {
                base.OnAppearing();
            }
            // A card number returned by the camera capture service replaces the field; a null
            // result keeps whatever the user typed.
            txt_NumberCard.Text = DependencyService.Get<ICardService>().GetCardNumber() ?? txt_NumberCard.Text;
            OnAnotherPage = false;
            Function.showLoading(false);
        }

        private async void btn_sendOrder_Clicked(System.Object sender, System.EventArgs e)
        {

            var dataOrder = new Dictionary<string, string>();
            var db = new DatabaseManager();
            NameValueCollection query = new NameValueCollection();
            var badResponse = false;
            var txtValidation = string.Empty;

            // The button stays disabled for the whole async flow so a second tap cannot start
            // another charge; it is re-enabled at the end on every path that returns normally.
            btn_sendOrder.IsEnabled = false;

            if (validate())
            {
                initLogs();
                addLogs(AppResources.Extensions.Resources.GetString("compilingData"), 0, Color.DarkGray);

                // Builds the order payload before any server call; it also awaits the device
                // location used for the transaction origin.
                dataOrder = await getDataOrder();

                addLogs(AppResources.Extensions.Resources.GetString("changingOrderStatus"), 25, Color.DarkGray);


                // Writes the backing field directly, so no "Total" notification is raised here; a
                // text that does not parse leaves the amount at 0 and skips the payment block.
                _amount = 0;
                decimal.TryParse(txt_MountPayable.Text, out _amount);

                if (Amount > 0)
                {
                    // Records the payment request on the server with the serialized order, client
                    // IP and amount; a false result stops the flow before any card is charged.
                    if (await Renberen.Api.Checkout.InsertOrderPayment(JsonConvert.SerializeObject(dataOrder), Function.getIp(), Amount.ToString()))
                    {
                        addLogs(AppResources.Extensions.Resources.GetString("processingPayment"), 40, Color.DarkGray);
                        order = await Cart.getOrderHeaderPayment();

                        if (order != null)
                        {
                            query = ProcessPayment(Amount);
                            // Rebuilds the string the gateway signs: its reply fields joined with
                            // "|" in a fixed order, followed by the business POS key. The order
                            // and separator must match exactly or the MD5 comparison below fails.
                            txtValidation = $"{query["orderid"]}|{query["amount"]}|{query["response"]}|{query["transactionid"]}|{query["avsresponse"]}|{query["cvvresponse"]}|{query["time"]}|{AppSettings.Business.POSPrivateKey}";

                            // The charge counts as approved when the response code is "1" and the
                            // returned hash equals the MD5 of the rebuilt string; anything else
                            // goes to the failure branch.
                            if (query["response"] == "1" && query["hash"] == Function.md5(txtValidation))
                            {
                                addLogs(AppResources.Extensions.Resources.GetString("sendingMailChangingOrderStatus"), 70, Color.DarkGray);

                                if (await Renberen.Api.Checkout.convertToOrderPayment(order.OrderId, dataOrder, Amount.ToString(), Function.getIp(), AppSettings.Business.MainCurrencySymbol, query))
                                {
                                    addLogs(AppResources.Extensions.Resources.GetString("PaymentWasSuccessful"), 100, Color.DarkGray);
                                    await DisplayAlert("", AppResources.Extensions.Resources.GetString("PaymentWasSuccessful"), "Ok");
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    addLogs(AppResources.Extensions.Resources.GetString("paymentProcessedBut"), 90, Color.Red);
                                    badResponse = true;
                                }
                            }
                            else
                            {
                                // Each failed charge is merged into the local failed-transaction
                                // log with a count of 1 for this business and user.
                                db.MergeFailedTransaction(new OrdersTransactionsLog()
                                {
                                    BusinessId = AppSettings.BusinessId,
                                    Id = AppSettings.User.Id,
                                    LastTransactionDate = DateTime.Now,
                                    NumFailedTransaction = 1
                                });

                                await Renberen.Api.Checkout.SendEmailFailTransactionOnlinePayment(order.OrderId, dataOrder, Amount.ToString(), Function.getIp(), AppSettings.Business.MainCurrencySymbol, query);
                                addLogs(query["responsetext"].ToString(), 0, Color.Red);
                                await DisplayAlert(AppResources.Extensions.Resources.GetString("error"), query["responsetext"].ToString(), "Ok");

                                // When canContinue says no more attempts are allowed, the session
                                // and failure log are cleared and the app returns to the account
                                // screen.
                                if (!Function.canContinue())
                                {
                                    db.destroySession();
                                    db.DestroyFailedTransactionLog();
                                    AppSettings.IsPopModal = false;
                                    Application.Current.MainPage = new AccountTabbed();
                                }
                                badResponse = true;
                            }
                        }
                        else
                        {
                            await DisplayAlert(AppResources.Extensions.Resources.GetString("error"), AppResources.Extensions.Resources.GetString("errorProcess"), "Ok");
                            addLogs(AppResources.Extensions.Resources.GetString("errorProcess"), 0, Color.Red);
                            badResponse = true;

                        }
                    }
                    else
                    {
                        addLogs(AppResources.Extensions.Resources.GetString("problemChangingOrderStatus"), 0, Color.Red);
                        badResponse = true;
                    }
                }

                // On failure the log panel stays visible so the red message remains on screen; it
                // is hidden after a success, or when the amount was not positive.
                if (!badResponse)
                {
                    closeLogs();
                }

            }
            
            btn_sendOrder.IsEnabled = true;
        }

        /// <summary>
        /// Shows one status line and animates the progress bar to the given value over 250 ms; each
        /// call replaces the previous message.
        /// </summary>
        private void addLogs(string text, double progress, Color color)
        {
            lbl_Logs.Text = text;
            lbl_Logs.TextColor = color;
            progressTransaction.ProgressTo(progress, 250, Easing.Linear);
        }


        private void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            OnAnotherPage = true;
            Navigation.PushModalAsync(new TermsAndConditionsPage
            {
                Title = AppResources.Extensions.Resources.GetString("termsAndConditionOnline")
            });
        }
        private async void ClosePopUp_Tapped(object sender, EventArgs e)
        {
            // The close image is disabled while its rotation animation runs, so repeated taps
            // cannot stack animations before the popup hides.
            var img_Close = sender as Image;
            img_Close.IsEnabled = false;
            await GeneralViews.AnimationRotating(img_Close, 200);
            contentView_popup.IsVisible = false;
            img_Close.IsEnabled = true;
        }
        private void Icon_Camera_Clicked(object sender, EventArgs e)
        {
            OnAnotherPage = true;
            DependencyService.Get<ICardService>().StartCapture();

        }
        #region Renberen Privados
        /// <summary>
        /// Picker selections are mapped to their two-digit month and year values before calling the
        /// gateway helper. This relies on validate having confirmed every picker has a selection
        /// and on order already being loaded.
        /// </summary>
        NameValueCollection ProcessPayment(decimal TotalPay)
        {
            string monthCard, yearCard;
            monthCard = dic_ExpirationMonth[picker_ExpirationMonth.SelectedItem as string];
            yearCard = dic_Expirationyear[picker_ExpirationYear.SelectedItem as string];


            return Function.ProcesarPagoCredomatic(order.OrderId, TotalPay, txt_NumberCard.Text, monthCard, yearCard, txt_SecurityCode.Text, txt_AddressRegistedByBank.Text, "");
        }
        /// <summary>
        /// Builds the payload sent to the server. Expiry month, expiry year, card number and
        /// cardholder name are encrypted with EncryptorRSA using AppSettings.Hash; the other fields
        /// go as plain text. The key names are what the server reads, so they must not be renamed.
        /// </summary>
        private async Task<Dictionary<string, string>> getDataOrder()
        {
            var dataOrder = new Dictionary<string, string>();
            var dataLocation = await Function.GetLocation();
            string expMonth = string.Empty;
            string expYear = string.Empty;
            string cardType = string.Empty;

            expMonth = dic_ExpirationMonth[picker_ExpirationMonth.SelectedItem as string];
            expYear = dic_Expirationyear[picker_ExpirationYear.SelectedItem as string];
            // The card type is sent as its code from dic_CardType, for example "Visa" becomes "1".
            cardType = dic_CardType[picker_CardType.SelectedItem as string];

           

            dataOrder.Add("ExpMont", EncryptorRSA.encrypter(expMonth, AppSettings.Hash));
            dataOrder.Add("Expyear", EncryptorRSA.encrypter(expYear, AppSettings.Hash));
            dataOrder.Add("NumberCard", EncryptorRSA.encrypter(txt_NumberCard.Text, AppSettings.Hash));
            dataOrder.Add("NameOwnerCard", EncryptorRSA.encrypter(txt_CardholdersName.Text, AppSettings.Hash));
            dataOrder.Add("BankCardName", txt_IssuingBank.Text);
            dataOrder.Add("MemberSince", txt_MemberSince.Text);
            dataOrder.Add("AddressBankUser", txt_AddressRegistedByBank.Text);
            dataOrder.Add("PhoneBankUser", txt_PhoneContactMember.Text);
            dataOrder.Add("Idt", txt_identificationCardholderName.Text);
            dataOrder.Add("TypeCard", cardType);
            // Transaction origin is "country, city " built from the located position, trailing
            // space included.
            dataOrder.Add("hfTransactionOrigin", $"{dataLocation.country_name}, {dataLocation.city} ");
            dataOrder.Add("UserNotes", txt_Note.Text);



            return dataOrder;
        }
        private void initLogs()
        {
            content_Logs.IsVisible = true;
        }

        private void closeLogs()
        {
            content_Logs.IsVisible = false;
        }
        /// <summary>
        /// Fills the three pickers from freshly built maps. The year map runs from the current year
        /// through ten years ahead inclusive, so 11 entries: if the year is Y, that is Y to Y+10.
        /// Dictionary.Add throws on a duplicate key, so two resource strings for month names must
        /// never be equal.
        /// </summary>
        private void populateData()
        {
            dic_Expirationyear = new Dictionary<string, string>();
            int currentYear = DateTime.Now.Year;
            var _expYear = currentYear + 10;
            for (int i = currentYear; i <= _expYear; i++)
            {
                dic_Expirationyear.Add(i.ToString(), i.ToString());
            }

            picker_ExpirationYear.ItemsSource = dic_Expirationyear.Select(x => x.Key).ToList();

            dic_ExpirationMonth = new Dictionary<string, string>();
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("january"), "01");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("february"), "02");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("march"), "03");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("april"), "04");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("may"), "05");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("june"), "06");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("july"), "07");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("august"), "08");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("september"), "09");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("october"), "10");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("november"), "11");
            dic_ExpirationMonth.Add(AppResources.Extensions.Resources.GetString("december"), "12");

            picker_ExpirationMonth.ItemsSource = dic_ExpirationMonth.Select(x => x.Key).ToList();

            dic_CardType = new Dictionary<string, string>();
            dic_CardType.Add("Visa", "1");
            dic_CardType.Add("Master Card", "2");
            dic_CardType.Add("American Express", "3");
            dic_CardType.Add("Diners Club", "4");
            dic_CardType.Add("Discover", "5");
            dic_CardType.Add("JCB", "6");

            picker_CardType.ItemsSource = dic_CardType.Select(x => x.Key).ToList();

        }

        /// <summary>
        /// Returns true only when every required field is filled, the expiry passes the month and
        /// year check, and the amount parses above zero. Each failed check shows an alert that is
        /// not awaited. Any exception is swallowed and the current isOk value is returned.
        /// </summary>
        private bool validate()
        {
            var isOk = false;
            int expYear = 0;
            int expMonth = 0;
            Decimal amountPay = 0.0m;

            try
            {
                // Security code and the other text fields are checked after trimming, so
                // whitespace-only input fails; the amount field is not trimmed. The cardholder
                // identification and note fields are not required.
                isOk = picker_CardType.SelectedIndex >= 0
                    && picker_ExpirationMonth.SelectedIndex >= 0
                    && picker_ExpirationYear.SelectedIndex >= 0
                    && !string.IsNullOrEmpty(txt_NumberCard.Text?.Trim())
                    && !string.IsNullOrEmpty(txt_SecurityCode.Text?.Trim())
                    && !string.IsNullOrEmpty(txt_CardholdersName.Text?.Trim())
                    && !string.IsNullOrEmpty(txt_IssuingBank.Text?.Trim())
                    && !string.IsNullOrEmpty(txt_MemberSince.Text?.Trim())
                    && !string.IsNullOrEmpty(txt_AddressRegistedByBank.Text?.Trim())
                    && !string.IsNullOrEmpty(txt_PhoneContactMember.Text?.Trim())
                    && !string.IsNullOrEmpty(txt_MountPayable.Text);

                if (!isOk)
                {
                    DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("allFields"), "Ok");
                }
                else
                {
                    int.TryParse(dic_Expirationyear[picker_ExpirationYear.SelectedItem.ToString()], out expYear);
                    int.TryParse(dic_ExpirationMonth[picker_ExpirationMonth.SelectedItem.ToString()], out expMonth);

                    // Compares the selected expiry with today's year and month; for example,
                    // choosing the current year with a month before the current one shows the
                    // expired-card alert.
                    if (expYear <= DateTime.Now.Year && expMonth < DateTime.Now.Month)
                    {
                        DisplayAlert(AppResources.Extensions.Resources.GetString("error"), AppResources.Extensions.Resources.GetString("CardExpired"), "Ok");
                        isOk = false;
                    }

                }

                if (isOk)
                {
                    decimal.TryParse(txt_MountPayable.Text, out amountPay);
                    // A non-numeric amount parses to 0 and is rejected here along with zero and
                    // negative values.
                    if (amountPay <= 0.00m)
                    {
                        DisplayAlert(AppResources.Extensions.Resources.GetString("error"), AppResources.Extensions.Resources.GetString("AmountInvalid"), "Ok");
                        isOk = false;
                    }
                }



            }
            catch (Exception)
            {

            }

            return isOk;
        }
        #endregion
    }


}

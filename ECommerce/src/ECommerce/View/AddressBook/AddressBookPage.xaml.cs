/*
 * Shows the user's saved addresses as a list of cards and lets them add, edit or delete one
 * through an inline form on the same page. Each appearance, refresh or successful delete goes
 * through initAddress, which skips the call if a load is already running, shows a loading overlay
 * and runs populateAddress to fetch, sort and rebuild the cards. Each card's edit and delete
 * buttons find their address through the BindingContext they inherit from the card. The edit
 * button fills the form and records the address id, and the add button records a single space
 * instead. Saving validates the form, maps the picked label to a fixed type code, posts the fields
 * through AddressList.InsertAddressList, then reloads the list and clears the form.
 */
using Renberen.Api;
using Renberen.Entidades;
using Renberen;
using System;
using System.Collections.Generic;
using System.Linq;
using AppResources;
using ECommerce.CustomControl;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.AddressBook
{
    public partial class AddressBookPage : ContentPage
    {
        /// <summary>
        /// Set only while initAddress is awaiting a load, so overlapping calls from OnAppearing,
        /// refresh or delete return at once instead of clearing and rebuilding content_AddressList
        /// at the same time.
        /// </summary>
        private bool InOtherProcess;
        private List<UserAddressVM> addresList;
        /// <summary>
        /// Sent as the "AddressId" form value on save: the edited card's id, or a single space
        /// after the add button.
        /// </summary>
        private string AddressId;
        /// <summary>
        /// Keys are the localized labels shown in the picker and values are the type codes sent on
        /// save and compared against AddresstypeType; if both resource strings came out equal, the
        /// second Add would throw ArgumentException.
        /// </summary>
        private Dictionary<string, string> directionTypes = new Dictionary<string, string>();

        public AddressBookPage()
        {
            InitializeComponent();
            directionTypes.Add(AppResources.Extensions.Resources.GetString("shippingAddress"), "SHIPPINGADDRESS");
            directionTypes.Add(AppResources.Extensions.Resources.GetString("paymentAddress"), "BILLINGADDRESS");
            picker_DirectionType.ItemsSource = directionTypes.Select((x) => x.Key).ToList();
            // Preselects the first label so a freshly opened form already passes the type check in
            // validate.
            picker_DirectionType.SelectedIndex = 0;
        }

        /// <summary>
        /// async void, so callers such as the delete and refresh handlers cannot await the reload
        /// they start.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await initAddress();
        }

        private async Task initAddress()
        {
            if (!InOtherProcess)
            {
                // The overlay is shown and hidden only by the call that wins the InOtherProcess
                // check; a skipped call changes nothing.
                Function.showLoading(true, "pleaseWait");
                InOtherProcess = true;
                await populateAddress();
                InOtherProcess = false;
                Function.showLoading(false);
            }
        }

        private async void btn_Delete_Clicked(object sender, EventArgs e)
        {
            Function.showLoading(true, "pleaseWait");
            // The button gets its UserAddressVM from the BindingContext set on its card in
            // populateAddress.
            var address = (sender as Button).BindingContext as UserAddressVM;
            if (await AddressList.deleteAddressList(address.AddressId))
            {
                // Reloading rebuilds every card so the deleted one disappears, and initAddress
                // hides the overlay shown above.
                OnAppearing();
            }
            else
            {
                Function.showError("errorProcess");
            }
        }


        private void btn_Edit_Clicked(object sender, EventArgs e)
        {
            var address = (sender as Button).BindingContext as UserAddressVM;
            // The form is filled before it is shown, and AddressId is kept so the following save
            // carries this address's id.
            fillFields(address);
            content_AddressForm.IsVisible = true;
            AddressId = address.AddressId;
        }


        private void btn_Back_Clicked(object sender, EventArgs e)
        {
            (Parent as NavigationPage).PopAsync();
        }

        private void btn_AddDirection_Clicked(object sender, EventArgs e)
        {
            content_AddressForm.IsVisible = true;
            // The form fields are not reset here; they hold whatever fillFields or clearFields
            // last left in them.
            AddressId = " ";
        }

        private async void btn_Add_Clicked(object sender, EventArgs e)
        {
            var formData = new Dictionary<string, string>();

            // Disabled to block a second submit while the save is awaited; it is re-enabled at the
            // end whether validation or the save fails.
            btn_Add.IsEnabled = false;
            if (validate())
            {
                Function.showLoading(true, "pleaseWait");

                formData.Add("AddressId", AddressId);
                formData.Add("UserName", txt_name.Text);
                formData.Add("LastName", txt_surName.Text);
                formData.Add("CompanyName", txt_companyName.Text);
                formData.Add("AddressLine1", txt_addressOne.Text);
                formData.Add("AddressLine2", txt_addressTwo.Text);
                formData.Add("Email", txt_Email.Text);
                formData.Add("Country", txt_country.Text);
                formData.Add("Department", txt_department.Text);
                formData.Add("City", txt_city.Text);
                formData.Add("ZipCode", txt_zipCode.Text);
                formData.Add("Phone", txt_phoneNumber.Text);
                // Reached only after validate has confirmed SelectedIndex is not negative, so
                // SelectedItem is one of the dictionary's keys. For example, the shippingAddress
                // label maps to "SHIPPINGADDRESS".
                formData.Add("AddressType", directionTypes[picker_DirectionType.SelectedItem.ToString()]);

                if (await AddressList.InsertAddressList(formData))
                {
                    Function.showSuccess("successfullySaved");
                    content_AddressForm.IsVisible = false;
                    // The list is reloaded before the fields are cleared; if another load is
                    // running, initAddress skips this reload.
                    await initAddress();
                    clearFields();

                }
                else
                {
                    Function.showError("errorProcess");
                }
            }
            btn_Add.IsEnabled = true;
        }

        private void btn_Cancel_Clicked(object sender, EventArgs e)
        {
            content_AddressForm.IsVisible = false;
        }

        private void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            OnAppearing();
        }

        private void clearFields()
        {
            // A null selection leaves SelectedIndex at -1, so the next save fails validate until a
            // type is picked again.
            picker_DirectionType.SelectedItem = null;
            txt_name.Text = string.Empty;
            txt_surName.Text = string.Empty;
            txt_companyName.Text = string.Empty;
            txt_addressOne.Text = string.Empty;
            txt_addressTwo.Text = string.Empty;
            txt_Email.Text = string.Empty;
            txt_phoneNumber.Text = string.Empty;
            txt_country.Text = string.Empty;
            txt_department.Text = string.Empty;
            txt_city.Text = string.Empty;
            txt_zipCode.Text = string.Empty;
        }

        private void fillFields(UserAddressVM address)
        {
            // Looks up the label whose code matches the address type. For "BILLINGADDRESS" it
            // picks the paymentAddress label; for a code not in the dictionary, FirstOrDefault
            // returns a default pair whose Key is null, which clears the picker.
            picker_DirectionType.SelectedItem = directionTypes.ToList().Where(_address => _address.Value.Equals(address.AddresstypeType))?.FirstOrDefault().Key;
            txt_name.Text = address.FirstName;
            txt_surName.Text = address.LastName;
            txt_companyName.Text = address.CompanyName;
            txt_addressOne.Text = address.AddressLine1;
            txt_addressTwo.Text = address.AddressLine2;
            txt_Email.Text = address.EmailAddress;
            txt_phoneNumber.Text = address.Phone;
            txt_country.Text = address.Country;
            txt_department.Text = address.StateDepartment;
            txt_city.Text = address.TownCity;
            txt_zipCode.Text = address.PostcodeZip;
        }

        private async Task populateAddress()
        {
            // The old cards are cleared even when the fetch returns null, so a failed load leaves
            // an empty list rather than stale entries.
            addresList = await AddressList.getAddressList();
            content_AddressList.Children.Clear();
            if (addresList != null)
            {
                // Sorts on "First Last" with outer spaces trimmed. A null FirstName with LastName
                // "Ruiz" formats to " Ruiz", so it sorts as "Ruiz".
                addresList = addresList.OrderBy((address) => string.Format("{0} {1}", address.FirstName, address.LastName).Trim()).ToList();
                foreach (var address in addresList)
                {
                    var content = new CustomStackLayout();
                    var labelName = new Label();
                    var addressType = new Label();
                    var addressLine1 = new Label();
                    var addressLine2 = new Label();
                    var phone = new Label();
                    var email = new Label();
                    var form = new StackLayout();
                    var btnEdit = new Button();
                    var btnDelete = new Button();
                    form.Orientation = StackOrientation.Horizontal;

                    btnEdit.Image = "edit.png";
                    btnEdit.BackgroundColor = Color.Transparent;
                    btnEdit.Text = AppResources.Extensions.Resources.GetString("edit");
                    btnEdit.VerticalOptions = LayoutOptions.Center;
                    // Handlers are attached to new buttons on every rebuild; the previous cards
                    // and their buttons are dropped by the Clear above.
                    btnEdit.Clicked += btn_Edit_Clicked;


                    btnDelete.Image = "delete.png";
                    btnDelete.BackgroundColor = Color.Transparent;
                    btnDelete.Text = AppResources.Extensions.Resources.GetString("delete");
                    btnDelete.VerticalOptions = LayoutOptions.Center;
                    btnDelete.Clicked += btn_Delete_Clicked;


                    //estilos
                    content.Color = Color.White;
                    content.ColorThickness = Color.LightGray;
                    content.Thickness = 1;
                    content.HorizontalOptions = LayoutOptions.FillAndExpand;
                    content.Padding = new Thickness(10, 10, 10, 0);
                    content.Margin = new Thickness(10,0);
                    // Child views inherit this BindingContext, which is how btn_Edit_Clicked and
                    // btn_Delete_Clicked recover the address from the button that raised the
                    // event.
                    content.BindingContext = address;

                    labelName.Text = string.Format("{0} {1}",address.FirstName??string.Empty,address.LastName??string.Empty);
                    // The two known codes get their localized labels, and any other value is shown
                    // exactly as stored.
                    if (address.AddresstypeType.Equals("BILLINGADDRESS"))
                    {
                        addressType.Text = AppResources.Extensions.Resources.GetString("paymentAddress");
                    }
                    else if (address.AddresstypeType.Equals("SHIPPINGADDRESS"))
                    {
                        addressType.Text = AppResources.Extensions.Resources.GetString("shippingAddress");
                    }
                    else
                    {
                        addressType.Text = address.AddresstypeType;
                    }
                    addressLine1.Text = address.AddressLine1;
                    addressLine2.Text = address.AddressLine2;
                    phone.Text = address.Phone;
                    email.Text = address.EmailAddress;


                    form.Children.Add(btnEdit);
                    form.Children.Add(btnDelete);
                    content.Children.Add(labelName);
                    content.Children.Add(addressType);
                    content.Children.Add(addressLine1);
                    content.Children.Add(addressLine2);
                    content.Children.Add(phone);
                    content.Children.Add(email);
                    // The divisor line separates the address text from the row of edit and delete
                    // buttons added after it.
                    content.Children.Add(GeneralViews.CreateDivisorLine(0.5));
                    content.Children.Add(form);
                    content_AddressList.Children.Add(content);
                }
            }
        }

        private bool validate()
        {
            if (string.IsNullOrEmpty(txt_Email.Text?.Trim()))
            {
                DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString("email")), "Ok");
                return false;
            }
            else if (!Function.validateEmail(txt_Email.Text))
            {
                DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("invalidEmail"), "Ok");
                return false;
            }
            else if (string.IsNullOrEmpty(txt_name.Text?.Trim()))
            {
                DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString("name")), "Ok");
                return false;
            }
            else if (string.IsNullOrEmpty(txt_surName.Text?.Trim()))
            {
                DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString("surName")), "Ok");
                return false;
            }
            else if (string.IsNullOrEmpty(txt_addressOne.Text?.Trim()))
            {
                DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString("address1")), "Ok");
                return false;
            }
            else if (picker_DirectionType.SelectedIndex < 0)
            {
                DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString("directionType")), "Ok");
                return false;
            }

            return true;
        }
    }
}

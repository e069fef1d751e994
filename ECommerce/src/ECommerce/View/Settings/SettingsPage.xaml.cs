/*
 * Lets the user pick the app language and four notification preferences, and keeps them in the
 * local database. Each time the page appears, it rebuilds the language list from the business's
 * languages, selects the current one, and loads the switches from stored settings. A confirmed
 * language change saves the language, sets IsChanged, and pushes then pops a blank modal page.
 * This brings the page back through OnAppearing, which then replaces MainPage. IsLoading marks
 * selections made by code, so the picker handler ignores them. Each switch handler saves only real
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ECommerce.CustomControl;
using ECommerce.Extensions;
using ECommerce.IServices;
using ECommerce.View.Login;
using Renberen.Api;
using Renberen.DbContext;
using Renberen.Entidades;
using Renberen.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ECommerce.View.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Maps a localized display name to a language code. The picker lists the keys, and the
        /// change handler turns the selected key back into a code. Only "es" and "en" codes from
        /// the server get an entry.
        /// </summary>
        private Dictionary<string, string> dic_languajes = new Dictionary<string, string>();
        private DatabaseManager db = new DatabaseManager();
        private List<BusinessLanguagesVM> languages;
        UserSettings userSettings;
        /// <summary>
        /// True while OnAppearing or setDefaultLanguaje sets the picker, so
        /// picker_Languaje_SelectedIndexChanged does not read that change as the user's choice.
        /// </summary>
        public bool IsLoading;
        /// <summary>
        /// Set after a confirmed language change. The next OnAppearing rebuilds MainPage and then
        /// clears it.
        /// </summary>
        public bool IsChanged;
        bool IsAllowNotificationes;

        public SettingsPage()
        {
            InitializeComponent();
            this.picker_Languaje.SelectedIndexChanged += picker_Languaje_SelectedIndexChanged;
            IsAllowNotificationes = DependencyService.Get<IDevice>().AllowNotifications();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            IsLoading = true;
            languages = await Renberen.Api.Business.getBusinessLanguages();
            // OnAppearing runs on every appearance, so the map must be emptied first, because
            // Dictionary.Add throws on a repeated key.
            dic_languajes.Clear();

            // A null or empty server list falls back to both built-in languages.
            if (languages != null && languages.Count > 0)
            {
                foreach (var item in languages)
                {
                    switch (item.LanguageId)
                    {
                        case "es":
                            dic_languajes.Add("spanish".GetResource(), item.LanguageId);
                            break;
                        case "en":
                            dic_languajes.Add("english".GetResource(), item.LanguageId);
                            break;
                    }
                }
            }
            else
            {
                dic_languajes.Add(AppResources.Extensions.Resources.GetString("spanish"), "es");
                dic_languajes.Add(AppResources.Extensions.Resources.GetString("english"), "en");
            }

            picker_Languaje.ItemsSource = null;
            picker_Languaje.ItemsSource = dic_languajes.ToList().Select(x => x.Key).ToList();

            // IsLoading stays true from the top of OnAppearing through this selection, so filling
            // and selecting never prompt a restart.
            setDefaultLanguaje();
            IsLoading = false;
            // This is reached when the page appears again after the modal push and pop in the
            // picker handler. The new MainPage is built on the main thread under the language just
            // applied.
            if (IsChanged)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new MainPage("", "");
                });
                IsChanged = false;
            }            

            // The permission is read again, once for this appearance: it may have changed in the
            // device settings since.
            IsAllowNotificationes = DependencyService.Get<IDevice>().AllowNotifications();
            this.st_SettingsNotification.IsVisible = IsAllowNotificationes;
            this.frame_WarningNotifications.IsVisible = !IsAllowNotificationes;

            if (IsAllowNotificationes)
            {
                //Revisamos si me aceptado las notificaciones..
                // With no saved settings, the defaults (every notice on) are stored first, so the
                // switch handlers have a record to update.
                if (db.GetUserSettings() == null)
                    SaveSettings();
                userSettings = db.GetUserSettings();

                // true is the fallback when no settings could be read even after saving the
                // defaults.
                switchCell_Newproducts.On = userSettings != null ? userSettings.AllowNotifyNewProducts : true;
                switchCell_Discounts.On = userSettings != null ? userSettings.AllowNotifyDiscounts : true;
                switchCell_ChangeProductPrice.On = userSettings != null ? userSettings.AllowNotifyPriceChanges : true;
                switchCell_ChangeOrderStatus.On = userSettings != null ? userSettings.AllowNotifyOrderStatusChanges : true;
                // Order-status notices can only be toggled by a signed-in user. With no user, the
                // switch is disabled.
                this.switchCell_ChangeOrderStatus.IsEnabled = AppSettings.User != null ? AppSettings.User.IsAuthenticated : false;
            }
        }

        private async void picker_Languaje_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IsLoading)
            {
                // DisplayAlert returns true only for the "restartNow" button. On cancel,
                // setDefaultLanguaje puts the picker back on the stored language without prompting
                // again, because it raises IsLoading.
                if (await DisplayAlert("", AppResources.Extensions.Resources.GetString("reboot"), AppResources.Extensions.Resources.GetString("restartNow"), AppResources.Extensions.Resources.GetString("cancel")))
                {
                    // The code is looked up by the picked display name, for example the localized
                    // "english" entry gives "en".
                    AppSettings.Language = this.dic_languajes[picker_Languaje.SelectedItem as string];
                    SaveSettings();
                    Renberen.Function.setLanguajes();
                    IsChanged = true;
                    // The round trip through an empty modal page makes this page appear again, so
                    // OnAppearing runs with IsChanged set.
                    await this.Navigation.PushModalAsync(new ContentPage());
                    await this.Navigation.PopModalAsync();
                }
                else
                    setDefaultLanguaje();
            }
        }

        void switchCell_Newproducts_OnChanged(object sender, ToggledEventArgs e)
        {
            // The loading indicator wraps a synchronous save, and it is hidden again whether or
            // not a save happened.
            Renberen.Function.showLoading(true, "pleaseWait", true);
            // Nothing is saved when the new value equals the stored one, as when OnAppearing sets
            // the switch from stored settings. The other three switches follow the same rule.
            if (userSettings != null && e.Value != userSettings.AllowNotifyNewProducts)
            {
                userSettings.AllowNotifyNewProducts = this.switchCell_Newproducts.On;
                SaveSettings();
            }
            Renberen.Function.showLoading(false, "", true);
        }

        void switchCell_Discounts_OnChanged(object sender, ToggledEventArgs e)
        {
            Renberen.Function.showLoading(true, "pleaseWait", true);
            if (userSettings != null && e.Value != userSettings.AllowNotifyDiscounts)
            {
                userSettings.AllowNotifyDiscounts = this.switchCell_Discounts.On;
                SaveSettings();
            }
            Renberen.Function.showLoading(false, "", true);
        }

        void switchCell_ChangeProductPrice_OnChanged(object sender, ToggledEventArgs e)
        {
            Renberen.Function.showLoading(true, "pleaseWait", true);
            if (userSettings != null && e.Value != userSettings.AllowNotifyPriceChanges)
            {
                userSettings.AllowNotifyPriceChanges = this.switchCell_ChangeProductPrice.On;
                SaveSettings();
            }
            Renberen.Function.showLoading(false, "", true);
        }

        void switchCell_ChangeOrderStatus_OnChanged(object sender, ToggledEventArgs e)
        {
            Renberen.Function.showLoading(true, "pleaseWait", true);
            if (userSettings != null && e.Value != userSettings.AllowNotifyOrderStatusChanges)
            {
                userSettings.AllowNotifyOrderStatusChanges = this.switchCell_ChangeOrderStatus.On;
                SaveSettings();
            }
            Renberen.Function.showLoading(false, "", true);
        }

        void contentLanguage_Tapped(object sender, System.EventArgs e)
        {
            // Tapping the language row opens the picker.
            picker_Languaje.Focus();
        }

        void setDefaultLanguaje()
        {
            this.IsLoading = true;
            // With no entry for the current language, Find returns a default pair whose Key is
            // null, which leaves the picker with no selection.
            picker_Languaje.SelectedItem = this.dic_languajes.ToList().Find(x => x.Value.Equals(AppSettings.Language)).Key;
            this.IsLoading = false;
        }

        void SaveSettings()
        {
            // A new record is built from the switches, not from the cached userSettings. Switches
            // never loaded (notices not allowed) leave the stored choices as they are.
            var stored = userSettings == null ? db.GetUserSettings() : null;
            // Every save writes the whole record, including the current user id and
            // AppSettings.Language, so a switch change also stores the language.
            db.SaveUserSettings(new UserSettings()
            {
                UserId = Renberen.Function.getUserId(),
                Languaje = AppSettings.Language,
                AllowNotifyDiscounts = stored?.AllowNotifyDiscounts ?? this.switchCell_Discounts.On,
                AllowNotifyNewProducts = stored?.AllowNotifyNewProducts ?? this.switchCell_Newproducts.On,
                AllowNotifyOrderStatusChanges = stored?.AllowNotifyOrderStatusChanges ?? this.switchCell_ChangeOrderStatus.On,
                AllowNotifyPriceChanges = stored?.AllowNotifyPriceChanges ?? this.switchCell_ChangeProductPrice.On,
            });
        }
    }
}

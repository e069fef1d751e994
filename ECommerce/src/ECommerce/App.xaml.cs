using Xamarin.Forms;

namespace ECommerce
{
    public partial class App : Application
    {
        /// <summary>
        /// Starts at MainPage, which gets the notification that opened the app, if any.
        /// </summary>
        public App(string notification = "", string value = "")
        {
            InitializeComponent();
            MainPage = new MainPage(notification, value);
        }
    }
}

using System;
using ECommerce.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Sort
{
    /// <summary>
    /// Lets the user choose how a list is sorted. The caller keeps one instance, pushes it on
    /// its NavigationPage each time and reorders its list in sortedEvent.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortPage : ContentPage
    {
        public delegate void Sorted(SortFields sortFields);
        public event Sorted sortedEvent;
        NavigationPage navigation;

        public SortPage(NavigationPage nav)
        {
            InitializeComponent();
            navigation = nav;
        }

        private async void sort_Clicked(object sender, EventArgs e)
        {
            // ClassId is "FIELD DIRECTION", e.g. "PRICE ASC". The event is raised before the pop,
            // so the caller knows of the choice when it appears again.
            var choice = (sender as Button).ClassId.Split(' ');
            sortedEvent?.Invoke(new SortFields
            {
                type = (SortFields.SortType)Enum.Parse(typeof(SortFields.SortType), choice[0]),
                IsAsc = choice[1] == "ASC"
            });
            await navigation.PopAsync();
        }
    }
}

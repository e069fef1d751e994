/*
 * Android implementation of ICloseApplication, registered with the Xamarin.Forms dependency
 * service; closing finishes the current Forms activity and the activities below it sharing its
 * affinity.
 */
#region

using Android.App;
using ECommerce.Droid.Implementation;
using ECommerce.IServices;
using Application = Xamarin.Forms.Application;

#endregion

[assembly: Xamarin.Forms.Dependency(typeof(CloseApplication))]
namespace ECommerce.Droid.Implementation
{
    public class CloseApplication : ICloseApplication
    {
        void ICloseApplication.CloseApplication()
        {
            ((Activity)Xamarin.Forms.Forms.Context).FinishAffinity();
        }
    }
}

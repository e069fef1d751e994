namespace ECommerce.Droid
{
    /// <summary>
    /// The ids of the Android resources the code names (Resources/drawable); on Android the build generates
    /// this class.
    /// </summary>
    public partial class Resource
    {
        public static class Drawable
        {
            public const int icon = 0x7f020000;
            public const int ic_dg_service_pack_light = 0x7f020001;
        }
    }
}

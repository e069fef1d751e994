using Xamarin.Auth;

namespace ECommerce.XamarinOAuth
{
    /// <summary>
    /// Only one sign-in is held at a time; assigning replaces it.
    /// </summary>
    public class AuthenticationState
    {
        // Field, static property, or singleton instance (etc)
        // to store the instance of the OAuth2Authenticator
        // so any Activity can access the Authenticator.
        public static OAuth2Authenticator Authenticator;
    }
}

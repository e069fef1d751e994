/*
 * Runs Google sign-in on Android in two steps joined by a stored callback. Login keeps the
 * caller's callback in a field and starts the sign-in activity with the request code
 * MainActivity.GoogleSignInRequest; OnAuthCompleted later turns the result into a GoogleUser or a
 * localized message and passes it to that callback. Only the callback from the most recent Login
 * is kept.
 */
using System;
using Android.App;
using Android.Gms.Auth.Api.SignIn;
using ECommerce.Droid.Implementation;
using ECommerce.IServices;
using ECommerce.Model;

[assembly: Xamarin.Forms.Dependency(typeof(GoogleManager))]
namespace ECommerce.Droid.Implementation
{
    /// <summary>
    /// Google sign-in: Login opens Google's account picker, and MainActivity hands its answer to
    /// OnAuthCompleted, which calls the page back with the account or a message.
    /// </summary>
    public class GoogleManager : IGoogleManager
    {
        Action<GoogleUser, string> onLoginComplete;

        public void Login(Action<GoogleUser, string> OnLoginComplete)
        {
            onLoginComplete = OnLoginComplete;
            var activity = (Activity)Xamarin.Forms.Forms.Context;
            var options = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn).RequestEmail().Build();
            activity.StartActivityForResult(GoogleSignIn.GetClient(activity, options).SignInIntent, MainActivity.GoogleSignInRequest);
        }

        public void Logout()
        {
            GoogleSignIn.GetClient((Activity)Xamarin.Forms.Forms.Context, GoogleSignInOptions.DefaultSignIn).SignOut();
        }

        public void OnAuthCompleted(GoogleSignInResult result)
        {
            if (result.IsSuccess)
            {
                var account = result.SignInAccount;
                onLoginComplete?.Invoke(new GoogleUser { Email = account.Email, Name = account.DisplayName, Token = account.IdToken }, string.Empty);
            }
            else
            {
                // On failure the user is null and the message comes from the googleSignInCancelled
                // resource; the null-conditional call means a result arriving with no earlier
                // Login does nothing.
                onLoginComplete?.Invoke(null, AppResources.Extensions.Resources.GetString("googleSignInCancelled"));
            }
        }
    }
}

// Stands in for Xamarin.Auth with Xamarin.Auth.Presenters (NuGet Xamarin.Auth, not served here), a sign-in
// stand-in: OAuthLoginPresenter.Login prints the sign-in and completes the authenticator not
// authenticated, unless a test's own call has set OAuthLoginPresenter.NextAccount, which signs in that
// one time with that account.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; }

        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }

        public bool IsAuthenticated => Account != null;
    }

    public abstract class Authenticator
    {
        public string Title { get; set; }

        public bool AllowCancel { get; set; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public void OnSucceeded(Account account)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        public void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }
    }

    public class OAuth2Authenticator : Authenticator
    {
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
        {
            AuthorizeUrl = authorizeUrl;
        }

        public Uri AuthorizeUrl { get; }

        public bool IsLoadableRedirectUri { get; set; }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>Test-only: the account the next sign-in returns; cleared when used.</summary>
        public static Account NextAccount { get; set; }

        /// <summary>
        /// Like the real presenter, the result arrives later on the main thread, not inside Login.
        /// </summary>
        public void Login(Authenticator authenticator)
        {
            var account = NextAccount;
            NextAccount = null;
            var oauth = authenticator as OAuth2Authenticator;
            Console.WriteLine($"[sign-in] {authenticator.Title} at {oauth?.AuthorizeUrl}: {(account == null ? "cancelled" : "signed in as " + account.Username)}");
            Device.BeginInvokeOnMainThread(() =>
            {
                if (account == null)
                {
                    authenticator.OnCancelled();
                }
                else
                {
                    authenticator.OnSucceeded(account);
                }
            });
        }
    }
}

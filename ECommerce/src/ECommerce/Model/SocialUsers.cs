namespace ECommerce.Model
{
    /// <summary>
    /// The account a Google sign-in returns. Token is the access token sent to the server.
    /// </summary>
    public class GoogleUser
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
    }
    /// <summary>
    /// The Google profile, read again when a stored Google session is recovered.
    /// </summary>
    public class InfoGoogleUser
    {
        public string DisplayName { get; set; }
    }
    /// <summary>
    /// The Facebook profile fields. Names match the Graph API's JSON.
    /// </summary>
    public class FacebookUser
    {
        public string email { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
    }
}

namespace Renberen.Entidades
{
    /// <summary>
    /// The signed-in user as the server returns it. Token is the bearer token sent on each call.
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Token { get; set; }
        public bool IsAuthenticated { get; set; }
        /// <summary>
        /// Set on registration when the email is already registered.
        /// </summary>
        public bool Exists { get; set; }
    }
}

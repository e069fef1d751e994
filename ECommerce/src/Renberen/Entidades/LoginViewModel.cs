/*
 * Carries the email, password and remember-me choice from a login form.
 */
namespace Renberen.Entidades
{
    public class LoginViewModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }
}

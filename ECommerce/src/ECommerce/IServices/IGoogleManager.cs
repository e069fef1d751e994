/*
 * Contract whose Login reports completion through a callback taking a GoogleUser and a string,
 * plus Logout.
 */
using ECommerce.Model;
using System;

namespace ECommerce.IServices
{
    public interface IGoogleManager
    {
        void Login(Action<GoogleUser,string> OnLoginComplete);

		void Logout();
    }
}

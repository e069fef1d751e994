/*
 * Contract to share a link on Facebook or WhatsApp, each returning a bool.
 */
using System;

namespace ECommerce.IServices
{
    public interface IShareOnSocial
    {
        bool ShareLinkOnFacebook(String link);
        bool ShareLinkWhatsApp(String link);
    }
}

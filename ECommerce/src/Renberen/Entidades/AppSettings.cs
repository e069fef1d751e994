/*
 * Holds application-wide configuration and session state as static properties, so every part of
 * the process reads and writes one shared copy and no instance is ever created. User, Business,
 * SessionId and the other reference-typed values stay null until some code assigns them, while
 * UrlS3 starts with the public S3 base address. Properties with internal setters can be read
 * anywhere but assigned only from code inside this assembly.
 */
using System;
using System.Collections.Generic;

namespace Renberen.Entidades
{
    public class AppSettings
    {
        public static string UrlS3 { get; set; } = "https://s3.amazonaws.com/";
        public static User User { get; set; }
        public static string BusinessId { get; set; }
        public static string WebApi { get; set; }
        public static string Hash { get; set; }
        public static Business Business { get; set; }
        public static bool IsEnteredAnonymously { get; set; }
        public static string SessionId { get; set; }
        /// <summary>
        /// The internal setter lets other assemblies read the cart cookie but not replace it.
        /// </summary>
        public static string CartCookie { get; internal set; }
        public static string Language { get; set; }
        public static bool IsPopModal { get; set; }
        public static string AuthenticationType { get; set; }
        public static string ForgotPasswordURL { get; internal set; }

        /// <summary>
        /// This is a list of ECommerce.Model.Phone, separate from the single string
        /// Business.BusinessPhone, and nothing here keeps the two in step.
        /// </summary>
        public static List<ECommerce.Model.Phone> BusinessPhone { get; set; }
        public static string ShareProductUrl { get; internal set; }
        public static bool EnableOnlinePayment { get; set; }
        public static string PayPalClientId { get; set; }
        public static string PayPalSecretCode { get; set; }
        public static global::PayPal.Forms.Abstractions.Enum.PayPalEnvironment PayPalEnvironment { get; set; }
        public static string PayPalApi { get; set; }
        public static int PageSizeInCatalogs { get; internal set; }
        /// <summary>
        /// Defaults to false until code in this assembly sets it.
        /// </summary>
        public static bool InitializedApp { get; internal set; }
        public static string SNSToken { get; internal set; }
        public static bool EnablePaypalPayment { get; internal set; }
        public static MailListVM MailListVM { get; set; }
    }
}

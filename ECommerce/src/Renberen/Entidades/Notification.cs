using System;

namespace Renberen.Entidades
{
    /// <summary>
    /// The payload of a push notification. TypeNotification holds one of the constants below.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// These values are compared as exact strings, so keep sender and receiver spelling
        /// identical.
        /// </summary>
        public const string NewProducts = "NewProducts";
        public const string Discounts = "Discounts";
        public const string OrderStatusChange = "OrderStatusChange";
        public const string ChangeProductPrice = "ChangeProductPrice";
        public const string Customized = "Customized";
    
       
        /// <summary>
        /// Tipo de notificacion
        /// </summary>
        public string TypeNotification { get; set; }
        /// <summary>
        /// Contiene imagen
        /// </summary>
        public bool HasImage { get; set; }
        /// <summary>
        /// Imagen alojada en S3
        /// </summary>
        public bool IsS3 { get; set; }
        /// <summary>
        /// Url de la imagen
        /// </summary>
        public string UrlImage { get; set; }
        /// <summary>
        /// Prioridad
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// Titulos cambiantes
        /// </summary>
        public string Ticker { get; set; }
        /// <summary>
        /// Titulo de la notificacion
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Descripcion
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Subtitulo
        /// </summary>
        public string SubText { get; set; }
        /// <summary>
        /// Informacion de la notificacion
        /// </summary>
        public string Info { get; set; }
        /// <summary>
        /// Solo notificacion
        /// </summary>
        public bool IsOnlyNotification { get; set; }
        /// <summary>
        /// De cuanto estara viva la notificacion
        /// </summary>
        public int When { get; set; }
        /// <summary>
        /// Color del led
        /// </summary>
        public string LightColor { get; set; }
        /// <summary>
        /// Valor publicado
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// A que usuario debe enviarsele
        /// </summary>
        public string UserId { get; set; }
    }
    /// <summary>
    /// A price change on one product, sent with a ChangeProductPrice notification.
    /// </summary>
    public class ChangedPrice
    {

        /// <summary>
        /// Codigo del producto
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// Nombre del producto
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// Precio anterior
        /// </summary>
        public decimal AfterPrice { get; set; }
        /// <summary>
        /// Precio actual
        /// </summary>
        public decimal BeforePrice { get; set; }
    }
    /// <summary>
    /// The discount data sent with a Discounts notification. The amounts are carried as strings.
    /// </summary>
    public class DiscountNotification
    {
        /// <summary>
        /// Id del tipo de descuento
        /// </summary>
        public string DiscountTypeId { get; set; }
        /// <summary>
        /// Cliente al que aplica
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Monto minimo de compra
        /// </summary>
        public string MinAmount { get; set; }
        /// <summary>
        /// Valor del descuento
        /// </summary>
        public string DiscountValue { get; set; }
        /// <summary>
        /// Fecha de inicio
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Fecha de culminacion
        /// </summary>
        public DateTime EndDate { get; set; }
    }
}

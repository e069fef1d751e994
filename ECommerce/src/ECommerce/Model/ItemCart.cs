/*
 * Holds one cart line and raises PropertyChanged for Quantity and TotalPrice on every set, even
 * when the value is unchanged, so bound views refresh. Product, OrderDetail and IsChanged are
 * plain auto-properties that raise nothing, so changing them does not update bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renberen.Entidades;

namespace ECommerce.Model
{
    /// <summary>
    /// A product line of the cart. Pages bind Quantity and TotalPrice.
    /// </summary>
    public class ItemCart : INotifyPropertyChanged
    {
        private int _quantity;
        private decimal? _totalPrice;
        public ProductVM Product { get; set; }
        public OrderDetailVM OrderDetail { get; set; }
        public bool IsChanged { get; set; }

        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                OnPropertyChanged();
            }
        }

        public decimal? TotalPrice
        {
            get => _totalPrice;
            set
            {
                _totalPrice = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property, for example "Quantity".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

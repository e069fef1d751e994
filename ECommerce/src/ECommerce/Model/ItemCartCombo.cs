using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renberen.Entidades;

namespace ECommerce.Model
{
    /// <summary>
    /// A combo about to go into the cart. The combo page binds Quantity.
    /// </summary>
    public class ItemCartCombo : INotifyPropertyChanged
    {
        private int _quantity;
        public ProductVM Combo { get; set; }

        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

/*
 * Holds the look of one pagination button: its own page number, the selected page, and the colors
 * that show whether it is selected. Setting Currentpage compares it with NumberPage and picks the
 * colors, and every setter raises PropertyChanged so bound views refresh. Set NumberPage before
 * Currentpage, because changing NumberPage alone never recolors.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ECommerce.View.Pagination
{
    public class PageState : INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults give the unselected look until Currentpage is first set.
        /// </summary>
        private Color _backgroundColor = Color.White;
        private int _currentPage;
        private Color _textColor = Color.Black;
        private int _numberPage;
        public int Currentpage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                // For example, with NumberPage 3, Currentpage 3 gives white on black and
                // Currentpage 4 gives black on white.
                if (_numberPage == _currentPage)
                {
                    TextColor = Color.White;
                    BackgroundColor = Color.FromHex("#000000");
                }
                else
                {
                    TextColor = Color.Black;
                    BackgroundColor = Color.White;
                }

                OnPropertyChanged(nameof(Currentpage));
            }
        }

        public int NumberPage
        {
            get => _numberPage;
            set
            {
                _numberPage = value;
                OnPropertyChanged(nameof(NumberPage));
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each caller passes nameof explicitly, so CallerMemberName's default is never used here.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

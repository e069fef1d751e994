using System.Linq;
using Xamarin.Forms;

namespace ECommerce.Behaviors
{
    /// <summary>
    /// Keeps an entry's text to at most MaxLength characters and, for OnlyNumber, to digits: a change
    /// that breaks either rule is undone.
    /// </summary>
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public enum TypeEntry
        {
            Any,
            OnlyNumber
        }

        public TypeEntry Type { get; set; }

        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue ?? string.Empty;
            if ((MaxLength > 0 && text.Length > MaxLength) || (Type == TypeEntry.OnlyNumber && !text.All(char.IsDigit)))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }
    }
}

// Stands in for the Grial UI kit's entry validators. Each keeps IsValid (bindable, so triggers can
// follow it) up to date as the Entry's text changes; before the first change there is nothing to
// reject and IsValid is true.
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    public abstract class EntryValidatorBehavior : Behavior<Entry>
    {
        static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(EntryValidatorBehavior), true);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected Entry Entry { get; private set; }

        protected abstract bool Validate(string text);

        protected void Revalidate()
        {
            if (Entry != null)
                IsValid = Validate(Entry.Text ?? "");
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            Entry = bindable;
            bindable.TextChanged += HandleTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            Entry = null;
            base.OnDetachingFrom(bindable);
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e) => Revalidate();
    }

    // Valid when the text is one address: a local part, "@", and a domain with a dot, no spaces.
    public class EmailValidatorBehavior : EntryValidatorBehavior
    {
        static readonly Regex Address = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

        protected override bool Validate(string text) => Address.IsMatch(text);
    }

    // Valid when the text equals TextToMatch (no text and empty text count as equal).
    public class TextMatchValidatorBehavior : EntryValidatorBehavior
    {
        public static readonly BindableProperty TextToMatchProperty =
            BindableProperty.Create(nameof(TextToMatch), typeof(string), typeof(TextMatchValidatorBehavior), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TextMatchValidatorBehavior)bindable).Revalidate());

        public string TextToMatch
        {
            get { return (string)GetValue(TextToMatchProperty); }
            set { SetValue(TextToMatchProperty, value); }
        }

        protected override bool Validate(string text) => text == (TextToMatch ?? "");
    }
}

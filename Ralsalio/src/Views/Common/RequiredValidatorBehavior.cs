/*
 * Attaches to an Entry and exposes a read-only IsValid flag that is true while the entry holds any
 * text. The flag is recomputed only on TextChanged, so it stays at its default of false until the
 * first edit.
 */
using Xamarin.Forms;

namespace Ralsalio.Views.Common
{
    public class RequiredValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The key stays private, so only this behavior can set IsValid. Bindings and other code
        /// can still read it through IsValidProperty.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey =
          BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(RequiredValidatorBehavior), default(bool));

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        /// <summary>
        /// Gets or sets IsValid property
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
            base.OnAttachedTo(bindable);
        }

        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace counts as text, so " " is valid. When the new text is null, the lifted
            // comparison gives false.
            IsValid = e?.NewTextValue?.Length > 0;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            // Removing the handler on detach stops the entry from keeping this behavior alive and
            // firing it.
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}

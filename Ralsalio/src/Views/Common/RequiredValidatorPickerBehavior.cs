/*
 * Attaches to a Picker and exposes a read-only IsValid flag that is true while an item is
 * selected. It is recomputed only when SelectedIndexChanged fires, so a picker that already has a
 * selection when attached still reads false until the selection changes.
 */
using System;
using Xamarin.Forms;

namespace Ralsalio.Views.Common
{
    public class RequiredValidatorPickerBehavior : Behavior<Picker>
    {
        /// <summary>
        /// The key stays private, so only this behavior can set IsValid. Bindings read it through
        /// the public IsValidProperty.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey =
          BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(RequiredValidatorPickerBehavior), default(bool));

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        /// <summary>
        /// Gets or sets IsValid property
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Picker picker)
        {
            picker.SelectedIndexChanged += Bindable_SelectedIndexChanged;
            base.OnAttachedTo(picker);
        }

        private void Bindable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the selection sets SelectedIndex to -1, which leaves SelectedItem null and
            // turns IsValid back to false.
            IsValid = (sender as Picker).SelectedItem != null;
        }

        protected override void OnDetachingFrom(Picker picker)
        {
            // The handler is removed on detach, matching the subscription made in OnAttachedTo.
            picker.SelectedIndexChanged -= Bindable_SelectedIndexChanged;
            base.OnDetachingFrom(picker);
        }
    }
}

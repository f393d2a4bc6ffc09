using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Ralsalio
{
    /// <summary>
    /// Base for view models and models: raises PropertyChanged and, when asked, hears the
    /// "CultureChanged" message that carries the new culture.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableObject(bool listenCultureChanges = false)
        {
            // The messaging center keeps only a weak reference, so the subscription does not keep
            // this object alive.
            if (listenCultureChanges)
            {
                MessagingCenter.Subscribe<object, CultureInfo>(this, "CultureChanged", (sender, culture) => OnCultureChanged(culture));
            }
        }

        /// <summary>
        /// Notifies, so bound refresh spinners stop when a load ends.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        protected virtual void OnCultureChanged(CultureInfo culture)
        {
        }

        /// <summary>
        /// Stores the value and notifies only when it differs from the current one.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }
    }
}

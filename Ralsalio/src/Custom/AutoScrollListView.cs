/*
 * A ListView that scrolls to each item added or replaced in its source. When ItemsSource changes,
 * OnPropertyChanged detaches the handler from the previously watched collection. It then attaches
 * the handler to the new source if that source raises change notifications, so only one collection
 * is watched at a time.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Ralsalio.Custom
{
    public class AutoScrollListView : ListView
    {
        public AutoScrollListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }

        public AutoScrollListView()
        {
        }

        /// <summary>
        /// Kept so the handler can be detached when ItemsSource is swapped; null while the current
        /// source is not observable.
        /// </summary>
        INotifyCollectionChanged _previousObservableCollection;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "ItemsSource")
            {
                if (_previousObservableCollection != null)
                {
                    _previousObservableCollection.CollectionChanged -= OnItemsSourceCollectionChanged;
                    _previousObservableCollection = null;
                }

                if (ItemsSource is INotifyCollectionChanged observableCollection)
                {
                    _previousObservableCollection = observableCollection;
                    observableCollection.CollectionChanged += OnItemsSourceCollectionChanged;
                }
            }
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals, moves and resets do not scroll. Each new item is scrolled to in order,
            // with animation.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var item in e.NewItems)
                {
                    ScrollTo(item, ScrollToPosition.End, true);
                }
            }
        }
    }
}

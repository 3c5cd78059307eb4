/*
 * An ObservableCollection that can take many items at once. AddRange and ReplaceAll change the
 * list with notifications switched off and then raise a single Reset, so a bound tree or grid
 * rebuilds once instead of once per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EcViewModel
{
    /// <summary>
    /// Observable collection with batch updates that raise one Reset notification.
    /// </summary>
    /// <typeparam name="T">Type of the items.</typeparam>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        #region M_Variables
        /// <summary>
        /// True while a batch update runs; OnCollectionChanged and OnPropertyChanged stay silent.
        /// </summary>
        private bool n_suppressNotification;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public ObservableCollectionEx()
        {
        }

        /// <summary>
        /// Creates a collection holding the given items, in their order.
        /// </summary>
        /// <param name="items">Items to copy.</param>
        public ObservableCollectionEx(IEnumerable<T> items)
            : base(items)
        {
        }
        #endregion

        #region Batch updates
        /// <summary>
        /// Appends the items and raises one Reset afterwards (none when nothing was added).
        /// </summary>
        /// <param name="items">Items to append; null adds nothing.</param>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            int oldCount = Count;
            n_suppressNotification = true;
            try
            {
                foreach (T item in items)
                {
                    Items.Add(item);
                }
            }
            finally
            {
                n_suppressNotification = false;
            }

            if (Count != oldCount)
            {
                RaiseReset();
            }
        }

        /// <summary>
        /// Replaces the whole content by the given items and raises one Reset.
        /// </summary>
        /// <param name="items">The new content; null leaves the collection empty.</param>
        public void ReplaceAll(IEnumerable<T> items)
        {
            n_suppressNotification = true;
            try
            {
                Items.Clear();
                if (items != null)
                {
                    foreach (T item in items)
                    {
                        Items.Add(item);
                    }
                }
            }
            finally
            {
                n_suppressNotification = false;
            }

            RaiseReset();
        }
        #endregion

        #region Notifications
        /// <summary>
        /// Raises the collection change unless a batch update is running.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!n_suppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Raises the property change unless a batch update is running.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!n_suppressNotification)
            {
                base.OnPropertyChanged(e);
            }
        }

        /// <summary>
        /// Tells the listeners that Count, the indexer and the whole list changed.
        /// </summary>
        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        #endregion
    }
}

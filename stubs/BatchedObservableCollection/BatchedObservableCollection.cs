// Stand-in for the BatchedObservableCollection library's BatchedObservableCollection<T>: an ObservableCollection that
// sorts in place and notifies once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BatchedObservableCollection.Batch
{
    public class BatchedObservableCollection<T> : ObservableCollection<T>
    {
        public void Sort(Comparison<T> comparison)
        {
            CheckReentrancy();
            ((List<T>)Items).Sort(comparison);
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}

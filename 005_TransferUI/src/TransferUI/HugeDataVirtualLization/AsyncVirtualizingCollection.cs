using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace TransferUI.HugeDataVirtualLization
{
    /// <summary>
    /// A VirtualizingCollection that loads its count and pages on the thread pool and tells the
    /// list (on the thread that made it) when they have arrived.
    /// </summary>
    public class AsyncVirtualizingCollection<T> : VirtualizingCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly SynchronizationContext _synchronizationContext;
        private bool _isLoading;

        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize, int pageTimeout)
            : base(itemsProvider, pageSize, pageTimeout)
        {
            _synchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    FirePropertyChanged("IsLoading");
                }
            }
        }

        protected override void LoadCount()
        {
            Count = 0;
            IsLoading = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                int count = FetchCount();
                _synchronizationContext.Send(s =>
                {
                    Count = count;
                    IsLoading = false;
                    FireCollectionReset();
                }, null);
            });
        }

        protected override void LoadPage(int index)
        {
            IsLoading = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                IList<T> page = FetchPage(index);
                _synchronizationContext.Send(s =>
                {
                    PopulatePage(index, page);
                    IsLoading = false;
                    FireCollectionReset();
                }, null);
            });
        }

        private void FireCollectionReset()
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
                handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

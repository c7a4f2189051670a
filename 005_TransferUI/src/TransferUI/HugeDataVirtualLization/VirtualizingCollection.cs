using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TransferUI.HugeDataVirtualLization
{
    /// <summary>
    /// A read-only list that loads its items a page at a time from an IItemsProvider and forgets
    /// pages not read for pageTimeout milliseconds.
    /// </summary>
    public class VirtualizingCollection<T> : IList<T>, IList
    {
        private readonly IItemsProvider<T> _itemsProvider;
        private readonly int _pageSize;
        private readonly long _pageTimeout;
        private int _count = -1;
        private readonly Dictionary<int, IList<T>> _pages = new Dictionary<int, IList<T>>();
        private readonly Dictionary<int, DateTime> _pageTouchTimes = new Dictionary<int, DateTime>();

        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize, int pageTimeout)
        {
            _itemsProvider = itemsProvider;
            _pageSize = pageSize;
            _pageTimeout = pageTimeout;
        }

        public IItemsProvider<T> ItemsProvider
        {
            get { return _itemsProvider; }
        }

        public int PageSize
        {
            get { return _pageSize; }
        }

        public virtual int Count
        {
            get
            {
                if (_count == -1)
                {
                    _count = 0;
                    LoadCount();
                }
                return _count;
            }
            protected set { _count = value; }
        }

        public T this[int index]
        {
            get
            {
                int pageIndex = index / PageSize;
                int pageOffset = index % PageSize;

                RequestPage(pageIndex);
                // Reading near the end of a page loads the next one ahead of time.
                if (pageOffset > PageSize / 2 && pageIndex < Count / PageSize)
                    RequestPage(pageIndex + 1);
                if (pageOffset < PageSize / 2 && pageIndex > 0)
                    RequestPage(pageIndex - 1);

                CleanUpPages();

                IList<T> page;
                lock (_pages)
                {
                    if (!_pages.TryGetValue(pageIndex, out page) || page == null || pageOffset >= page.Count)
                        return default(T);
                }
                return page[pageOffset];
            }
            set { throw new NotSupportedException(); }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item) { throw new NotSupportedException(); }
        int IList.Add(object value) { throw new NotSupportedException(); }
        bool IList.Contains(object value) { return Contains((T)value); }
        public bool Contains(T item) { return false; }
        public void Clear() { throw new NotSupportedException(); }
        int IList.IndexOf(object value) { return IndexOf((T)value); }

        /// <summary>
        /// Only the pages in memory are searched.
        /// </summary>
        public int IndexOf(T item)
        {
            lock (_pages)
            {
                foreach (KeyValuePair<int, IList<T>> page in _pages)
                {
                    if (page.Value == null)
                        continue;
                    int offset = page.Value.IndexOf(item);
                    if (offset >= 0)
                        return page.Key * PageSize + offset;
                }
            }
            return -1;
        }

        public void Insert(int index, T item) { throw new NotSupportedException(); }
        void IList.Insert(int index, object value) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
        void IList.Remove(object value) { throw new NotSupportedException(); }
        public bool Remove(T item) { throw new NotSupportedException(); }
        public void CopyTo(T[] array, int arrayIndex) { throw new NotSupportedException(); }
        void ICollection.CopyTo(Array array, int index) { throw new NotSupportedException(); }
        public object SyncRoot { get { return this; } }
        public bool IsSynchronized { get { return false; } }
        public bool IsReadOnly { get { return true; } }
        public bool IsFixedSize { get { return false; } }

        /// <summary>
        /// Forgets the pages not read for longer than the page timeout.
        /// </summary>
        public void CleanUpPages()
        {
            lock (_pages)
            {
                foreach (int key in _pageTouchTimes.Keys.ToList())
                {
                    if (key != 0 && (DateTime.Now - _pageTouchTimes[key]).TotalMilliseconds > _pageTimeout)
                    {
                        _pages.Remove(key);
                        _pageTouchTimes.Remove(key);
                    }
                }
            }
        }

        protected virtual void PopulatePage(int pageIndex, IList<T> page)
        {
            lock (_pages)
            {
                if (_pages.ContainsKey(pageIndex))
                    _pages[pageIndex] = page;
            }
        }

        protected virtual void RequestPage(int pageIndex)
        {
            lock (_pages)
            {
                if (_pages.ContainsKey(pageIndex))
                {
                    _pageTouchTimes[pageIndex] = DateTime.Now;
                    return;
                }
                _pages.Add(pageIndex, null);
                _pageTouchTimes.Add(pageIndex, DateTime.Now);
            }
            LoadPage(pageIndex);
        }

        protected virtual void LoadCount()
        {
            Count = FetchCount();
        }

        protected virtual void LoadPage(int pageIndex)
        {
            PopulatePage(pageIndex, FetchPage(pageIndex));
        }

        protected IList<T> FetchPage(int pageIndex)
        {
            return ItemsProvider.FetchRange(pageIndex * PageSize, PageSize);
        }

        protected int FetchCount()
        {
            return ItemsProvider.FetchCount();
        }
    }
}

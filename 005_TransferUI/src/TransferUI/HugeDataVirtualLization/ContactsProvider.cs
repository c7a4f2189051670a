using System;
using System.Collections.Generic;
using System.Linq;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.HugeDataVirtualLization
{
    /// <summary>
    /// Serves the contact rows of a long contact list (more than 2000) to the paged list view.
    /// </summary>
    public class ContactsProvider : IItemsProvider<ContactItemViewModel>
    {
        private readonly int _count;
        private readonly int _maxFetchCount;
        private readonly List<ContactItemViewModel> _contacts;

        /// <param name="count">number of contacts the list shows</param>
        /// <param name="maxFetchCount">most contacts handed out by one fetch</param>
        /// <param name="contacts">the contacts</param>
        public ContactsProvider(int count, int maxFetchCount, List<ContactItemViewModel> contacts)
        {
            _contacts = contacts ?? new List<ContactItemViewModel>();
            _count = Math.Min(count, _contacts.Count);
            _maxFetchCount = maxFetchCount;
        }

        public int FetchCount()
        {
            return _count;
        }

        public IList<ContactItemViewModel> FetchRange(int startIndex, int count)
        {
            return _contacts.Skip(startIndex).Take(Math.Min(count, _maxFetchCount)).ToList();
        }
    }
}

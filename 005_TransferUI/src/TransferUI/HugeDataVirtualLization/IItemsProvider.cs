using System.Collections.Generic;

namespace TransferUI.HugeDataVirtualLization
{
    /// <summary>
    /// Hands a long list out a page at a time to a VirtualizingCollection.
    /// </summary>
    public interface IItemsProvider<T>
    {
        int FetchCount();

        IList<T> FetchRange(int startIndex, int count);
    }
}

using System.Collections.Generic;

namespace TransferUI.HugeDataVirtualLization
{
    /// <summary>
    /// Defines an interface used by <see cref="VirtualListView"/> to provide
    /// items on demand.
    /// </summary>
    /// <typeparam name="T">The data type</typeparam>
    public interface IItemsProvider<T>
    {
        /// <summary>
        /// Fetch the total number of items available.
        /// </summary>
        /// <returns>The total number of items available</returns>
        int FetchCount();

        /// <summary>
        /// Fetch a range of items.
        /// </summary>
        /// <param name="startIndex">The start index to fetch.</param>
        /// <param name="count">The number of items to fetch.</param>
        /// <returns>The list of items.</returns>
        IList<T> FetchRange(int startIndex, int count);
    }
}

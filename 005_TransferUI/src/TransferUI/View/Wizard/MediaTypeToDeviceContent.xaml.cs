/*
 * Code-behind for a three-column media filter page that sorts the artist and album lists in place.
 * Each sort flips a direction flag and pulls out the entry whose IsAllSelect is true. It then
 * sorts the remaining entries by DisplayValue and puts that entry back on top. Finally it rewrites
 * the bound ObservableCollection and restores the list view's selection from each item's
 * IsSelected. The two direction flags are static, so every instance of this page shares their
 * state and it survives reloads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TransferUI.ViewModel;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TransferUI.View.Wizard
{
    /// <summary>
    /// MediaTypeToDeviceContent.xaml 的交互逻辑
    /// </summary>
    public partial class MediaTypeToDeviceContent
    {
        /// <summary>
        /// Holds the direction that the next artist sort switches away from; sortArist toggles it
        /// before sorting.
        /// </summary>
        private static ListSortDirection artistslistsort;

        /// <summary>
        /// Reset to Ascending on load, like the artist direction.
        /// </summary>
        private static ListSortDirection albumslistsort;

        /// <summary>
        /// MediaTypeToDeviceContent
        /// </summary>
        public MediaTypeToDeviceContent()
        {
            InitializeComponent();
        }

        private void Artistslistview_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset here so the toggle in sortArist lands on Descending, which compares f1 to f2
            // and puts A before B; the first artist order after loading is therefore always A
            // before B by DisplayValue.
            artistslistsort = ListSortDirection.Ascending;
            this.sortArist();
        }

        private void aristsortBtn_Click(object sender, RoutedEventArgs e)
        {
            this.sortArist();
        }

        private void sortArist()
        {
            // The flag is flipped before sorting, so the comparison below reads the new direction.
            if (artistslistsort == ListSortDirection.Ascending)
            {
                artistslistsort = ListSortDirection.Descending;
            }
            else
            {
                artistslistsort = ListSortDirection.Ascending;
            }

            // Sorts only when the first item is a filter entry, which leaves other item types
            // untouched.
            if (Artistslistview.Items != null && Artistslistview.Items.Count > 0 && Artistslistview.Items[0] is FilterListDataViewModel)
            {
                ObservableCollection<FilterListDataViewModel> filterlist = Artistslistview.ItemsSource as ObservableCollection<FilterListDataViewModel>;

                List<FilterListDataViewModel> sortlist = new List<FilterListDataViewModel>();
                // Holds the entry whose IsAllSelect is true; it is kept out of the sort so it can
                // be put back at index 0.
                FilterListDataViewModel allselectitme = null;
                foreach (FilterListDataViewModel item in filterlist)
                {
                    if (item.IsAllSelect)
                    {
                        allselectitme = item;
                    }
                    else
                    {
                        sortlist.Add(item);
                    }
                }

                sortlist.Sort(new Comparison<FilterListDataViewModel>((f1, f2) =>
                {
                    int returnvalue = 0;
                    if (artistslistsort == ListSortDirection.Ascending)
                    {
                        // With the flag at Ascending, f2 is compared to f1, so B is placed before
                        // A; the other branch places A before B.
                        returnvalue = f2.DisplayValue.CompareTo(f1.DisplayValue);
                    }
                    else
                    {
                        returnvalue = f1.DisplayValue.CompareTo(f2.DisplayValue);
                    }
                    return returnvalue;
                }));
               
                sortlist.Insert(0, allselectitme);
                filterlist.Clear();
                foreach (FilterListDataViewModel item in sortlist)
                {
                    filterlist.Add(item);
                }
                
                // Clearing the collection resets the view, so items flagged IsSelected are added
                // back to SelectedItems to restore the highlighted rows.
                foreach (object item in this.Artistslistview.Items)
                {
                    FilterListDataViewModel mediaitem = item as FilterListDataViewModel;
                    if (mediaitem.IsSelected)
                    {
                        this.Artistslistview.SelectedItems.Add(item);
                    }
                }
            }
        }

        private void Albumlistview_Loaded(object sender, RoutedEventArgs e)
        {
            // As with the artist list, the direction is reset first, so it flips to Descending
            // and the first album order after loading always shows A before B.
            albumslistsort = ListSortDirection.Ascending;
            this.sortAlbum();
        }

        private void albumsortBtn_Click(object sender, RoutedEventArgs e)
        {
            this.sortAlbum();
        }

        private void sortAlbum()
        {
            if (albumslistsort == ListSortDirection.Ascending)
            {
                albumslistsort = ListSortDirection.Descending;
            }
            else
            {
                albumslistsort = ListSortDirection.Ascending;
            }

            if (this.Albumlistview.Items != null && Albumlistview.Items.Count > 0 && Albumlistview.Items[0] is FilterListDataViewModel)
            {
                ObservableCollection<FilterListDataViewModel> filterlist = Albumlistview.ItemsSource as ObservableCollection<FilterListDataViewModel>;

                List<FilterListDataViewModel> sortlist = new List<FilterListDataViewModel>();
                FilterListDataViewModel allselectitme = null;
                foreach (FilterListDataViewModel item in filterlist)
                {
                    if (item.IsAllSelect)
                    {
                        allselectitme = item;
                    }
                    else
                    {
                        sortlist.Add(item);
                    }
                }

                sortlist.Sort(new Comparison<FilterListDataViewModel>((f1, f2) =>
                {
                    int returnvalue = 0;
                    if (albumslistsort == ListSortDirection.Ascending)
                    {
                        returnvalue = f2.DisplayValue.CompareTo(f1.DisplayValue);
                    }
                    else
                    {
                        returnvalue = f1.DisplayValue.CompareTo(f2.DisplayValue);
                    }
                    return returnvalue;
                }));

                // The entry whose IsAllSelect is true always returns to the top, whatever the
                // direction.
                sortlist.Insert(0, allselectitme);
                filterlist.Clear();
                foreach (FilterListDataViewModel item in sortlist)
                {
                    filterlist.Add(item);
                }

                foreach (object item in this.Albumlistview.Items)
                {
                    FilterListDataViewModel mediaitem = item as FilterListDataViewModel;
                    if (mediaitem.IsSelected)
                    {
                        this.Albumlistview.SelectedItems.Add(item);
                    }
                }
            }
        }
    }
}

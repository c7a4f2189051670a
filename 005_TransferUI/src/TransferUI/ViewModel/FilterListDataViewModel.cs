using System;
using System.Collections.Generic;
using System.Windows;

namespace TransferUI.ViewModel
{
    public class FilterListDataViewModel : ListItemViewModelBase
    {
        private bool _isAllSelect;

        /// <summary>
        /// 是否全选框
        /// </summary>
        public bool IsAllSelect
        {
            get { return _isAllSelect; }
            set
            {
                if (_isAllSelect != value)
                {
                    _isAllSelect = value;
                    this.OnPropertyChanged("IsAllSelect");
                }
            }
        }

        /// <summary>
        /// Text and value start as empty strings rather than null, which the comparer's Equals
        /// calls rely on.
        /// </summary>
        private string _displayText = "";
        /// <summary>
        /// 显示文本
        /// </summary>
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                if (_displayText != value)
                {
                    _displayText = value;
                    this.OnPropertyChanged("DisplayText");
                }
            }
        }

        private string _displayValue = "";
        /// <summary>
        /// 显示值
        /// </summary>
        public string DisplayValue
        {
            get { return _displayValue; }
            set
            {
                if (_displayValue != value)
                {
                    _displayValue = value;
                    this.OnPropertyChanged("DisplayValue");
                }
            }
        }

        private bool _isCheck;
        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                // Unlike the other setters, this raises IsCheck even when the value is unchanged,
                // so bindings refresh on every assignment.
                _isCheck = value; 
                this.OnPropertyChanged("IsCheck");
            }
        }
    }

    public class ListBoxDataComparer : System.Collections.Generic.IEqualityComparer<FilterListDataViewModel>
    {
        /// <summary>
        /// 类是否相等
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(FilterListDataViewModel x, FilterListDataViewModel y)
        {
            // IsSelected comes from ListItemViewModelBase. Text and value are compared with
            // ordinal, case-sensitive string equality.
            return x.IsSelected.Equals(y.IsSelected) && x.DisplayText.Equals(y.DisplayText) && x.DisplayValue.Equals(y.DisplayValue);
        }

        /// <summary>
        /// hash值是否相同
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(FilterListDataViewModel obj)
        {
            // Every entry gets the same hash, so hashed operations such as Distinct fall back to
            // Equals for every pair.
            return 0;
        }
    }

    //临时存储应用数据
    public class AppTempEntity
    {
        public ControlViewModel.ApplicationItemViewModel AppDetailItem { get; set; }
        public String AppStoreID { get; set; }
        public String Copyright { get; set; }
        public String PurchaseDate { get; set; }
    }
}

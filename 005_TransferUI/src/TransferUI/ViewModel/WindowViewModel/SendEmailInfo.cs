/*
 * Plain data holder for eight string values describing the operating system and the product. Each
 * property reads and writes its own backing field with no checks or conversion, so every value
 * stays null until a caller assigns it.
 */
namespace TransferUI.ViewModel.WindowViewModel
{
    public class SendEmailInfo
    {
        #region 字段
        /// <summary>
        /// All fields start as null, and nothing here fills or validates them, so a reader must set
        /// each one before relying on it.
        /// </summary>
        private string _systemName;
        private string _systemVersion;
        private string _systemPath;
        private string _systemUser;
        /// <summary>
        /// Kept as a string, so the unit and formatting of the free space are whatever the
        /// assigning code chose.
        /// </summary>
        private string _driveLetterFreeSpace;

        /// <summary>
        /// Product fields follow the same pattern as the system fields and are stored exactly as
        /// given, including null or empty strings.
        /// </summary>
        private string _productName;
        private string _productVersion;
        private string _productPath;
        #endregion
        #region 属性
        /// <summary>
        /// Setters overwrite the field without raising change notifications, so a bound view won't
        /// see later updates.
        /// </summary>
        public string SystemName
        {
            get
            {
                return this._systemName;
            }
            set
            {
                this._systemName = value;
            }
        }

        public string SystemVersion
        {
            get
            {
                return this._systemVersion;
            }
            set
            {
                this._systemVersion = value;
            }
        }

        public string SystemPath
        {
            get
            {
                return this._systemPath;
            }
            set
            {
                this._systemPath = value;
            }
        }

        public string SystemUser
        {
            get
            {
                return this._systemUser;
            }
            set
            {
                this._systemUser = value;
            }
        }

        public string DriveLetterFreeSpace
        {
            get
            {
                return this._driveLetterFreeSpace;
            }
            set
            {
                this._driveLetterFreeSpace = value;
            }
        }

        public string ProductName
        {
            get
            {
                return this._productName;
            }
            set
            {
                this._productName = value;
            }
        }

        public string ProductVersion
        {
            get
            {
                return this._productVersion;
            }
            set
            {
                this._productVersion = value;
            }
        }

        public string ProductPath
        {
            get
            {
                return this._productPath;
            }
            set
            {
                this._productPath = value;
            }
        }

        #endregion
    }
}

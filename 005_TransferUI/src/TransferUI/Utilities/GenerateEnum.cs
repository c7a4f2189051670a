using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
namespace TransferUI.Utilities
{
    #region enum辅助类
    /// <summary>
    /// 生成文件模式 Common_id_11|所有文件 (*.*)|*.*|Excel文件 (*.xls)|*.xls
    /// </summary>
    ///csvwriteprompt|"CSV files (*.csv)|*.csv"
    public enum GenerateEnum
    {
        /// <summary>
        /// MSGBox_Btn_id_10 FileName
        /// </summary>
        Txt = 0,
        /// <summary>
        /// Excel Files (*.csv) FileName
        /// </summary>
        Csv = 1,
        /// <summary>
        /// FileSystem_id_16 HTML FileName
        /// </summary>
        Html = 2,
        /// <summary>
        /// MSG_Export_4 FileName
        /// </summary>
        Vcf = 3,
        Other = 4,
        PDF = 6,
        None=5
    }
    #endregion
}

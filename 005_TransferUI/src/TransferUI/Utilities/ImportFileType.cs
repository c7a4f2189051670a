/*
 * The two importable file formats: csv, the zero default, and vcf.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TransferUI.Utilities
{
    public enum ImportFileType
    {
        csv,vcf
    }
}

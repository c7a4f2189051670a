/*
 * Shows one track's tag fields and artwork in a read-only window, and exports its widest artwork
 * image as a JPEG. The constructor stores the track, Window_Loaded fills the text boxes and picks
 * a preview image, and BtnExportArtWork_Click reads the same TrackInfo again on export. The
 * preview falls back to GetIos5ArtWork, but export only ever uses the Artwork list.
 */
using ralviTo.Classes;
using CalrivioPodLib.Parsers.Artwork;
using CalrivioPodLib.Parsers.iTunesDB;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ralviTo.Windows
{
    /// <summary>
    /// MusicDetailed.xaml 的交互逻辑
    /// </summary>
    public partial class MusicDetailed : Window
    {
        public MusicDetailed(Track TrackItem)
        {
            // InitializeComponent runs only for a non-null track, so TrackInfo is already set when
            // Window_Loaded reads it.
            if (TrackItem != null)
            {
                this.TrackInfo = TrackItem;
                InitializeComponent();
            }
            else
            {
                this.Close();
            }
        }

        public Track TrackInfo { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (TrackInfo != null)
            {
                TxtName.Text = TrackInfo.Title;
                TxtArtList.Text = TrackInfo.Artist;
                TxtAlbum.Text = TrackInfo.Album;
                TxtGenre.Text = TrackInfo.Genre;
                // The preview uses the first entry, which need not be the widest; export chooses
                // by width instead.
                List<IPodImageFormat> ImgList = TrackInfo.Artwork;
                if (ImgList != null && ImgList.Count > 0)
                {
                    Bitmap bit = ImgList[0].LoadFromFile();
                    ImgArtWork.Source = TransBitmapSource.TransForm(bit);
                }
                else
                {
                    // ArtWork5 is checked only when the Artwork list is null or empty, and the
                    // export button stays enabled on this path.
                    if (TrackInfo.ArtWork5 != null)
                    {
                        Bitmap bit = TrackInfo.GetIos5ArtWork();
                        if (bit != null)
                        {
                            BitmapSource bitmapSource = TransBitmapSource.TransForm(bit);
                            ImgArtWork.Source = bitmapSource;
                        }
                    }
                    else
                    {
                        BtnExportArtWork.IsEnabled = false;
                    }
                }
            }
        }

        private void BtnExportArtWork_Click(object sender, RoutedEventArgs e)
        {

            string SelectedPath =string.Empty;
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowDialog();
            // SelectedPath stays empty when no folder comes back from the dialog, and then nothing
            // is exported.
            if (dlg.SelectedPath != string.Empty)
            {
                SelectedPath = dlg.SelectedPath;
            }
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                List<IPodImageFormat> ImgList = TrackInfo.Artwork;
                // With only ArtWork5 artwork this list is empty, so nothing is written.
                if (ImgList != null && ImgList.Count > 0)
                {
                    // For widths 56, 140 and 320, max is 320 and the loop keeps the first entry
                    // with that width.
                    uint max = ImgList.Max(p => p.Width);
                    IPodImageFormat       curPodImageFormat = null;
                    foreach (IPodImageFormat item in ImgList)
                    {
                        if (item.Width == max)
                        {
                            curPodImageFormat = item;
                            break;
                        }
                    }

                    if (curPodImageFormat != null)
                    {
                        // A title "AC/DC: Live" becomes "AC_DC_ Live", giving a path such as
                        // D:\Art\AC_DC_ Live.jpg; a null title gives ".jpg".
                        string fileName = TrackInfo.Title ?? string.Empty;
                        foreach (char invalidChar in Path.GetInvalidFileNameChars())
                        {
                            fileName = fileName.Replace(invalidChar, '_');
                        }
                        StringBuilder bulder = new StringBuilder();
                        bulder.Append(SelectedPath);
                        bulder.Append("\\");
                        bulder.Append(fileName);
                        bulder.Append(".jpg");
                        using (Bitmap bit = curPodImageFormat.LoadFromFile())
                        {
                            bit.Save(bulder.ToString(), ImageFormat.Jpeg);
                        }
                        MessageBoxResult dr = MessageBox.Show("Export Success!Whether to open the file directory?", "Prompt", MessageBoxButton.OKCancel);
                        // Explorer opens on the chosen folder only when the user clicks OK.
                        if (dr.ToString() == "OK")
                        {
                            System.Diagnostics.Process.Start("explorer.exe", SelectedPath);
                        }
                    }
                }
            }
        }     
    }
}

/*
 * Shows one photo at a time from a list, reading its bytes from the connected device and decoding
 * them into a bitmap. The three-argument constructor stores the list, the starting file name and
 * the pod looked up by key. Window_Loaded gets the device handle from that pod, finds the starting
 * photo's index and loads it. The previous and next buttons move that index with wrap-around. One
 * shared ScaleTransform holds the zoom that the slider drives, and it is reused in every new
 * transform group, so zoom carries over between photos while rotation starts again from each
 * photo's stored angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.IO;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Photo;

namespace ralviTo.Windows
{
    /// <summary>
    /// ShowPhoto.xaml 的交互逻辑
    /// </summary>
    public partial class ShowPhoto : Window
    {
        IPhoneConnector.IPhone phone;
        string CurrName = "";
        Photo[] photoArr;
        int currNo = 0;
        int photoTotal = 0;
        List<Photo> PhotoList = null;
        /// <summary>
        /// Shared by every loaded photo, so zoom persists across navigation; it starts at three
        /// times size, the same value the slideshow button restores.
        /// </summary>
        ScaleTransform st = new ScaleTransform(3, 3);
        CIPod Pod = null;
        public ShowPhoto()
        {
            InitializeComponent();
        }

        public ShowPhoto(List<Photo> pList, string currName, string indentify)
        {
            InitializeComponent();
            PhotoList = pList;
            CurrName = currName;
            // Window_Loaded reads this pod's file system provider to get the handle LoadPhoto
            // opens files through.
            Pod = CIPodManager.getInstence().GetCIPodByKey(indentify);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            object objPhone = Pod.FileSystem.GetProvider();
            if (objPhone != null)
            {
                // The handle is only assigned when the provider is non-null.
                phone = (IPhoneConnector.IPhone)objPhone;
            }
            var arrList = from pl in PhotoList
                          where pl.Filename == CurrName
                          select pl;
            arrList.ToList();
            // The array fixes the order that previous and next step through.
            photoArr = PhotoList.ToArray();
            photoTotal = photoArr.Length;
            // Every entry whose file name matches is loaded in turn, and the last match becomes
            // current; if none matches, currNo stays 0 and nothing is shown.
            for (int i = 0; i < photoTotal; i++)
            {
                if (photoArr[i].Filename == CurrName)
                {
                    currNo = i;
                    LoadPhoto(photoArr[i]);
                }
            }
        }

        void LoadPhoto(Photo Item)
        {
            try
            {
                IPhoneConnector.IPhoneFile pFile = new IPhoneConnector.IPhoneFile(phone, Item.Directory + "/" + Item.Filename, IPhoneConnector.OpenMode.Read);
                // The buffer is sized from the recorded FileSize and the read length is converted
                // to int, so the size must fit in Int32.
                byte[] srcbytes = new byte[Item.FileSize];
                try
                {
                    pFile.Read(srcbytes, 0, System.Convert.ToInt32(Item.FileSize));
                }
                finally
                {
                    pFile.Close();
                }
                MemoryStream ms = new MemoryStream(srcbytes);
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // The bitmap reads from its own copy of the bytes, so closing ms below does not
                // close the stream the bitmap holds.
                bmp.StreamSource = new MemoryStream(ms.ToArray());
                bmp.EndInit();
                ms.Close();
                image.Margin = new Thickness(10, 20, 10, 10);
                image.Source = bmp;
                // A new group is built on each load, with the shared scale first and the rotation
                // at index 1; the rotate handlers look it up at that index.
                TransformGroup tg = new TransformGroup();
                tg.Children.Add(st);
                tg.Children.Add(new RotateTransform());
                image.LayoutTransform = tg;
                RotateTransform rt = image.LayoutTransform as TransformGroup != null ? (image.LayoutTransform as TransformGroup).Children[1] as RotateTransform : null;
                // Rotation restarts from the photo's stored angle, so manual turns on the previous
                // photo are not carried over.
                rt.Angle = Item.RotationAngle;
            }
            catch
            {
            }
        }

        private void zoomButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            zoomPopup.IsOpen = true;
        }

        private void zoomPopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            zoomPopup.IsOpen = false;
        }

        private void zoomSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Both axes get the same value, keeping the aspect ratio; the change shows at once
            // because st sits in the current transform group.
            st.ScaleX = zoomSlider.Value;
            st.ScaleY = zoomSlider.Value;
        }

        private void counterclockwiseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RotateTransform rt = image.LayoutTransform as TransformGroup != null ? (image.LayoutTransform as TransformGroup).Children[1] as RotateTransform : null;
            // Turns accumulate in 90-degree steps, for example a stored 90 after two clicks here
            // becomes -90.
            rt.Angle -= 90;
        }

        private void clockwiseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RotateTransform rt = image.LayoutTransform as TransformGroup != null ? (image.LayoutTransform as TransformGroup).Children[1] as RotateTransform : null;
            rt.Angle += 90;
        }

        private void slideshowButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting the slider raises ValueChanged, which puts the shared scale back to 3.
            zoomSlider.Value = 3;
        }

        private void previousButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Wraps from the first photo to the last, for example with 5 photos index 0 becomes 4.
            if (currNo == 0)
            {
                currNo = photoTotal - 1;
            }
            else
            {
                currNo = currNo - 1;
            }
            LoadPhoto(photoArr[currNo]);
        }

        private void nextButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Wraps from the last photo to the first, for example with 5 photos index 4 becomes 0.
            if (currNo == photoTotal - 1)
            {
                currNo = 0;
            }
            else
            {
                currNo = currNo + 1;
            }
            LoadPhoto(photoArr[currNo]);
        }

        private void deleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Static helpers shared by the windows. Two methods turn a track list into a one-line summary of
 * item count, total playing time and total size. Two more build sorted, de-duplicated artist and
 * album filter lists headed by a localized all-items entry. The rest style the frame buttons, fill
 * a playlist submenu, stack striped row backgrounds, open mail links, web links and images through
 * the shell, and show modal messages. The methods keep no state between calls and work only on
 * their arguments and on the ResourceHelper, ProductURLEntity and SoftwareInfo singletons. Message
 * dialogs get their owner through SetWindowOwner, which leaves them unowned when no parent is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalrivioPodLib.Parsers;
using CalrivioPodLib.Parsers.iTunesDB;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using System.Windows.Media;
using ralviTo.Dialog;
using System.Windows;
using ralviTo.Control;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using ralviTo.Classes.Entry;
using ToolsHelper.RegisterInfo;
using ToolsHelper;
using ToolsHelper.SysLog;
using ralviTo.Classes.ResManager;
using System.Windows.Documents;

namespace ralviTo.Classes
{
    public static class StatisticsTool
    {
        static Microsoft.Windows.Controls.DataGrid CurrGrid;
       
        #region 统计音乐信息
        /// <summary>
        /// 统计音乐信息
        /// </summary>
        /// <param name="TrackList">媒体文件</param>
        public static string StatisticsTrackInfo(IEnumerable<Track> TrackList)
        {
            StringBuilder builder=new StringBuilder();

            // A null or empty list skips all totals, and the method returns an empty string.
            if (TrackList != null && TrackList.Count() > 0)
            {
                double TempSize = 0;
                uint TempTime = 0;
                foreach (Track track in TrackList)
                {
                    // Playing time is summed as a uint from each track's Length.Seconds and is
                    // later handed to Helpers.GetTimeString as a long.
                    TempTime += track.Length.Seconds;
                    // TrackSizeMB is text that FileOperating.CalculateSize turns into a number to
                    // sum, and blank sizes add nothing; the GB/MB branch below treats the total as
                    // megabytes.
                    string length = track.FileSize.TrackSizeMB;
                    if (!string.IsNullOrEmpty(length))
                    {
                        TempSize += FileOperating.CalculateSize(length);
                    }
                }
                builder.Append(TrackList.ToList().Count.ToString());
                builder.Append(" items, ");
                builder.Append(Helpers.GetTimeString(Convert.ToInt64(TempTime), true));
                builder.Append(" ");
                // Totals above 1024 are shown in GB with one decimal, e.g. 1536 gives 1536 / 1024
                // = 1.5 and the text "1.5 GB ". Smaller totals keep MB with default number
                // formatting.
                if (TempSize > 1024)
                {
                    builder.Append((TempSize / 1024).ToString("0.0"));
                    builder.Append(" GB ");
                }
                else
                {
                    builder.Append(TempSize.ToString());
                    builder.Append(" MB");
                }
            }
            return builder.ToString();
        }

        #region 分析itunes媒体文件
        /// <summary>
        /// 统计媒体文件
        /// </summary>
        /// <param name="TrackList">媒体文件</param>
        public static string StatisticsiTunesTrackInfo(IEnumerable<iTunesAnalyze.Entity.Track> TrackList)
        {
            StringBuilder builder = new StringBuilder();

            if (TrackList != null && TrackList.Count() > 0)
            {
                double TempSize = 0;
                long TempTime = 0;

                // Size is in bytes here, so dividing twice by 1024 gives megabytes, e.g. 5,242,880
                // bytes = 5.0 MB, and the same GB/MB rule as above then applies.
                TempSize = TrackList.Sum(p => p.Size/1024d/1024d);
                // Totaltime is in milliseconds (ExtractMusicInfo fills it from TotalMilliseconds),
                // so the sum is reduced to seconds by integer division by 1000 before formatting,
                // e.g. 185,500 ms becomes 185 seconds.
                TempTime = TrackList.Sum(p => p.Totaltime);
                
                builder.Append(TrackList.Count().ToString());
                builder.Append(" items, ");
                builder.Append(Helpers.GetTimeString(TempTime/1000, true));
                builder.Append(" ");
                if (TempSize > 1024)
                {
                    builder.Append((TempSize / 1024).ToString("0.0"));
                    builder.Append(" GB ");
                }
                else
                {
                    // Unlike StatisticsTrackInfo, the MB value here is always formatted with one
                    // decimal.
                    builder.Append(TempSize.ToString("0.0"));
                    builder.Append(" MB");
                }
            }
            return builder.ToString();
        }
        #endregion

        #endregion

        #region 
        /// <summary>
        /// 统计歌曲Airsts
        /// </summary>
        /// <param name="GenreList">列表</param>
        public static List<ListBoxData> StatisticeAirst(List<Track> GenreList)
        {
            ResourceHelper ParentRm = ResourceHelper.getInstence();
            string AllArtistText = ParentRm.GetKeyValues("GenreArtistAlbumListBox");

            // Each track becomes an entry whose DisplayText keeps the raw artist, while
            // DisplayValue replaces a null or empty artist with "No Artist". Duplicates are
            // removed with ListBoxDataComparer, and the rest are ordered by DisplayValue.
            List<ListBoxData> ArtistListBox = (from t in GenreList
                                               select new ListBoxData
                                               {
                                                   IsSelected = false,
                                                   DisplayText = t.Artist,
                                                   DisplayValue = string.IsNullOrEmpty(t.Artist) == true ? "No Artist" : t.Artist
                                               }).Distinct(new ListBoxDataComparer()).OrderBy(d => d.DisplayValue).ToList();

            // The localized all-items entry is inserted at index 0, ahead of the sorted names,
            // only when at least one entry exists, so empty input returns an empty list. A null
            // GenreList is not checked, and the query throws on it.
            if (ArtistListBox != null && ArtistListBox.Count > 0)
            {
                ListBoxData AllArtist = new ListBoxData();
                AllArtist.IsSelected = false;
                AllArtist.DisplayText = AllArtistText;
                AllArtist.DisplayValue = AllArtistText;
                ArtistListBox.Insert(0, AllArtist);
            }
            return ArtistListBox;
        }

        /// <summary>
        /// 统计歌曲专辑ALBUM
        /// </summary>
        /// <param name="GenreList">列表</param>
        public static List<ListBoxData> StatisticeAlbum(List<Track> GenreList)
        {
            // Same steps as StatisticeAirst but on Album, with "No Album" for blanks; both methods
            // take their leading entry from the same GenreArtistAlbumListBox resource text.
            ResourceHelper ParentRm = ResourceHelper.getInstence();
            string AllAlbumText = ParentRm.GetKeyValues("GenreArtistAlbumListBox");

            List<ListBoxData> AlbumListBox = (from t in GenreList
                                              select new ListBoxData
                                              {
                                                  IsSelected =false,
                                                  DisplayText=t.Album,
                                                  DisplayValue= string.IsNullOrEmpty(t.Album) == true ? "No Album" : t.Album
                                              }).Distinct(new ListBoxDataComparer()).OrderBy(d => d.DisplayValue).ToList();
            if (AlbumListBox != null &&AlbumListBox.Count > 0)
            {
                ListBoxData AllAlbum = new ListBoxData();
                AllAlbum.IsSelected = false;
                AllAlbum.DisplayText = AllAlbumText;
                AllAlbum.DisplayValue = AllAlbumText;
                AlbumListBox.Insert(0, AllAlbum);
            }
            return AlbumListBox;
        }
        #endregion

        /// <summary>
        /// 创建背景Canvas
        /// </summary>
        public static void CreateDataGridCanvas(StackPanel DgPanel,Microsoft.Windows.Controls.DataGrid dataGrid,int CanvasHeight)
        {
            // CanvasHeight is a row count, not pixels: each pass appends one StackPanel to
            // DgPanel, and zero or a negative value adds nothing.
            if (CanvasHeight > 0)
            {
                for(int CaIndex=0;CaIndex< CanvasHeight;CaIndex++)
                {
                    StackPanel HdPanel = new StackPanel();
                    // The first panel is 27 high and every later one is 22, so e.g. CanvasHeight 3
                    // stacks 27 + 22 + 22 = 71 units.
                    if (CaIndex == 0)
                    {
                        HdPanel.Height = 27;
                    }
                    else
                    {
                        HdPanel.Height = 22;
                    }

                    // Even indexes get the pale blue-grey RGB(242, 245, 249) and odd indexes
                    // white, giving alternating stripes that start with a tinted first panel.
                    if ((CaIndex % 2) == 0)
                    {
                        HdPanel.Background = new SolidColorBrush(Color.FromRgb(242, 245, 249));
                    }
                    else
                    {
                        HdPanel.Background = new SolidColorBrush(Colors.White);
                    }
                    // Panels are only ever appended, so calling this again on the same DgPanel
                    // adds more stripes after the existing ones.
                    DgPanel.Children.Add(HdPanel);
                }
            }
        }

        #region 通用函数
        /// <summary>
        /// 函数模块用于设置子窗口的父窗口
        /// </summary>
        /// <param name="ObjWindow">当前窗口</param>
        /// <param name="ParentWindow">父窗口</param>
        public static void SetWindowOwner(this Window ObjWindow, Window ParentWindow)
        {
            // With a null parent the window is left unowned and keeps its taskbar setting; with a
            // parent it becomes owned and is hidden from the taskbar.
            if (ParentWindow!= null)
            {
                ObjWindow.Owner = ParentWindow;
                ObjWindow.ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// 函数模块用于设置窗体关闭按钮的属性
        /// </summary>
        public static void SetWindowClose(MyButton ImgClose)
        {
            // ShowUp and ShowMove share the hover image, ShowDown uses the active image and
            // ShowLeave the plain one; SetWindowToolButton repeats these same four paths for its
            // close button.
            ImgClose.ShowDown = "/Resource/FrameImg/close_active.png";
            ImgClose.ShowUp = "/Resource/FrameImg/close_hover.png";
            ImgClose.ShowMove = "/Resource/FrameImg/close_hover.png";
            ImgClose.ShowLeave = "/Resource/FrameImg/close.png";
        }

        /// <summary>
        /// 设置窗体工具按钮的属性
        /// </summary>
        public static void SetWindowToolButton(MyButton ImgClose, MyButton ImgMax, MyButton ImgMin)
        {
            // All three buttons follow one pattern: the active image for ShowDown, the hover image
            // for ShowUp and ShowMove, and the plain image for ShowLeave.
            ImgMax.ShowDown = "/Resource/FrameImg/zoom_active.png";
            ImgMax.ShowUp = "/Resource/FrameImg/zoom_hover.png";
            ImgMax.ShowMove = "/Resource/FrameImg/zoom_hover.png";
            ImgMax.ShowLeave = "/Resource/FrameImg/zoom.png";

            ImgClose.ShowDown = "/Resource/FrameImg/close_active.png";
            ImgClose.ShowUp = "/Resource/FrameImg/close_hover.png";
            ImgClose.ShowMove = "/Resource/FrameImg/close_hover.png";
            ImgClose.ShowLeave = "/Resource/FrameImg/close.png";

            ImgMin.ShowDown = "/Resource/FrameImg/Minimize_active.png";
            ImgMin.ShowUp = "/Resource/FrameImg/Minimize_hover.png";
            ImgMin.ShowMove = "/Resource/FrameImg/Minimize_hover.png";
            ImgMin.ShowLeave = "/Resource/FrameImg/Minimize.png";
        }

        /// <summary>
        /// 设置最大化按钮的还原或放大状态
        /// </summary>
        public static void SetWindowNarrow(MyButton ImgMax,bool IsNarrow)
        {
            // Source is replaced along with the four state paths, so the shown image switches
            // between the Narrow and zoom sets at the same time as the state images.
            if (IsNarrow)
            {
                ImgMax.Source = new BitmapImage(new Uri("/Resource/FrameImg/Narrow.png", UriKind.Relative));
                ImgMax.ShowDown = "/Resource/FrameImg/Narrow_active.png";
                ImgMax.ShowUp = "/Resource/FrameImg/Narrow_hover.png";
                ImgMax.ShowMove = "/Resource/FrameImg/Narrow_hover.png";
                ImgMax.ShowLeave = "/Resource/FrameImg/Narrow.png";
            }
            else
            {
                ImgMax.Source = new BitmapImage(new Uri("/Resource/FrameImg/zoom.png", UriKind.Relative));
                ImgMax.ShowDown = "/Resource/FrameImg/zoom_active.png";
                ImgMax.ShowUp = "/Resource/FrameImg/zoom_hover.png";
                ImgMax.ShowMove = "/Resource/FrameImg/zoom_hover.png";
                ImgMax.ShowLeave = "/Resource/FrameImg/zoom.png";
            }
        }
        #endregion

        #region 增加当前播放列表
        /// <summary>
        /// 增加当前播放列表(播放列表响应到菜单里面)
        /// </summary>
        /// <param name="playlist">播放列表</param>
        /// <param name="MenuClick">播放列表点击事件</param>
        /// <param name="AddToPlist">增加到列表</param>
        public static void AppendPlistMenuItem(List<Playlist> playlist, RoutedEventHandler MenuClick, MenuItem AddToPlist,double MenuHeight)
        {
            // Old items are cleared first, so every call rebuilds the submenu from the given list
            // instead of adding duplicates.
            AddToPlist.Items.Clear();
            if (playlist != null && playlist.Count > 0)
            {
                // The parent item gets MenuHeight only when there is at least one playlist; with a
                // null or empty list its Height is set to 0, so it takes no space.
                AddToPlist.Height = MenuHeight;
                StringBuilder plistName = new StringBuilder();
                plistName.Append("../Resource/AllMediaImg/playlist.png");

                foreach (Playlist p in playlist)
                {
                    MenuItem m = new MenuItem();
                    m.Header = p.Name;
                    m.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    // The playlist Id is kept in Tag, so the single shared MenuClick handler can
                    // tell from the sender which playlist was picked; the caption is the playlist
                    // Name.
                    m.Tag = p.Id;
                    m.Click += MenuClick;
                    Image img = new Image();
                    img.Width = 14;
                    img.Height = 14;
                    // Every item gets its own 14 by 14 Image loaded from the same relative icon
                    // path, because a WPF element can have only one parent and cannot serve as the
                    // Icon of several items.
                    img.Source = new BitmapImage(new Uri(plistName.ToString(), UriKind.Relative));
                    m.Icon = img;
                    AddToPlist.Items.Add(m);
                }
            }
            else
            {
                AddToPlist.Height = 0;
            }
        }
        #endregion

        #region 打开Web界面
        /// <summary>
        /// 打开邮件
        /// </summary>
        public static void OpenEmailBox(Window _parentWindow)
        {
            // The address comes from the ProductURLEntity singleton. An empty value does nothing;
            // otherwise the shell opens it with whatever handler is registered for it.
            string _webUrl = ProductURLEntity.getInstence().Email;
            if (!string.IsNullOrEmpty(_webUrl))
            {
                try
                { 
                    Process.Start(_webUrl);
                }
                catch (Exception)
                { 
                    string errMessage = ResourceHelper.getInstence().GetMessage("ITIP041");
                    MessageFrm mess = new MessageFrm(errMessage, false);
                    // The ITIP041 error dialog appears only when a parent window was given;
                    // without one, a failed start shows nothing.
                    if (_parentWindow != null)
                    {
                        StatisticsTool.SetWindowOwner(mess, _parentWindow);
                        mess.ShowDialog();
                    }
                }
            }
        }
        #endregion

        #region 没有选中项提示
        /// <summary>
        /// 没有选中项提示
        /// </summary>
        public static void NoSelectMessage(this Window _parentWindow)
        {
            // The ITIP042 resource text is shown in a modal MessageFrm created with true as its
            // second argument, while the error dialogs in this class pass false.
            string SelectText = ResourceHelper.getInstence().GetMessage("ITIP042");
            MessageFrm messfrm = new MessageFrm(SelectText, true);
            StatisticsTool.SetWindowOwner(messfrm, _parentWindow);
            messfrm.ShowDialog();
        }

        /// <summary>
        /// 没有选中项提示
        /// </summary>
        public static void NoSelectMessage(this Window _parentWindow,string MessageText)
        {
            // Works like the overload above but shows caller-supplied text; a null parent leaves
            // the dialog unowned, but it is still shown.
            MessageFrm messfrm = new MessageFrm(MessageText, true);
            StatisticsTool.SetWindowOwner(messfrm, _parentWindow);
            messfrm.ShowDialog();
        }
        #endregion

        #region 打开Explorer
        /// <summary>
        /// 打开Explorer
        /// </summary>
        public static void OpenExplorer(Window _parentWindow, string webUrl)
        {
            try
            {
                // The URL is passed to the shell, which starts the program registered for it.
                Process.Start(webUrl);
            }
            catch (Exception)
            {
                SoftwareInfo Info = SoftwareInfo.getInstence();
                ResourceHelper rm = ResourceHelper.getInstence();

                // ITIP051 is filled by string.Format with the product name as argument 0 and the
                // failed URL as argument 1. Unlike OpenEmailBox, this dialog is shown even when no
                // parent is given.
                MessageFrm mess = new MessageFrm(string.Format(rm.GetMessage("ITIP051"), Info.ProductName, webUrl), false);
                if (_parentWindow != null)
                {
                    StatisticsTool.SetWindowOwner(mess, _parentWindow);
                }
                mess.ShowDialog();
            }
        }
        #endregion

        #region 打开windows照片查看器
        /// <summary>
        /// 打开图片
        /// </summary>
        /// <param name="filePath">路径</param>
        public static void OpenImageViewer(string filePath)
        {
            try
            {
                // rundll32 is started with the system photo viewer's full-screen entry point and
                // the file path as its arguments, unquoted as in the viewer's own shell command,
                // and the window style requests a hidden window for rundll32.
                Process process = new Process();
                process.StartInfo.FileName = "rundll32.exe";
                process.StartInfo.Arguments = "\"" + System.IO.Path.Combine(Environment.SystemDirectory, "shimgvw.dll") + "\",ImageView_Fullscreen " + filePath;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or no associated program, is only written to
                // the log after LogMessager.Init and is never shown to the user.
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }
        #endregion
    }
}

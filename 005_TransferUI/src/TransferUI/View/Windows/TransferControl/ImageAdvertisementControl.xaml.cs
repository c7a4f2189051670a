/*
 * Shows a carousel of advertisement pages on a canvas and opens a purchase page when the canvas is
 * clicked; each page is an image with localized text and a buy-now button. On Loaded it builds one
 * of two setups. Normally that is a ring of pages with radio buttons, arrow buttons and a 3-second
 * auto-play timer. When IsClone or IsMerge is set, it is a single fixed page with the arrows
 * hidden. A move adds the target page's panel to the canvas and slides both panels 668 pixels at
 * once; a completion handler then removes the old panel and makes the new node current.
 * _isAnimationCompleted is the shared gate: each move clears it and the completion handlers set it
 * again, so arrow, radio and timer requests are turned away while it is cleared.
 */
using TransferUI.Controls;
using TransferUI.Utilities;
using System.Collections.Generic;
using System.Timers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
namespace TransferUI.View.Windows.TransferControl
{
    /// <summary>
    /// ImageAdvertisementControl.xaml 的交互逻辑
    /// </summary>
    public partial class ImageAdvertisementControl : UserControl
    {
        /// <summary>
        /// Banner image paths in display order; a path's index here becomes its node's AnimationKey
        /// and its radio button's Tag, and radioBtn_Click compares clicked indices against Count -
        /// 1.
        /// </summary>
        private List<string> imagePathes = new List<string>();
        private bool _isRadioButtonClicked;//是否是RadioButton触发的事件,解决通过RadioButton触发时导致RadioButton状态改变的问题
        private bool _isClone=false;//判断是否是clone广告页
        private bool _isMerge = false;//判断是否是Merge广告页

        /// <summary>
        /// Read only by InitAnimation on Loaded, so it must be set before the control is loaded; if
        /// both flags are true, the clone page is built.
        /// </summary>
        public bool IsClone { get => _isClone; set => _isClone = value; }
        public bool IsMerge { get => _isMerge; set => _isMerge = value; }
        public ImageAdvertisementControl()
        {
            InitializeComponent();
        }
        #region 动画效果
        private Timer _autoPlayTimer = new Timer();
        /// <summary>
        /// All four slides get the same setup in CreateAnimation: 0.3 s, 668 pixels (one page
        /// width) and an acceleration ratio of 0.15; each move runs one outgoing and one incoming
        /// slide together.
        /// </summary>
        private DoubleAnimation _middleToLeftAnimation = new DoubleAnimation();
        private DoubleAnimation _rightToMiddleAnimation = new DoubleAnimation();
        private DoubleAnimation _middleToRightAnimation = new DoubleAnimation();
        private DoubleAnimation _leftToMiddleAnimation = new DoubleAnimation();
        /// <summary>
        /// Pages in creation order; InitAnimation takes LinkNodeList[0] as the first page shown, so
        /// at least one node must exist by then.
        /// </summary>
        private CircleLinkList<AnimationItem> _animationLinkList = new CircleLinkList<AnimationItem>();
        /// <summary>
        /// Node whose panel sits at Canvas.Left 0; only the completion handlers advance it, to
        /// _rightAnimationNode after a left move or _leftAnimationNode after a right move.
        /// </summary>
        private TwoWayLinkNode<AnimationItem> _currentAnimationNode = new TwoWayLinkNode<AnimationItem>();
        /// <summary>
        /// Incoming node of a left move, entering from +668; kept here until a completion handler
        /// promotes it to current.
        /// </summary>
        private TwoWayLinkNode<AnimationItem> _rightAnimationNode = new TwoWayLinkNode<AnimationItem>();
        /// <summary>
        /// Incoming node of a right move, entering from -668; kept here until a completion handler
        /// promotes it to current.
        /// </summary>
        private TwoWayLinkNode<AnimationItem> _leftAnimationNode = new TwoWayLinkNode<AnimationItem>();
        private bool _isAnimationCompleted = true;//动画是否执行完成
        /// <summary>
        /// All construction waits for Loaded, so IsClone and IsMerge set after the constructor
        /// still take effect.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitAnimation();
        }
        private void InitAnimation()
        {
            // Pages and radio buttons are built before the first node is read, and the Completed
            // handlers are attached before any slide can start.
            if(!IsClone && !IsMerge)
            {
                CreateAnimation();
                CreateAnimationList(imagePathes);
                this.MoveLeftBtn.Visibility = Visibility.Visible;
                this.MoveRightBtn.Visibility = Visibility.Visible;
                _middleToLeftAnimation.Completed += _middleToLeftAnimation_Completed;
                _rightToMiddleAnimation.Completed += _rightToMiddleAnimation_Completed;
                _middleToRightAnimation.Completed += _middleToRightAnimation_Completed;
                _leftToMiddleAnimation.Completed += _leftToMiddleAnimation_Completed;
                // Only the first page is placed on the canvas; the move methods need exactly one
                // child there before they add the incoming one.
                _currentAnimationNode = _animationLinkList.LinkNodeList[0];
                AnimateCanvas.Children.Add(_currentAnimationNode.Value.AnimationStackPanel);
                // Auto-play every 3000 ms; each tick slides to the next node in the list.
                _autoPlayTimer.Interval = 3000;
                _autoPlayTimer.Start();
                _autoPlayTimer.Elapsed += _autoPlayTimer_Elapsed;
            }
            else
            {
                // Single-page mode sets up no animations, completion handlers, radio buttons or
                // timer interval, and the arrows are hidden, so the page stays in place.
                if (IsClone)
                {
                    CreateCloneMergeImg(true);
                }
                else if (IsMerge)
                {
                    CreateCloneMergeImg(false);
                }
                _currentAnimationNode = _animationLinkList.LinkNodeList[0];
                AnimateCanvas.Children.Add(_currentAnimationNode.Value.AnimationStackPanel);
                this.MoveLeftBtn.Visibility = Visibility.Hidden;
                this.MoveRightBtn.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Example of a left move: the current panel's Canvas.Left goes from 0 to -668 while the
        /// incoming one goes from 668 to 0, both in 0.3 s, with the first 15% (0.045 s)
        /// accelerating; a right move mirrors this with +668 and -668.
        /// </summary>
        private void CreateAnimation()
        {
            _middleToLeftAnimation.From = 0;
            _middleToLeftAnimation.To = -668;
            _middleToLeftAnimation.Duration = TimeSpan.FromSeconds(0.3);
            _middleToLeftAnimation.AccelerationRatio = 0.15;
            _rightToMiddleAnimation.From = 668;
            _rightToMiddleAnimation.To = 0;
            _rightToMiddleAnimation.Duration = TimeSpan.FromSeconds(0.3);
            _rightToMiddleAnimation.AccelerationRatio = 0.15;
            _middleToRightAnimation.From = 0;
            _middleToRightAnimation.To = 668;
            _middleToRightAnimation.Duration = TimeSpan.FromSeconds(0.3);
            _middleToRightAnimation.AccelerationRatio = 0.15;
            _leftToMiddleAnimation.From = -668;
            _leftToMiddleAnimation.To = 0;
            _leftToMiddleAnimation.Duration = TimeSpan.FromSeconds(0.3);
            _leftToMiddleAnimation.AccelerationRatio = 0.15;
        }

        /// <summary>
        /// 获取要执行动画图片
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        private StackPanel CreateAnimationElement(string imagePath, string textBlockString, bool isMerge)
        {
            StackPanel animationStackPanel = new StackPanel();
            animationStackPanel.Orientation = Orientation.Horizontal;


            WrapPanel imgWrapPanel = new WrapPanel();
            imgWrapPanel.Width = 668;
            imgWrapPanel.Height = 296;

            // The merge page has no 24-pixel left margin and a 330-pixel image, giving 330 + 20 +
            // 290 = 640 pixels of content; other pages have 300 + 20 + 290 = 610.
            if (isMerge)
            {
                imgWrapPanel.Margin = new Thickness(0,0,34,0);
            }
            else
            {
                imgWrapPanel.Margin = new Thickness(24, 0, 34, 0);
            }

            
            imgWrapPanel.HorizontalAlignment = HorizontalAlignment.Center;
            imgWrapPanel.VerticalAlignment = VerticalAlignment.Center;
            animationStackPanel.Children.Add(imgWrapPanel);

            // Relative URI; every path this class passes in starts with /Resources.
            BitmapImage myBitmapImage = new BitmapImage(new Uri(imagePath, UriKind.Relative));
            System.Windows.Controls.Image animationImage = new System.Windows.Controls.Image();
            if(isMerge)
            {
                animationImage.Width = 330;
                animationImage.Height = 296;
            }
            else
            {
                animationImage.Width = 300;
                animationImage.Height = 296;
            }
            
            animationImage.SnapsToDevicePixels = true;
            animationImage.UseLayoutRounding = true;
            animationImage.Source = myBitmapImage;
            // Nearest-neighbor scaling with device-pixel snapping keeps the bitmap sharp at its
            // fixed 300 or 330 by 296 size.
            RenderOptions.SetBitmapScalingMode(animationImage, BitmapScalingMode.NearestNeighbor);
            imgWrapPanel.Children.Add(animationImage);

            Border textPanelBorder = new Border();
            textPanelBorder.Height = 296;
            textPanelBorder.VerticalAlignment = VerticalAlignment.Center;
            StackPanel stackPanel = new StackPanel();
            
            stackPanel.Width = 290;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            stackPanel.VerticalAlignment = VerticalAlignment.Center;
            stackPanel.Margin = new Thickness(20, 0, 0, 0);
            textPanelBorder.Child = stackPanel;
            imgWrapPanel.Children.Add(textPanelBorder);



            TextBlock textBlock = new TextBlock();
            textBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
            textBlock.FontSize = 26;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Text = textBlockString;


            Border border = new Border();
            border.BorderThickness = new Thickness(1);
            border.CornerRadius = new System.Windows.CornerRadius(2);
            border.Height = 36;
            border.Width = 145;
            border.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.White);
            border.Margin = new Thickness(0, 14, 0, 0);
            // Starts as white at alpha 10 of 255; the handlers switch it to opaque white on hover,
            // alpha-204 white on press and fully transparent on leave.
            border.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(10, 250, 250, 250));
            border.MouseEnter += border_MouseEnter;
            border.MouseDown += border_MouseDown;
            border.MouseLeave += border_MouseLeave;
            WrapPanel wrapPanel = new WrapPanel();
            wrapPanel.HorizontalAlignment = HorizontalAlignment.Left;
            wrapPanel.Children.Add(border);
            stackPanel.Children.Add(textBlock);
            stackPanel.Children.Add(wrapPanel);

            // The button content must stay as [text, arrow image]: the hover handlers read
            // Children[0] as the TextBlock and replace Children[1] with a new arrow image.
            StackPanel buyNowPanel = new StackPanel();
            buyNowPanel.Orientation = Orientation.Horizontal;
            buyNowPanel.VerticalAlignment = VerticalAlignment.Center;
            buyNowPanel.HorizontalAlignment = HorizontalAlignment.Center;
            border.Child = buyNowPanel;
            TextBlock textBlockBuyNow = new TextBlock();
            textBlockBuyNow.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
            textBlockBuyNow.FontSize = 18;
            textBlockBuyNow.Margin = new Thickness(0,0,20,0);
            textBlockBuyNow.Text = LanguageResManager.GetResourceValue("Register_id_BuyNow");
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Width = 8;
            image.Height = 14;
            image.Source = new BitmapImage(new Uri("/Resources/Image/Register/buy_now.png", UriKind.Relative));
            buyNowPanel.Children.Add(textBlockBuyNow);
            buyNowPanel.Children.Add(image);
            return animationStackPanel;
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the idle look with a transparent background, white text and the buy_now.png
            // arrow; removing index 1 and appending a new image keeps the order [text, image].
            Border border = sender as Border;
            border.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            var stackPanel = border.Child as StackPanel;
            if (stackPanel != null && stackPanel.Children.Count > 1)
            {
                var textBlock = stackPanel.Children[0] as TextBlock;
                textBlock.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
                stackPanel.Children.RemoveAt(1);
                Image image = new Image();
                image.Width = 8;
                image.Height = 14;
                image.Source = new BitmapImage(new Uri("/Resources/Image/Register/buy_now.png", UriKind.Relative));
                stackPanel.Children.Add(image);
            }
        }

        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Press feedback only; this handler changes nothing but the background.
            Border border = sender as Border;
            border.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(204, 255, 255, 255));
        }

        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover look: opaque white background, text recolored to RGB 29,173,195, and the arrow
            // swapped for buy_now2.png in the same remove-and-append way as on leave.
            Border border = sender as Border;
            border.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            var stackPanel = border.Child as StackPanel;
            if (stackPanel != null && stackPanel.Children.Count > 1)
            {
                var textBlock = stackPanel.Children[0] as TextBlock;
                textBlock.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(29, 173, 195));
                stackPanel.Children.RemoveAt(1);
                Image image = new Image();
                image.Width = 8;
                image.Height = 14;
                image.Source = new BitmapImage(new Uri("/Resources/Image/Register/buy_now2.png", UriKind.Relative));
                stackPanel.Children.Add(image);
            }
        }

        /// <summary>
        /// Builds the single page for clone mode (isClone true) or merge mode: one path and one
        /// text key, giving one node with AnimationKey 0. It creates no radio buttons. The merge
        /// page also gets the merge layout in CreateAnimationElement.
        /// </summary>
        private void CreateCloneMergeImg(bool isClone)
        {
            bool isMerge = false;
            string cmAdvertisedIndex = "";
            if (isClone)
            {
                imagePathes.Add("/Resources/Image/Register/Anytrans/clone-banner.png");
                cmAdvertisedIndex = "RegisterWindow_advertisement_id_6";
            }
            else
            {
                isMerge = true;
                imagePathes.Add("/Resources/Image/Register/Anytrans/merge-banner.png");
                cmAdvertisedIndex = "RegisterWindow_advertisement_id_7";
            }
            // With one path added to an otherwise empty list, this loop builds a single node.
            foreach (var item in imagePathes)
            {
                var animationStackPanel = CreateAnimationElement(item, LanguageResManager.GetResourceValue(cmAdvertisedIndex), isMerge);
                var animationitem = new AnimationItem()
                {
                    AnimationStackPanel = animationStackPanel,
                    AnimationKey = 0,
                };
                var node = new TwoWayLinkNode<AnimationItem>();
                node.Value = animationitem;
                _animationLinkList.AddLast(node);
            }
            _animationLinkList.CloseLink();
        }

        /// <summary>
        /// Fills imagePathes for the product type, then builds one page, node and radio button per
        /// path. The caller passes imagePathes itself as ImageList, so the paths added here are the
        /// ones iterated. Types 0 and 1 get 7 pages (five banners plus the clone and merge pages),
        /// type 2 gets 5, and any other type gets none.
        /// </summary>
        private void CreateAnimationList(List<string> ImageList)
        {
            int productType = ToolsHelper.RegisterInfo.SoftwareInfo.GetProductType();
            if (productType == 0)
            {
                imagePathes.Add("/Resources/Image/Register/Anytrans/register_banner1.png");
                imagePathes.Add("/Resources/Image/Register/Anytrans/register_banner2.png");
                imagePathes.Add("/Resources/Image/Register/Anytrans/register_banner3.png");
                imagePathes.Add("/Resources/Image/Register/Anytrans/register_banner4.png");
                imagePathes.Add("/Resources/Image/Register/Anytrans/register_banner5.png");
                imagePathes.Add("/Resources/Image/Register/Anytrans/clone-banner.png");
                imagePathes.Add("/Resources/Image/Register/Anytrans/merge-banner.png");
            }
            else if (productType == 1)
            {
                imagePathes.Add("/Resources/Image/Register/Phonetrans/register_banner1.png");
                imagePathes.Add("/Resources/Image/Register/Phonetrans/register_banner2.png");
                imagePathes.Add("/Resources/Image/Register/Phonetrans/register_banner3.png");
                imagePathes.Add("/Resources/Image/Register/Phonetrans/register_banner4.png");
                imagePathes.Add("/Resources/Image/Register/Phonetrans/register_banner5.png");
                imagePathes.Add("/Resources/Image/Register/Anytrans/clone-banner.png");
                imagePathes.Add("/Resources/Image/Register/Anytrans/merge-banner.png");
            }
            else if (productType == 2)
            {
                imagePathes.Add("/Resources/Image/Register/Podtrans/register_banner1.png");
                imagePathes.Add("/Resources/Image/Register/Podtrans/register_banner2.png");
                imagePathes.Add("/Resources/Image/Register/Podtrans/register_banner3.png");
                imagePathes.Add("/Resources/Image/Register/Podtrans/register_banner4.png");
                imagePathes.Add("/Resources/Image/Register/Podtrans/register_banner5.png");
            }

            //遍历创建每一组合阵动画元素,并按顺序添加到环形链表中
            bool isMerge = false;//判断是否是独特产品的广告页
            // count selects the text key and becomes the AnimationKey and radio Tag; for example,
            // for type 2 the third path (count 2) gets RegisterWindow_advertisement_id_pod_3 and
            // key 2.
            int count = 0;
            foreach (var item in ImageList)
            {
                StackPanel animationStackPanel = null;
                string advertiseKey = null;
                if (count == 0)
                {
                    if(productType == 2)
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_pod_1";
                    }
                    else
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_1";
                    }
                }
                else if (count == 1)
                {
                    if (productType == 2)
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_pod_2";
                    }
                    else
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_2";
                    }
                }
                else if (count == 2)
                {
                    if (productType == 2)
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_pod_3";
                    }
                    else
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_3";
                    }
                }
                else if (count == 3)
                {
                    if (productType == 2)
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_pod_4";
                    }
                    else
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_4";
                    }
                }
                else if (count == 4)
                {
                    if (productType == 2)
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_pod_5";
                    }
                    else
                    {
                        advertiseKey = "RegisterWindow_advertisement_id_5";
                    }
                }
                else if (count == 5)
                {
                    advertiseKey = "RegisterWindow_advertisement_id_6";
                }
                else if (count == 6)
                {
                    // isMerge stays true after this point, but 6 is the last index any listed
                    // product type produces.
                    isMerge = true;
                    advertiseKey = "RegisterWindow_advertisement_id_7";
                }
                animationStackPanel = CreateAnimationElement(item, LanguageResManager.GetResourceValue(advertiseKey), isMerge);
                var animationitem = new AnimationItem()
                {
                    AnimationStackPanel = animationStackPanel,
                    AnimationKey = count,
                };
                var node = new TwoWayLinkNode<AnimationItem>();
                node.Value = animationitem;
                // Nodes are appended in path order, so a node's position in LinkNodeList equals
                // its AnimationKey.
                _animationLinkList.AddLast(node);

                //创建轮播控制按钮
                RadioButton radioBtn = new RadioButton();
                radioBtn.FocusVisualStyle = null;
                // A shared group name means checking one button unchecks the others; the first
                // starts checked to match the page InitAnimation shows.
                radioBtn.GroupName = "switchbtn";
                // Tag holds the page index that radioBtn_Click and SetCheckedRadioBtn compare with
                // AnimationKey.
                if (count == 0)
                {
                    radioBtn.Tag = 0;
                    radioBtn.IsChecked = true;
                }
                else
                {
                    radioBtn.Tag = count;
                }
                radioBtn.FocusVisualStyle = null;
                radioBtn.Click += radioBtn_Click;
                radioBtn.Margin = new Thickness(10, 0, 0, 0);
                // Buttons are appended in index order, but SetCheckedRadioBtn finds them by Tag,
                // not by position.
                _ = SwicthRadioButtonWrapPanel.Children.Add(radioBtn);
                count++;
            }
            // Called only after every node is added; the timer and arrow buttons then step through
            // the list with Next and Privious from the current node.
            _animationLinkList.CloseLink();
        }

        /// <summary>
        /// 动画周期执行完毕后，控制动画执行顺序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _autoPlayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Ticks arrive on a thread-pool thread, so the move is invoked on the control's
            // dispatcher; the next node enters from the right. A tick during a running slide fails
            // the _isAnimationCompleted check in MoveToLeftAnimate.
            Dispatcher.Invoke(new Action(() => MoveToLeftAnimate(_currentAnimationNode.Next)));
        }

        /// <summary>
        /// 动画周期执行完毕后，使对应的RadioButton选中
        /// </summary>
        /// <param name="index"></param>
        private void SetCheckedRadioBtn(int index)
        {
            // index is an AnimationKey; for example, 3 checks the button tagged 3, and the shared
            // group name unchecks the rest. The loop stops at the first match.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                for(int i = 0;i<SwicthRadioButtonWrapPanel.Children.Count;i++)
                {
                    var radioBtn = SwicthRadioButtonWrapPanel.Children[i] as RadioButton;
                    if(Convert.ToInt32(radioBtn.Tag) == index)
                    {
                        radioBtn.IsChecked = true;
                        break;
                    }
                }
            }));
        }

        /// <summary>
        /// 手动切换广告页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            //当前没有动画在执行时才接受RadioButton的点击事件
            if (_isAnimationCompleted)
            {
                // Set before moving so the completion handler skips SetCheckedRadioBtn, since WPF
                // has already checked the clicked button.
                _isRadioButtonClicked = true;
                var clickBtn = sender as RadioButton;
                int clickRadioBtnIndex = Convert.ToInt32(clickBtn.Tag);
                // The direction comes from comparing indices. Example: from current 2, clicking 5
                // runs MoveToRightAnimate, so page 5 enters from -668 and page 2 leaves to +668,
                // while clicking 0 runs MoveToLeftAnimate. Clicking the current page's button
                // starts no move.
                int curRadioBtnIndex = _currentAnimationNode.Value.AnimationKey;
                TwoWayLinkNode<AnimationItem> targetNode;
                if (clickRadioBtnIndex > curRadioBtnIndex)
                {
                    if (clickRadioBtnIndex == imagePathes.Count - 1)
                    {
                        // Each branch looks up the node whose AnimationKey equals the clicked
                        // index; Find returns the first match in list order.
                        targetNode = _animationLinkList.LinkNodeList.Find(p => p.Value.AnimationKey == imagePathes.Count - 1);
                    }
                    else
                    {
                        targetNode = _animationLinkList.LinkNodeList.Find(p => p.Value.AnimationKey == clickRadioBtnIndex);
                    }
                    MoveToRightAnimate(targetNode);
                }
                else if (clickRadioBtnIndex < curRadioBtnIndex)
                {
                    if (clickRadioBtnIndex == 0)
                    {
                        targetNode = _animationLinkList.LinkNodeList.Find(p => p.Value.AnimationKey == 0);
                    }
                    else
                    {
                        targetNode = _animationLinkList.LinkNodeList.Find(p => p.Value.AnimationKey == clickRadioBtnIndex);
                    }
                    MoveToLeftAnimate(targetNode);
                }
            }
        }



        /// <summary>
        /// 点击向左的按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveLeftBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isAnimationCompleted)
            {
                // The previous node enters from the right while the current one leaves to the
                // left.
                MoveToLeftAnimate(_currentAnimationNode.Privious);
            }
        }

        /// <summary>
        /// 点击向右的按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveRightBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isAnimationCompleted)
            {
                // The next node enters from the left while the current one leaves to the right.
                MoveToRightAnimate(_currentAnimationNode.Next);
            }
        }

        /// <summary>
        /// 执行向右移动的动画
        /// </summary>
        private void MoveToRightAnimate(TwoWayLinkNode<AnimationItem> leftNode)
        {
            if (_isAnimationCompleted)
            {
                // The gate is cleared before the dispatcher call, so later requests fail the check
                // above until a completion handler sets it again.
                _isAnimationCompleted = false;
                if(Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    // Proceeds only when the canvas holds just the current page; with no child, or
                    // with a slide's two children still present, it adds nothing.
                    if (AnimateCanvas.Children == null || AnimateCanvas.Children.Count == 0 || AnimateCanvas.Children.Count >1)
                    {
                        return;
                    }
                    _leftAnimationNode = leftNode;
                    // The incoming panel becomes index 1 and the outgoing current panel stays at
                    // index 0; the completion handlers depend on this order when they remove index
                    // 0.
                    AnimateCanvas.Children.Add(_leftAnimationNode.Value.AnimationStackPanel);
                    _isAnimationCompleted = false;
                    AnimateCanvas.Children[0].BeginAnimation(Canvas.LeftProperty, _middleToRightAnimation);
                    if (AnimateCanvas.Children.Count > 1)
                    {
                        AnimateCanvas.Children[1].BeginAnimation(Canvas.LeftProperty, _leftToMiddleAnimation);
                    }
                }));
            }
        }

        /// <summary>
        /// 执行向左移动的动画
        /// </summary>
        private void MoveToLeftAnimate(TwoWayLinkNode<AnimationItem> rightNode)
        {
            if (_isAnimationCompleted)
            {
                // The gate is cleared here, before the dispatcher call, just as in
                // MoveToRightAnimate.
                _isAnimationCompleted = false;
                if(Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    // Same one-child rule as MoveToRightAnimate: only the current page may be on
                    // the canvas before the incoming panel is added.
                    if (AnimateCanvas.Children == null || AnimateCanvas.Children.Count == 0 || AnimateCanvas.Children.Count > 1)
                    {
                        return;
                    }
                    _rightAnimationNode = rightNode;
                    AnimateCanvas.Children.Add(_rightAnimationNode.Value.AnimationStackPanel);
                    // Both slides start together on Canvas.Left: index 0 runs 0 to -668 and the
                    // new index 1 runs 668 to 0.
                    AnimateCanvas.Children[0].BeginAnimation(Canvas.LeftProperty, _middleToLeftAnimation);
                    if (AnimateCanvas.Children.Count > 1)
                    {
                        AnimateCanvas.Children[1].BeginAnimation(Canvas.LeftProperty, _rightToMiddleAnimation);
                    }
                }));
            }
        }

        /// <summary>
        /// 当右移动动画执行完毕则移除动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _rightToMiddleAnimation_Completed(object sender, EventArgs e)
        {
            // Both slides of a move raise Completed. The handler that runs first still sees two
            // children, so it removes the outgoing panel at index 0 and promotes the incoming
            // node. The second finds one child and only resets the flags.
            if (AnimateCanvas.Children != null && AnimateCanvas.Children.Count > 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { AnimateCanvas.Children.RemoveAt(0); }));
                _currentAnimationNode = _rightAnimationNode;
                // After a timer or arrow move, the matching radio button is checked here; after a
                // radio click it is skipped.
                if(!_isRadioButtonClicked)
                {
                    SetCheckedRadioBtn(_currentAnimationNode.Value.AnimationKey);
                }
            }
            // Both handlers of a move reset the flags, whether or not they did the removal, which
            // reopens the gate for the next request.
            _isAnimationCompleted = true;
            _isRadioButtonClicked = false;
        }

        /// <summary>
        /// 向左移动时更改currentNode为rightNode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _middleToLeftAnimation_Completed(object sender, EventArgs e)
        {
            // Paired with _rightToMiddleAnimation_Completed for left moves; either may remove the
            // old panel, and both set the same current node.
            if (AnimateCanvas.Children != null && AnimateCanvas.Children.Count > 1)
            {
                if(Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() => { AnimateCanvas.Children.RemoveAt(0); }));
                _currentAnimationNode = _rightAnimationNode;
                if (!_isRadioButtonClicked)
                {
                    SetCheckedRadioBtn(_currentAnimationNode.Value.AnimationKey);
                }
            }
            _isAnimationCompleted = true;
            _isRadioButtonClicked = false;
        }

        /// <summary>
        /// 当左移动切换动画执行完毕则移除动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _leftToMiddleAnimation_Completed(object sender, EventArgs e)
        {
            // Right-move counterpart: it promotes _leftAnimationNode, the page that slid in from
            // -668.
            if (AnimateCanvas.Children != null && AnimateCanvas.Children.Count > 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { AnimateCanvas.Children.RemoveAt(0); }));
                _currentAnimationNode = _leftAnimationNode;
                if (!_isRadioButtonClicked)
                {
                    SetCheckedRadioBtn(_currentAnimationNode.Value.AnimationKey);
                }
            }
            _isAnimationCompleted = true;
            _isRadioButtonClicked = false;
        }

        /// <summary>
        /// 当右移动动画执行完毕则移除动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _middleToRightAnimation_Completed(object sender, EventArgs e)
        {
            // Paired with _leftToMiddleAnimation_Completed for right moves; whichever runs first
            // removes index 0 and promotes _leftAnimationNode.
            if (AnimateCanvas.Children != null && AnimateCanvas.Children.Count > 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { AnimateCanvas.Children.RemoveAt(0); }));
                _currentAnimationNode = _leftAnimationNode;
                if(!_isRadioButtonClicked)
                {
                    SetCheckedRadioBtn(_currentAnimationNode.Value.AnimationKey);
                }
            }
            _isAnimationCompleted = true;
            _isRadioButtonClicked = false;
        }

        /// <summary>
        /// 当鼠标移动到轮播图时，停止轮播
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimatePanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering stops auto-play and sets the gate back to true, so arrows and radio buttons
            // respond.
            _isAnimationCompleted = true;
            _autoPlayTimer.Stop();
        }

        /// <summary>
        /// 当鼠标离开轮播图，开启轮播
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimatePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restarting the timer begins a new 3000 ms interval before the next tick.
            _autoPlayTimer.Start();
        }

        /// <summary>
        /// Picks the purchase URL in three steps. First comes an affiliate URL with the product
        /// version formatted in. If there is none, a fixed checkout URL is used when the IsPersonal
        /// resource is "true". Otherwise the localized Buy_Url pattern is used. The result goes to
        /// ToolsHelperView.OpenWebPage.
        /// </summary>
        private void AnimateCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string version = LanguageResManager.GetResourceValue("Product_Version");

            string link = "";
            if (AffiliateManage.IsAffiliate)
            {
                link = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.Buy);
                if (!string.IsNullOrEmpty(link))
                {
                    //输出format
                    try
                    {
                        // The version fills any {0} placeholder; a format error, such as braces
                        // that are not valid placeholders, empties the link so the Buy_Url pattern
                        // is used below.
                        link = string.Format(link, version);
                    }
                    catch 
                    {
                        link = "";
                    }
                }
            }
            else
            {
                string isPersonal = LanguageResManager.GetResourceValue("IsPersonal");
                if (isPersonal == "true")
                {
                    link = "https://shopper.mycommerce.com/checkout/cart/add/YOUR_PRODUCT_ID?affiliate_id=YOUR_AFFILIATE_ID&ss_short_order=true";
                }
            }
            // Reached in builds that are neither affiliate nor personal, and when the affiliate
            // URL was empty or failed to format.
            if (string.IsNullOrEmpty(link))
            {
                // The current culture name, such as en-US, picks the URL domain and is logged
                // first.
                string language = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                ToolsHelper.SysLog.LogMessager.WriteInfo("System Language:" + language);
                string kind = ToolsHelperView.GetURLProductName();
                string domain = ToolsHelperView.GetURLDomainName(language);
                // Buy_Url receives the domain as {0}, the product name as {1} and the version as
                // {2}.
                link = string.Format(LanguageResManager.GetResourceValue("Buy_Url"), domain, kind, version);
            }
            ToolsHelperView.OpenWebPage(link);
        }
        #endregion
    }
}

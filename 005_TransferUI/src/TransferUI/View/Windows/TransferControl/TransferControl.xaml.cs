/*
 * Animates two copies of a category icon on a canvas. Over one second each copy shrinks from 40×48
 * to nothing, fades from full opacity to 0.4 and moves; the cycle then repeats without end. The
 * left copy travels from (0,0) to (106,100), and the right copy from (165,0) to (100,100),
 * starting half a second after the left. SetAnimationImage chooses the icon from a
 * MenuItemCategory and gives it to both images. The constructor builds both storyboards, and the
 * Play, Pause and Stop methods drive them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using TransferUI.Model;
using TransferUI.Utilities;

namespace TransferUI.View.Windows.TransferControl
{
    /// <summary>
    /// Interaction logic for TransferControl.xaml
    /// </summary>
    public partial class TransferControl : UserControl
    {
        /// <summary>
        /// Starts at the enum's default value. If that same category is passed first,
        /// SetAnimationImage returns early and loads no image.
        /// </summary>
        private MenuItemCategory _currCategory;

        /// <summary>
        /// Each storyboard drives one image. StopAnimation sets both fields to null.
        /// </summary>
        private Storyboard _leftStoryBoard = new Storyboard();
        private Storyboard _rightStoryBoard = new Storyboard();

        public TransferControl()
        {
            InitializeComponent();

            CreateAnimations();
        }

        private DoubleAnimation _leftFadeOutAnimation;//Left image (fade out)
        private DoubleAnimation _leftimageWidthAnimation;//Left image (width)
        private DoubleAnimation _leftImageHeightAnimation;//Left image (height)
        private DoubleAnimation _leftLocationXanimation;//Left image (location X)
        private DoubleAnimation _leftLocationYanimation;//Left image (location Y)

        private DoubleAnimation _rightFadeOutAniamtion;//Right image (fade out)
        private DoubleAnimation _rightImageWidhtAnimation;//right image (width)
        private DoubleAnimation _rightIamgeHeightAnimation;//right image (height)
        private DoubleAnimation _rightLocationXanimation;//right image (location X)
        private DoubleAnimation _rightLocationYanimation;//right image (location Y)

        /// <summary>
        /// Builds ten one-second linear animations, five per image, each with a fixed From value.
        /// Every repeat therefore snaps the icon back to its starting size, opacity and place.
        /// </summary>
        void CreateAnimations()
        {
            #region Left Animation Start

            #region Left _fadeOutAnimation

            _leftFadeOutAnimation = new DoubleAnimation();

            _leftFadeOutAnimation.From = 1;

            // Fades only to 0.4, so the icon stays faintly visible at the end of each cycle.
            _leftFadeOutAnimation.To = 0.4;

            _leftFadeOutAnimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #region Left _imageWidthAnimation

            _leftimageWidthAnimation = new DoubleAnimation();
            // Width and height shrink together with no easing. Halfway through, at 0.5 seconds,
            // the icon is 20 wide and 24 high.
            _leftimageWidthAnimation.From = 40;
            _leftimageWidthAnimation.To = 0;
            _leftimageWidthAnimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #region Left _imageHeightAnimation

            _leftImageHeightAnimation = new DoubleAnimation();

            _leftImageHeightAnimation.From = 48;

            _leftImageHeightAnimation.To = 0;

            _leftImageHeightAnimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #region Left LocationXAnimation

            _leftLocationXanimation = new DoubleAnimation();

            _leftLocationXanimation.From = 0;

            // Canvas.Left and Canvas.Top take effect only when the image's parent is a Canvas. The
            // left copy moves 106 right and 100 down.
            _leftLocationXanimation.To = 106;

            _leftLocationXanimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #region Left LocationYanimation

            _leftLocationYanimation = new DoubleAnimation();
            _leftLocationYanimation.From = 0;

            _leftLocationYanimation.To = 100;

            _leftLocationYanimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #endregion

            #region Right Animation Start

            #region Right _fadeOutAnimation

            _rightFadeOutAniamtion = new DoubleAnimation();
            _rightFadeOutAniamtion.From = 1;

            _rightFadeOutAniamtion.To = 0.4;

            _rightFadeOutAniamtion.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #region Right _imageWidthAnimation

            _rightImageWidhtAnimation = new DoubleAnimation();

            _rightImageWidhtAnimation.From = 40;

            _rightImageWidhtAnimation.To = 0;

            _rightImageWidhtAnimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #region Right _imageHeightAnimation

            _rightIamgeHeightAnimation = new DoubleAnimation();
            _rightIamgeHeightAnimation.From = 48;

            _rightIamgeHeightAnimation.To = 0;

            _rightIamgeHeightAnimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #region Right LocationXAnimation

            _rightLocationXanimation = new DoubleAnimation();

            // The right copy moves leftward from 165 to 100 while the left copy moves right to
            // 106. Both end at Top 100, six units apart.
            _rightLocationXanimation.From = 165;

            _rightLocationXanimation.To = 100;

            _rightLocationXanimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #region Right LocationYanimation

            _rightLocationYanimation = new DoubleAnimation();

            _rightLocationYanimation.From = 0;

            _rightLocationYanimation.To = 100;

            _rightLocationYanimation.Duration = TimeSpan.FromSeconds(1);

            #endregion

            #endregion

            #region Left
            // Configure the animations to target the left image.
            Storyboard.SetTarget(_leftFadeOutAnimation, photoTransIcon);
            // UserControl.OpacityProperty is the inherited UIElement property, so it applies to
            // the image as well.
            Storyboard.SetTargetProperty(_leftFadeOutAnimation, new PropertyPath(UserControl.OpacityProperty));
            _leftStoryBoard.Children.Add(_leftFadeOutAnimation);

            Storyboard.SetTarget(_leftimageWidthAnimation, photoTransIcon);
            Storyboard.SetTargetProperty(_leftimageWidthAnimation, new PropertyPath(FrameworkElement.WidthProperty));
            _leftStoryBoard.Children.Add(_leftimageWidthAnimation);

            Storyboard.SetTarget(_leftImageHeightAnimation, photoTransIcon);
            Storyboard.SetTargetProperty(_leftImageHeightAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            _leftStoryBoard.Children.Add(_leftImageHeightAnimation);

            Storyboard.SetTarget(_leftLocationXanimation, photoTransIcon);
            Storyboard.SetTargetProperty(_leftLocationXanimation, new PropertyPath(Canvas.LeftProperty));
            _leftStoryBoard.Children.Add(_leftLocationXanimation);

            Storyboard.SetTarget(_leftLocationYanimation, photoTransIcon);
            Storyboard.SetTargetProperty(_leftLocationYanimation, new PropertyPath(Canvas.TopProperty));
            _leftStoryBoard.Children.Add(_leftLocationYanimation);

            // Repeating the whole storyboard keeps all five left animations in step with one
            // another.
            _leftStoryBoard.RepeatBehavior = RepeatBehavior.Forever;
            #endregion

            #region Right
            // Configure the animations to target the right image.
            Storyboard.SetTarget(_rightFadeOutAniamtion, rightPhotoTransIcon);
            Storyboard.SetTargetProperty(_rightFadeOutAniamtion, new PropertyPath(UserControl.OpacityProperty));
            _rightStoryBoard.Children.Add(_rightFadeOutAniamtion);

            Storyboard.SetTarget(_rightImageWidhtAnimation, rightPhotoTransIcon);
            Storyboard.SetTargetProperty(_rightImageWidhtAnimation, new PropertyPath(FrameworkElement.WidthProperty));
            _rightStoryBoard.Children.Add(_rightImageWidhtAnimation);

            Storyboard.SetTarget(_rightIamgeHeightAnimation, rightPhotoTransIcon);
            Storyboard.SetTargetProperty(_rightIamgeHeightAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            _rightStoryBoard.Children.Add(_rightIamgeHeightAnimation);

            Storyboard.SetTarget(_rightLocationXanimation, rightPhotoTransIcon);
            Storyboard.SetTargetProperty(_rightLocationXanimation, new PropertyPath(Canvas.LeftProperty));
            _rightStoryBoard.Children.Add(_rightLocationXanimation);

            Storyboard.SetTarget(_rightLocationYanimation, rightPhotoTransIcon);
            Storyboard.SetTargetProperty(_rightLocationYanimation, new PropertyPath(Canvas.TopProperty));
            _rightStoryBoard.Children.Add(_rightLocationYanimation);

            _rightStoryBoard.RepeatBehavior = RepeatBehavior.Forever;

            // BeginTime delays only the first start. The repeats follow on directly, so the right
            // cycle stays half a second behind the left.
            _rightStoryBoard.BeginTime = TimeSpan.FromSeconds(0.5);

            #endregion
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void PlayAnimation()
        {
            // Both storyboards start in the same call, which makes the 0.5-second offset relative
            // to the left start.
            photoTransIcon.BeginStoryboard(_leftStoryBoard);

            rightPhotoTransIcon.BeginStoryboard(_rightStoryBoard);
        }

        public void PauseAnimation()
        {
            // Pausing keeps both icons at their current animated size, opacity and position.
            _leftStoryBoard.Pause(photoTransIcon);

            _rightStoryBoard.Pause(rightPhotoTransIcon);
        }

        /// <summary>
        /// Set animation image
        /// </summary>
        /// <param name="type"></param>
        public void SetAnimationImage(MenuItemCategory type)
        {
            // Asking again for the same category skips rebuilding the bitmap.
            if (_currCategory == type)
            {
                return;
            }

            BitmapSource source = null;

            switch (type)
            {
                case MenuItemCategory.Videos:
                    source = new BitmapImage(new Uri("/Resources/Image/TransferWindow/tfw_video.png", UriKind.Relative));
                    break;
                case MenuItemCategory.Photos:
                    source = new BitmapImage(new Uri("/Resources/Image/TransferWindow/tfw_images.png", UriKind.Relative));
                    break;
                case MenuItemCategory.Apps:
                    source = new BitmapImage(new Uri("/Resources/Image/TransferWindow/tfw_app.png", UriKind.Relative));
                    break;
                case MenuItemCategory.Music:
                    source = new BitmapImage(new Uri("/Resources/Image/TransferWindow/tfw_music.png", UriKind.Relative));
                    break;
                case MenuItemCategory.iBooks:
                    source = new BitmapImage(new Uri("/Resources/Image/TransferWindow/tfw_book.png", UriKind.Relative));
                    break;
                // Any category not listed above shows the generic file icon.
                default:
                    source = new BitmapImage(new Uri("/Resources/Image/TransferWindow/tfw_file.png", UriKind.Relative));
                    break;
            }

            // The category is recorded only after a bitmap has been chosen, so the early-return
            // check compares against what is actually shown.
            _currCategory = type;

            // Both images share the same BitmapSource instance.
            photoTransIcon.Source = source;

            rightPhotoTransIcon.Source = source;
        }

        /// <summary>
        /// Stop animaton
        /// </summary>
        public void StopAnimation()
        {
            // Removing each storyboard discards its clocks and restores the images' non-animated
            // values. Both fields end up null, so a later call skips this block.
            if (_leftStoryBoard != null && _rightStoryBoard != null)
            {
                _leftStoryBoard.Pause(photoTransIcon);
                _leftStoryBoard.Remove(photoTransIcon);

                _rightStoryBoard.Pause(rightPhotoTransIcon);
                _rightStoryBoard.Remove(rightPhotoTransIcon);

                _leftStoryBoard = new Storyboard();
                _rightStoryBoard = new Storyboard();
                _leftStoryBoard = null;
                _rightStoryBoard = null;

                GC.Collect();
            }
        }
    }
}

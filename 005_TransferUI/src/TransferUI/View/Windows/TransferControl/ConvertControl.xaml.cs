/*
 * Spins the ImgConvert image about its centre, one full turn per second, repeating forever, by
 * animating its RenderTransform's Angle through a single storyboard field; the image's
 * RenderTransform must expose an Angle, such as a RotateTransform. PauseAnimation freezes the
 * spin, and StopAnimation removes the storyboard and sets the field to null, after which Play or
 * Pause finds no storyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TransferUI.View.Windows.TransferControl
{
	/// <summary>
	/// Interaction logic for ConvertControl.xaml
	/// </summary>
	public partial class ConvertControl : UserControl
	{
		public ConvertControl()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Each call adds another animation to the same storyboard before starting it.
        /// </summary>
        public void PlayAnimation()
        {
            DoubleAnimation rotate = new DoubleAnimation();
            rotate.To = 360.0;
            rotate.Duration = TimeSpan.FromSeconds(1);
           
            ImgConvert.RenderTransformOrigin = new Point(0.5, 0.5);

            //Set the target object and property for the Animation
            Storyboard.SetTarget(rotate, ImgConvert);
            Storyboard.SetTargetProperty(rotate, new PropertyPath("RenderTransform.Angle"));

            rotateStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            rotateStoryboard.Children.Add(rotate);
            ImgConvert.BeginStoryboard(rotateStoryboard);
        }

        public void PauseAnimation()
        {
            rotateStoryboard.Pause(ImgConvert);
        }
        public void StopAnimation()
        {
            if (rotateStoryboard != null)
            {
                rotateStoryboard.Pause(ImgConvert);
                rotateStoryboard.Remove(ImgConvert);
                rotateStoryboard = new Storyboard();
                rotateStoryboard = null;
            }

            GC.Collect();
        }

        private Storyboard rotateStoryboard = new Storyboard();
	}
}

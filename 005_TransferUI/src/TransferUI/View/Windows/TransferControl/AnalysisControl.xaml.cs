/*
 * Plays a repeating slide-in of analysisPanel: its margin animates from a top offset of -100 to
 * zero over 0.4 seconds, then restarts from -100 without end. The constructor builds the
 * storyboard once. PlayAnimation starts it on the panel, PauseAnimation freezes it in place and
 * StopAnimation detaches it and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TransferUI.View.Windows.TransferControl
{
    /// <summary>
    /// Interaction logic for AnalysisControl.xaml
    /// </summary>
    public partial class AnalysisControl : UserControl
    {
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        public AnalysisControl()
        {
            InitializeComponent();
            CreateAnimation();
        }
        private void CreateAnimation()
        {
            ThicknessAnimation anim0 = new ThicknessAnimation();
            anim0.From = new Thickness(0, -100, 0, 0);
            anim0.To = new Thickness(0);
            anim0.Duration = TimeSpan.FromSeconds(0.4);
            Storyboard.SetTarget(anim0, analysisPanel);
            Storyboard.SetTargetProperty(anim0, new PropertyPath(StackPanel.MarginProperty));
            _storyboard.Children.Add(anim0);
            // Repeat is set on the storyboard, so each cycle jumps back to the From margin rather
            // than reversing.
            _storyboard.RepeatBehavior = RepeatBehavior.Forever;

        }
        private Storyboard _storyboard = new Storyboard();
        public void PlayAnimation()
        {
            analysisPanel.BeginStoryboard(_storyboard);
        }
        public void PauseAnimation()
        {
            _storyboard.Pause(analysisPanel);
        }
        /// <summary>
        /// Removing the storyboard from the panel discards its clocks, so the margin returns to its
        /// non-animated value. The field ends up null, so a second call skips the block and only
        /// runs GC.Collect.
        /// </summary>
        public void StopAnimation()
        {
            if (_storyboard !=null)
            {
                _storyboard.Pause(analysisPanel);
                _storyboard.Remove(analysisPanel);
                _storyboard = new Storyboard();
                _storyboard = null;
            }
            GC.Collect();
        }
    }
}

/*
 * Drives a borderless agreement dialog: the header strip drags the window, the button closes it,
 * and the link opens a download page whose address comes from the language resources. Activation
 * changes swap the panel's drop shadow between a stronger and a fainter one.
 */
using DriverInstall.Utilities;
using ToolsHelper.Tool;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DriverInstall
{
    public partial class AgreementWindow : Window
    {
        public AgreementWindow()
        {
            this.InitializeComponent();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            CommonTools.OpenURL(LanguageResManager.GetResourceValue("Url_iTunes_Download"));
        }

        #region

        private void Window_Activated(object sender, EventArgs e)
        {
            // The 10-unit margin leaves room inside the transparent window for the shadow around
            // MainPanel; it is restored only in Normal state when the margin has been cleared to
            // zero.
            if (this.WindowState == System.Windows.WindowState.Normal &&
                this.MainPanel.Margin == new Thickness(0))
            {
                this.MainPanel.Margin = new Thickness(10);
            }
            this.MainPanel.Effect = CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Normal &&
                this.MainPanel.Margin == new Thickness(0))
            {
                this.MainPanel.Margin = new Thickness(10);
            }
            this.MainPanel.Effect = CreateDropShadowEffect(false);
        }

        /// <summary>
        /// Zero depth spreads the shadow evenly on all sides; active uses blur 8 and opacity 0.8,
        /// inactive 6 and 0.6.
        /// </summary>
        private DropShadowEffect CreateDropShadowEffect(bool isActivated)
        {
            DropShadowEffect effect = new DropShadowEffect();
            effect.Color = Colors.Black;

            if (isActivated)
            {
                effect.BlurRadius = 8;
                effect.Opacity = 0.8;
            }
            else
            {
                effect.BlurRadius = 6;
                effect.Opacity = 0.6;
            }

            effect.ShadowDepth = 0;
            return effect;
        }
        #endregion
    }
}

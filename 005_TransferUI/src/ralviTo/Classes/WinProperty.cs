/*
 * Stores a window's previous width, height, top and left as plain settable numbers, with no logic.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace ralviTo.Classes
{
    public class WinProperty
    {
        public double PreviousWidth { get; set; }

        public double PreviousHeight { get; set; }

        public double PreviousTop { get; set; }

        public double PreviousLeft { get; set; }
    }
}

/*
 * Pairs a StackPanel with an integer key; it holds data only and has no behavior.
 */
using System.Windows.Controls;

namespace TransferUI.View.Windows.TransferControl
{
    public class AnimationItem
    {
        public StackPanel AnimationStackPanel
        {
            get;
            set;
        }

        public int AnimationKey
        {
            get;
            set;
        }        
    }
}

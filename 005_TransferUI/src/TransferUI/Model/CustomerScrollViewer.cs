/*
 * A ScrollViewer whose content-change override only calls the base, so it adds no behaviour.
 */
using System.Windows.Controls;

namespace TransferUI.Model
{
    public class CustomerScrollViewer : ScrollViewer
    {
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
        }
    }
}

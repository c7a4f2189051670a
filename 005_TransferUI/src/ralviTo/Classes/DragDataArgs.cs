/*
 * What a page puts into a drag besides the file placeholder: the items dragged, the device they
 * come from and the category shown, so a drop on another device's node can copy them there.
 */
using System.Collections;

namespace ralviTo.Classes
{
    public class DragDataArgs
    {
        public IList Data { get; set; }

        public object DeviceInfinity { get; set; }

        public string MediaTypeInfo { get; set; }
    }
}

// Stand-in for the Windows camera COM API (WIA automation): one named property of a camera.
namespace WIA
{
    public class Property
    {
        private readonly object _value;

        internal Property(string name, object value)
        {
            Name = name;
            _value = value;
        }

        public string Name { get; private set; }

        public object get_Value()
        {
            return _value;
        }
    }
}

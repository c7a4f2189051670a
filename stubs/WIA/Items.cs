// Stand-in for the Windows camera COM API (WIA automation): the pictures of an opened camera, the files
// under DCIM of its device folder in path order. Remove takes a 1-based index and deletes the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib;

namespace WIA
{
    public class Items : IEnumerable
    {
        private const string CameraRollFolder = "DCIM";

        private readonly string _deviceRoot;
        private readonly List<Item> _items = new List<Item>();

        internal Items(string deviceRoot)
        {
            _deviceRoot = deviceRoot;
            Reload();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Remove(int Index)
        {
            Item item = _items[Index - 1];
            File.Delete(item.FullPath);
            _items.RemoveAt(Index - 1);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal void Reload()
        {
            _items.Clear();
            string cameraRoll = DeviceFolder.FullPath(_deviceRoot, CameraRollFolder);
            if (!Directory.Exists(cameraRoll))
            {
                return;
            }
            string[] files = Directory.GetFiles(cameraRoll, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                _items.Add(new Item(file));
            }
        }
    }
}

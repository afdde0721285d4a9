// Stand-in for the video system's OEM resource package (outside code): named images read from a
// folder, <folder>/<name>.png.
using System.Drawing;
using System.IO;

namespace VideoOS.Common.Utilities.OemResource
{
    public class OemResourcePackage
    {
        private readonly string _folder;

        public OemResourcePackage(string folder)
        {
            _folder = folder;
        }

        public OemResourceItem GetResourceItem(string name)
        {
            using (Image image = Image.FromFile(Path.Combine(_folder, name + ".png")))
                return new OemResourceItemImage(new Bitmap(image));
        }
    }

    public class OemResourceItem { }

    public class OemResourceItemImage : OemResourceItem
    {
        private readonly Image _resourceValue;

        public OemResourceItemImage(Image resourceValue)
        {
            _resourceValue = resourceValue;
        }

        public Image ResourceValue { get { return _resourceValue; } }
    }
}

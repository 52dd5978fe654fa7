using System.Windows.Media.Imaging ;
using System.IO;
namespace GifImageCube
{
    /// <summary>
    /// Holds an image's source stream, file name and bitmap. No member links or checks them.
    /// </summary>
    public class SourceImage
    {
        private Stream _src;

        public Stream Src
        {
            get { return _src; }
            set { _src = value; }
        }
        private string _filename;

        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }
        private WriteableBitmap _wb;

        public WriteableBitmap Wb
        {
            get { return _wb; }
            set { _wb = value; }
        }

    }

}

using System.Windows.Media.Imaging;

namespace SELRELIA.DRAMEREL.VNPMedia
{
    /// <summary>
    /// One decoded MJPEG frame, as ARGB pixels. The bitmap is made when DisplayFrame is read, which the
    /// viewer does on the UI thread.
    /// </summary>
    public class VNPMediaVideoFrameInfo
    {
        int _width;
        int _height;
        int[] _pixels;

        public VNPMediaVideoFrameInfo(int width, int height, int[] pixels)
        {
            _width = width;
            _height = height;
            _pixels = pixels;
        }

        /// <summary>
        /// How many frames the source drops after this one before it hands out the next; 0 drops none.
        /// </summary>
        public int ShortFramesCount { get; set; }

        public WriteableBitmap DisplayFrame
        {
            get
            {
                WriteableBitmap bitmap = new WriteableBitmap(_width, _height);
                _pixels.CopyTo(bitmap.Pixels, 0);
                return bitmap;
            }
        }
    }
}

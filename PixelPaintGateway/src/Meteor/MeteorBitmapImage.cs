/*
 * An image file (png, bmp, jpg, ...) loaded as grey levels and turned into the print engine's
 * BIGIMAGE command: dark pixels get much ink, white pixels none. Each pixel becomes a level of
 * trueBpp bits, packed from the most significant bit on, and every line is padded to whole dwords.
 */
using System;
using System.Drawing;
using System.IO;
using PixelPaintGateway.Meteor;
using StbImageSharp;

namespace Nordetia.Meteor.Extensions
{
    /// <summary>
    /// Load must succeed before the other members are used, because they all read the grey buffer,
    /// size and path that it keeps. GetBigImageCommand packs that buffer for the print engine and
    /// GetPreviewBitmap draws it for display. Dispose drops only the buffer, so the size and base
    /// name can still be read afterwards.
    /// </summary>
    class MeteorBitmapImage : IMeteorImageData
    {
        string _path;
        int _width;
        int _height;
        byte[] _grey;

        public bool Load(string Path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(Path))
                {
                    // Grey gives one byte per pixel in rows from the top, which is why a pixel is
                    // found at y * _width + x.
                    ImageResult image = ImageResult.FromStream(stream, ColorComponents.Grey);
                    _grey = image.Data;
                    _width = image.Width;
                    _height = image.Height;
                }
                // The path is stored only after the image has loaded, so a failed Load keeps the
                // earlier image's name.
                _path = Path;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public int[] GetBigImageCommand(int yTop, int trueBpp, int plane = 1, int xLeft = 1)
        {
            // Example: a width of 20 at 2 bits per pixel is 40 bits, and (40 + 31) / 32 gives 2
            // dwords per line.
            int lineDwords = (_width * trueBpp + 31) / 32;
            int[] cmd = new int[8 + _height * lineDwords];
            cmd[0] = (int)CtrlCmdIds.PCMD_BIGIMAGE;
            // The length counts every word after the command id and the length word.
            cmd[1] = cmd.Length - 2;
            cmd[2] = plane;
            cmd[3] = xLeft;
            cmd[4] = yTop;
            cmd[5] = _width;
            cmd[6] = _height;
            cmd[7] = trueBpp;
            int maxLevel = (1 << trueBpp) - 1;
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    // Example: with trueBpp 2, maxLevel is 3, so grey 0 gives 3, grey 255 gives 0
                    // and grey 128 gives 127 * 3 / 255 = 1.
                    uint level = (uint)((255 - _grey[y * _width + x]) * maxLevel / 255);
                    int bit = x * trueBpp;
                    int index = 8 + y * lineDwords + bit / 32;
                    // Example: with trueBpp 2, pixel 0 is shifted by 30 and pixel 1 by 28, so the
                    // first pixel fills the top bits.
                    cmd[index] = (int)((uint)cmd[index] | level << (32 - trueBpp - bit % 32));
                }
            }
            return cmd;
        }

        public string GetBaseName()
        {
            return System.IO.Path.GetFileNameWithoutExtension(_path);
        }

        /// <summary>
        /// The preview is built from the grey levels, so it shows no colour even when the file has
        /// colour.
        /// </summary>
        public Bitmap GetPreviewBitmap()
        {
            Bitmap bitmap = new Bitmap(_width, _height);
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    byte grey = _grey[y * _width + x];
                    bitmap.SetPixel(x, y, Color.FromArgb(grey, grey, grey));
                }
            }
            return bitmap;
        }

        public int GetDocWidth()
        {
            return _width;
        }

        public int GetDocHeight()
        {
            return _height;
        }

        public void Dispose()
        {
            _grey = null;
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using gifenc;

namespace NGif
{
    /// <summary>
    /// Writes an animated GIF89a. Each frame goes through the effect, is reduced to the 216 web-safe
    /// colours (the ColorPicker's palette), indexed and LZW-compressed.
    /// </summary>
    public class AnimatedGifEncoder
    {
        private UserControl _page;
        private BaseEffect _effect = new BaseEffect();
        private Stream _out;
        private int _width;
        private int _height;
        private int _delay;
        private int _repeat = -1;
        private int _transIndex = -1;
        private bool _firstFrame = true;

        public AnimatedGifEncoder(UserControl page)
        {
            _page = page;
        }

        public void Start(Stream os)
        {
            _out = os;
            WriteString("GIF89a");
        }

        public void SetSize(int w, int h)
        {
            _width = w;
            _height = h;
        }

        /// <summary>The delay of each frame in milliseconds; GIF stores hundredths of a second.</summary>
        public void SetDelay(int ms)
        {
            // Integer division truncates: 75 ms becomes 7, played as 70 ms.
            _delay = ms / 10;
        }

        /// <summary>How many times the animation plays; 0 for ever.</summary>
        public void SetRepeat(int iter)
        {
            _repeat = iter;
        }

        public void SetTransparent(Color c)
        {
            // Every colour that rounds to the same palette cell becomes transparent too.
            _transIndex = PaletteIndex(c.R, c.G, c.B);
        }

        public void SetEffect(int effectNumber)
        {
            if (effectNumber == 1)
            {
                _effect = new ImageCube(_page);
            }
        }

        public void AddFrame(WriteableBitmap im)
        {
            WriteableBitmap frame = _effect.ProcessFrame(im);
            // Start and SetSize must precede the first frame, whose header uses the current size.
            if (_firstFrame)
            {
                // Logical screen descriptor with the fixed palette as a global colour table of 256 entries.
                WriteShort(_width);
                WriteShort(_height);
                // 0xf7 means a global table with size field 7, so 2^(7+1) = 256 entries;
                // background index 0.
                _out.Write(new byte[] { 0xf7, 0, 0 }, 0, 3);
                for (int i = 0; i < 256; i++)
                {
                    // Entry i is red i/36, green i/6%6, blue i%6, each times 51; 215 is white, and
                    // 216 to 255 are black.
                    _out.Write(i < 216 ? new byte[] { (byte)(i / 36 * 51), (byte)(i / 6 % 6 * 51), (byte)(i % 6 * 51) } : new byte[3], 0, 3);
                }
                // The looping extension is written only after SetRepeat with 0 or more; by default
                // the animation plays once.
                if (_repeat >= 0)
                {
                    _out.Write(new byte[] { 0x21, 0xff, 11 }, 0, 3);
                    WriteString("NETSCAPE2.0");
                    _out.Write(new byte[] { 3, 1 }, 0, 2);
                    WriteShort(_repeat);
                    _out.WriteByte(0);
                }
                _firstFrame = false;
            }
            byte[] indexed = new byte[_width * _height];
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    // Alpha is dropped. Where the processed frame is smaller than the set size,
                    // pixels become black.
                    int p = x < frame.PixelWidth && y < frame.PixelHeight ? frame.Pixels[y * frame.PixelWidth + x] : 0;
                    indexed[y * _width + x] = (byte)PaletteIndex(p >> 16 & 255, p >> 8 & 255, p & 255);
                }
            }
            // Graphic control extension: with a transparent colour, each frame is cleared before the next.
            bool transparent = _transIndex >= 0;
            // Packed byte: disposal 2 (restore to background) plus the transparency flag gives
            // 0x09; otherwise 0.
            _out.Write(new byte[] { 0x21, 0xf9, 4, (byte)(transparent ? 2 << 2 | 1 : 0) }, 0, 4);
            WriteShort(_delay);
            _out.Write(new byte[] { (byte)(transparent ? _transIndex : 0), 0 }, 0, 2);
            // Image descriptor: the whole screen, no local colour table.
            _out.Write(new byte[] { 0x2c, 0, 0, 0, 0 }, 0, 5);
            WriteShort(_width);
            WriteShort(_height);
            _out.WriteByte(0);
            WritePixels(indexed);
        }

        public void Finish()
        {
            _out.WriteByte(0x3b);
            _out.Flush();
        }

        private static int PaletteIndex(int r, int g, int b)
        {
            // Each channel rounds to the nearest of 0, 51, ..., 255: (200, 100, 30) gives 4*36 +
            // 2*6 + 1 = 157.
            return (r + 25) / 51 * 36 + (g + 25) / 51 * 6 + (b + 25) / 51;
        }

        /// <summary>LZW with 8-bit roots, codes of 9 to 12 bits, in sub-blocks of up to 255 bytes.</summary>
        private void WritePixels(byte[] pixels)
        {
            const int clearCode = 256, endCode = 257;
            MemoryStream data = new MemoryStream();
            Dictionary<int, int> table = new Dictionary<int, int>();
            int codeSize = 9, next = endCode + 1, bits = 0, bitCount = 0;
            System.Action<int> emit = code =>
            {
                bits |= code << bitCount;
                for (bitCount += codeSize; bitCount >= 8; bitCount -= 8, bits >>= 8)
                {
                    data.WriteByte((byte)bits);
                }
            };
            emit(clearCode);
            // Needs at least one pixel: a width or height of 0 makes this throw.
            int prefix = pixels[0];
            for (int i = 1; i < pixels.Length; i++)
            {
                int key = prefix << 8 | pixels[i], code;
                if (table.TryGetValue(key, out code))
                {
                    prefix = code;
                    continue;
                }
                emit(prefix);
                // At 4095 codes the table is full, and a clear code restarts it at 9 bits.
                if (next < 4095)
                {
                    table[key] = next++;
                    // Width grows once next passes the current limit: after code 512 is added,
                    // codes are 10 bits.
                    if (next > 1 << codeSize)
                    {
                        codeSize++;
                    }
                }
                else
                {
                    emit(clearCode);
                    table.Clear();
                    codeSize = 9;
                    next = endCode + 1;
                }
                prefix = pixels[i];
            }
            emit(prefix);
            if (next == 1 << codeSize && codeSize < 12)
            {
                codeSize++;
            }
            emit(endCode);
            if (bitCount > 0)
            {
                data.WriteByte((byte)bits);
            }
            byte[] bytes = data.ToArray();
            _out.WriteByte(8);
            // Sub-blocks hold at most 255 bytes: 600 bytes go out as 255, 255 and 90, then a 0
            // terminator.
            for (int i = 0; i < bytes.Length; i += 255)
            {
                int n = System.Math.Min(255, bytes.Length - i);
                _out.WriteByte((byte)n);
                _out.Write(bytes, i, n);
            }
            _out.WriteByte(0);
        }

        private void WriteShort(int value)
        {
            _out.WriteByte((byte)(value & 0xff));
            _out.WriteByte((byte)(value >> 8 & 0xff));
        }

        private void WriteString(string s)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(s);
            _out.Write(bytes, 0, bytes.Length);
        }
    }
}

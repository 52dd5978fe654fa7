// Stand-in for Silverlight's media types (see Windows.cs). WriteableBitmap renders with a plain
// renderer: flat backgrounds and fills, images scaled into their size, a Canvas's children at their
// Left/Top in ZIndex order. Projections and rotations are not drawn.
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Shapes;
using SkiaSharp;

namespace System.Windows.Media
{
    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public bool Equals(Color other)
        {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return A << 24 | R << 16 | G << 8 | B;
        }

        public override string ToString()
        {
            return "#" + GetHashCode().ToString("X8");
        }

        public static bool operator ==(Color color1, Color color2)
        {
            return color1.Equals(color2);
        }

        public static bool operator !=(Color color1, Color color2)
        {
            return !color1.Equals(color2);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class Projection : DependencyObject
    {
    }

    public class PlaneProjection : Projection
    {
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double CenterOfRotationZ { get; set; }
    }

    public class Transform : DependencyObject
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
    }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering
        {
            add { Plugin.Rendering += value; }
            remove { Plugin.Rendering -= value; }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        /// <summary>Premultiplied ARGB, row by row.</summary>
        internal int[] _pixels = new int[0];

        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Decodes a JPEG or PNG.</summary>
        public void SetSource(Stream streamSource)
        {
            using (SKCodec codec = SKCodec.Create(streamSource))
            using (SKBitmap bitmap = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                PixelWidth = bitmap.Width;
                PixelHeight = bitmap.Height;
                _pixels = MemoryMarshal.Cast<byte, int>(bitmap.GetPixelSpan()).ToArray();
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            _pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(UIElement element, Transform transform) : this((int)((FrameworkElement)element).Width, (int)((FrameworkElement)element).Height)
        {
            Render(element, transform);
        }

        public int[] Pixels
        {
            get { return _pixels; }
        }

        /// <summary>
        /// Invalidate does nothing in this stub. In Silverlight it makes the bitmap's changed
        /// content appear.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// Render draws into Pixels at once here. In Silverlight the drawing reaches Pixels only
        /// after Invalidate.
        /// </summary>
        public void Render(UIElement element, Transform transform)
        {
            // Any transform other than TranslateTransform is ignored here, while Silverlight
            // applies it.
            TranslateTransform offset = transform as TranslateTransform ?? new TranslateTransform();
            Draw(element, offset.X, offset.Y);
        }

        private void Draw(UIElement element, double x, double y)
        {
            FrameworkElement fe = (FrameworkElement)element;
            if (element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            double width = double.IsNaN(fe.Width) ? PixelWidth - x : fe.Width;
            double height = double.IsNaN(fe.Height) ? PixelHeight - y : fe.Height;
            SolidColorBrush brush = (element is Panel ? ((Panel)element).Background : element is Border ? ((Border)element).Background : element is Shape ? ((Shape)element).Fill : null) as SolidColorBrush;
            if (brush != null)
            {
                Color c = brush.Color;
                int argb = c.A << 24 | c.R * c.A / 255 << 16 | c.G * c.A / 255 << 8 | c.B * c.A / 255;
                Fill(x, y, width, height, (sx, sy) => argb);
            }
            Image image = element as Image;
            BitmapSource source = image == null ? null : image.Source as BitmapSource;
            if (source != null && source.PixelWidth > 0 && source.PixelHeight > 0)
            {
                if (double.IsNaN(fe.Width) || double.IsNaN(fe.Height))
                {
                    width = source.PixelWidth;
                    height = source.PixelHeight;
                }
                if (image.Stretch == Stretch.Uniform)
                {
                    double scale = Math.Min(width / source.PixelWidth, height / source.PixelHeight);
                    x += (width - source.PixelWidth * scale) / 2;
                    y += (height - source.PixelHeight * scale) / 2;
                    width = source.PixelWidth * scale;
                    height = source.PixelHeight * scale;
                }
                double drawWidth = width, drawHeight = height;
                Fill(x, y, width, height, (sx, sy) => source._pixels[(int)(sy * source.PixelHeight / drawHeight) * source.PixelWidth + (int)(sx * source.PixelWidth / drawWidth)]);
            }
            foreach (UIElement child in element.LogicalChildren.OrderBy(c => Canvas.GetZIndex(c)))
            {
                bool onCanvas = element is Canvas;
                Draw(child, x + (onCanvas ? Canvas.GetLeft(child) : 0), y + (onCanvas ? Canvas.GetTop(child) : 0));
            }
        }

        /// <summary>Blends pixel(sx, sy) of the area over this bitmap, premultiplied source-over.</summary>
        private void Fill(double x, double y, double width, double height, Func<int, int, int> pixel)
        {
            int left = (int)Math.Round(x), top = (int)Math.Round(y);
            for (int sy = Math.Max(0, -top); sy < (int)height && top + sy < PixelHeight; sy++)
            {
                for (int sx = Math.Max(0, -left); sx < (int)width && left + sx < PixelWidth; sx++)
                {
                    int src = pixel(sx, sy), index = (top + sy) * PixelWidth + left + sx, dst = _pixels[index];
                    int keep = 255 - (src >> 24 & 255);
                    int result = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        result |= ((src >> shift & 255) + (dst >> shift & 255) * keep / 255) << shift;
                    }
                    _pixels[index] = result;
                }
            }
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public class Rectangle : Shape
    {
    }
}

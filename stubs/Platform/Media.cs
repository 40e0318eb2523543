// Stands in for the phone: Silverlight's media types, and the phone's JPEG decoder, over SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static bool operator ==(Color x, Color y) { return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object obj) { return obj is Color c && c == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public class ImageSource
    {
        internal string UriSource;
    }

    public class ImageSourceConverter
    {
        // Art is a blank placeholder; the source only keeps its path.
        public object ConvertFromString(string text)
        {
            return new ImageSource { UriSource = text };
        }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class Transform
    {
    }

    public class TransformGroup : Transform
    {
        public TransformGroup() { Children = new List<Transform>(); }
        public List<Transform> Children { get; private set; }
    }

    /// <summary>
    /// ScaleX and ScaleY start at 0 in this stub, while Silverlight's ScaleTransform starts both at
    /// 1.
    /// </summary>
    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        internal readonly SKBitmap Bitmap;

        internal WriteableBitmap(SKBitmap bitmap)
        {
            Bitmap = bitmap;
            PixelWidth = bitmap.Width;
            PixelHeight = bitmap.Height;
        }

        // Writes the picture scaled to width x height as a JPEG of the given quality.
        public void SaveJpeg(Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (SKBitmap scaled = Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
            using (SKData data = scaled.Encode(SKEncodedImageFormat.Jpeg, quality))
                data.SaveTo(targetStream);
        }
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        // Decodes from the stream's position and leaves it open; the caller rewinds it.
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            var bytes = new MemoryStream();
            source.CopyTo(bytes);
            // SkiaSharp decodes any format it knows, so PNG and other pictures load here too,
            // while the phone's DecodeJpeg is for JPEG streams.
            SKBitmap bitmap = SKBitmap.Decode(bytes.ToArray());
            if (bitmap == null)
                throw new ArgumentException("not a picture");
            return new WriteableBitmap(bitmap);
        }
    }
}

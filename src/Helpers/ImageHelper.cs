using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Alnotor.Core;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Pictures of the models: they live in the Images folder of the profile's database.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// The longest side of a stored picture, in pixels.
        /// </summary>
        private const int MaxSide = 800;

        /// <summary>
        /// Full path of a picture by its file name; a full path is returned as it is, an empty
        /// name gives null.
        /// </summary>
        public static string GetImagePath(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
                return null;
            return Path.Combine(SingletonBase<KIZApp>.Instance.ImagesFolder, imageName);
        }

        /// <summary>
        /// Saves the picture as JPEG with its longest side at most MaxSide. The source is read
        /// whole first, so the destination may be the source itself.
        /// </summary>
        public static void ResizeAndCopyImage(string source, string destination)
        {
            BitmapSource bitmap;
            using (var stream = new MemoryStream(File.ReadAllBytes(source)))
            {
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                bitmap = decoder.Frames[0];
            }

            double scale = Math.Min(1.0, (double)MaxSide / Math.Max(bitmap.PixelWidth, bitmap.PixelHeight));
            if (scale < 1.0)
                bitmap = new TransformedBitmap(bitmap, new ScaleTransform(scale, scale));

            var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(destination))
                encoder.Save(stream);
        }
    }
}

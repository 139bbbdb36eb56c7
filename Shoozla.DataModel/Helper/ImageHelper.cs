/*
 * Turns System.Drawing images into WPF BitmapImage objects by passing the image bytes through
 * memory streams, and finds an installed image codec whose format matches a given ImageFormat.
 */
namespace Shoozla.DataModel.Helper
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Security.Principal;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Helper class for image manipulation
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Converts an Image to BitmapImage
        /// </summary>
        /// <param name="im">The image.</param>
        /// <returns>A BitmapImage</returns>
        public static BitmapImage ImageToBitmapImage(Image im)
        {
            // The two kinds of bad input give different results: a null image returns an empty,
            // uninitialized BitmapImage, while any failure during conversion is traced and returns
            // null.
            if (im == null)
            {
                return new BitmapImage();
            }

            try
            {
                using (var imageCopy = new Bitmap(im))
                {
                    using (var memStream = new MemoryStream())
                    {
                        // The image is saved from a Bitmap copy but in the source's own RawFormat,
                        // so a JPEG cover, for example, is written back out as JPEG bytes.
                        imageCopy.Save(memStream, im.RawFormat);

                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // The BitmapImage gets its own MemoryStream built from the byte array, so
                        // it does not depend on memStream, which the using block disposes.
                        bitmap.StreamSource = new MemoryStream(memStream.ToArray());
                        bitmap.CreateOptions = BitmapCreateOptions.None;
                        bitmap.CacheOption = BitmapCacheOption.Default;
                        bitmap.EndInit();
                        memStream.Close();

                        return bitmap;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ERROR] ImageHelper: ImageToBitmapImage: " + e.Message);
                return null;
            }            
        }

        /// <summary>
        /// Gets the image encoder.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>An instnace of ImageCodecInfo</returns>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                // The first codec whose FormatID equals the format's Guid is returned; if none
                // matches, the method returns null.
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }

            return null;
        }
        /// <summary>
        /// Object for synchronizing access.
        /// </summary>
        private static object _o = new object();
    }
}

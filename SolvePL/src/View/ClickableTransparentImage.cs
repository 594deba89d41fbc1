/*
 * Makes a WPF image answer hit tests only on pixels with an alpha of at least 10, so clicks on
 * transparent areas pass through. The hit point is scaled from control size to source pixel size,
 * and that one pixel is read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace SolvePL.View
{
    /// <summary>
    /// Image control with a hittest that takes the transparancy of an image into account.
    /// </summary>
    public class ClickableTransparentImage : Image
    {
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParams)
        {
            try
            {
                var value = (BitmapSource)Source;
                if (value.Format != PixelFormats.Bgra32 && value.Format != PixelFormats.Pbgra32)
                    value = new FormatConvertedBitmap(value, PixelFormats.Bgra32, null, 0);
                var widthScale = ((Point)hitTestParams.HitPoint).X / (ActualWidth);
                int x = (int)(widthScale * value.PixelWidth);
                // Example: a hit at X 50 on a 100-wide control showing a 400-pixel-wide source
                // gives x = 200.
                int y = (int)(hitTestParams.HitPoint.Y / ActualHeight * value.PixelHeight);
                var pix = new byte[4];
                // A hit on the far edge maps one past the last pixel index.
                if (x == value.PixelWidth || y == value.PixelHeight)
                {
                    return null;
                }
                // A stride of 4 copies exactly one BGRA pixel, so pix[3] is its alpha.
                value.CopyPixels(new Int32Rect(x, y, 1, 1), pix, 4, 0);

                // if alpha is low return null
                if (pix[3] < 10)
                {
                    return null; //transparant parts are not clickable
                }
                return new PointHitTestResult(this, hitTestParams.HitPoint);
            }
            catch (ArgumentException)
            {
            }                             
            // An ArgumentException, such as an out-of-range rectangle in CopyPixels, also counts
            // as a miss.
            return null;
        }
    }
}

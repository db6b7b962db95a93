/*
 * Edits a Bitmap in place through a locked 24-bit buffer, either inverting every colour byte or
 * setting each pixel to its luma, walking rows by pointer and skipping each row's stride padding.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessingTools
{
    public static class ImageBasicTools
    {
        public static unsafe void Invert(Bitmap bmp)
        {
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* a = (byte*)bd.Scan0;
            // Rows are padded to Stride: width 5 gives 15 data bytes and a stride of 16, so one
            // byte is skipped per row.
            int nOffset = bd.Stride - bmp.Width * 3;
            int nWidth = bmp.Width * 3;
            for (int yOffset = 0; yOffset < bmp.Height; yOffset++)
            {
                for (int xOffset = 0; xOffset < nWidth; ++xOffset)
                {
                    *a = (byte)(255 - *a);
                    a++;
                }
                a += nOffset;
            }
            bmp.UnlockBits(bd);
        }

        public static unsafe void ConvertToGrayScale(Bitmap bmp)
        {
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* a = (byte*)bd.Scan0;
            int nOffset = bd.Stride - bmp.Width * 3;
            byte blue, green, red;
            for (int yOffset = 0; yOffset < bmp.Height; yOffset++)
            {
                for (int xOffset = 0; xOffset < bmp.Width; xOffset++)
                {
                    // Bytes sit in blue, green, red order and are all read before the chained
                    // assignment overwrites them; the weights sum to 1, so the luma fits a byte.
                    blue = *a;
                    green = *(a + 1);
                    red = *(a + 2);
                    *a = *(a + 1) = *(a + 2) = (byte)(0.299 * red + 0.587 * green + 0.114 * blue);
                    a += 3;
                }
                a += nOffset;
            }
            bmp.UnlockBits(bd);
        }
    }

}

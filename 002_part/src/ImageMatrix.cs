/*
 * Holds a grayscale image as an int grid indexed [row, column], so filters can store values
 * outside 0..255. One constructor reads a Bitmap's pixels as luma without changing them, the other
 * makes a zero-filled grid, and ToBitmap converts back by clamping each value into a new 24-bit
 * gray bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessingTools
{
    public class ImageMatrix
    {
        int[,] pixels;
        public unsafe ImageMatrix(Bitmap bmp)
        {
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            this.Height = bmp.Height;
            this.Width = bmp.Width;
            this.pixels = new int[bmp.Height, bmp.Width];
            byte* a = (byte*)bd.Scan0;
            int nOffset = bd.Stride - bmp.Width * 3;
            byte blue, green, red;
            for (int yOffset = 0; yOffset < bmp.Height; yOffset++)
            {
                for (int xOffset = 0; xOffset < bmp.Width; xOffset++)
                {
                    blue = *a;
                    green = *(a + 1);
                    red = *(a + 2);
                    // Same luma weights as ImageBasicTools.ConvertToGrayScale, truncated to a byte
                    // so every stored value starts in 0..255.
                    this.pixels[yOffset, xOffset] = (byte)(0.299 * red + 0.587 * green + 0.114 * blue);
                    a += 3;
                }
                a += nOffset;
            }
            bmp.UnlockBits(bd);
        }

        /// <summary>
        /// Takes width before height but allocates the grid as [height, width], matching the
        /// indexer's row-first order.
        /// </summary>
        public ImageMatrix(int width, int height)
        {
            this.Height = height;
            this.Width = width;
            this.pixels = new int[height, width];
        }

        public int this[int row, int column]
        {
            get
            {
                return pixels[row, column];
            }
            set
            {
                pixels[row, column] = value;
            }
        }

        public int Height
        {
            get;
            private set;
        }

        public int Width
        {
            get;
            private set;
        }

        public unsafe Bitmap ToBitmap()
        {
            Bitmap bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* a = (byte*)bd.Scan0;
            int nOffset = bd.Stride - bmp.Width * 3;
            byte colour;
            for (int yOffset = 0; yOffset < Height; yOffset++)
            {
                for (int xOffset = 0; xOffset < Width; xOffset++)
                {
                    // Convolution results can fall below 0 or above 255, e.g. -40 becomes 0 and
                    // 300 becomes 255, before the same byte goes to blue, green and red.
                    colour = (byte)(pixels[yOffset, xOffset] < 0 ? 0 : pixels[yOffset, xOffset] > 255 ? 255 : pixels[yOffset, xOffset]);
                    *a = *(a + 1) = *(a + 2) = colour;
                    a += 3;
                }
                a += nOffset;
            }
            // The bitmap is returned only after UnlockBits, which commits the written buffer to
            // it.
            bmp.UnlockBits(bd);
            return bmp;
        }
    }
}

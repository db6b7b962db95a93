/*
 * Convolves a grayscale ImageMatrix with an odd-sized integer kernel: the constructor fixes the
 * kernel size and divisor, callers set weights through the indexer, and Apply centres the kernel
 * on every pixel, returning a new unclamped matrix.
 */
using System;

namespace ImageProcessingTools
{
    public class ConvolutionFilter
    {
        protected int[,] pixels;
        /// <summary>
        /// Odd sizes give the kernel a centre cell; weights start at zero, so Apply yields all
        /// zeros until they are set.
        /// </summary>
        public ConvolutionFilter(int width, int height, int factor)
        {
            if (width % 2 == 0)
            {
                throw new ArgumentOutOfRangeException("width", "Invalid parameter width: It must be an odd number!");
            }
            if (height % 2 == 0)
            {
                throw new ArgumentOutOfRangeException("height", "Invalid parameter height: It must be an odd number!");
            }
            this.Height = height;
            this.Width = width;
            this.pixels = new int[height, width];
            this.Factor = factor;
        }

        protected ConvolutionFilter()
        {
        }

        public virtual int this[int row, int column]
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
        public virtual int Height
        {
            get;
            private set;
        }
        public virtual int Width
        {
            get;
            private set;
        }
        public virtual int Factor
        {
            get;
            private set;
        }

        public ImageMatrix Apply(ImageMatrix img)
        {
            ImageMatrix matrix = new ImageMatrix(img.Width, img.Height);
            int upper = this.Height / 2, left= this.Width / 2;
            int localSum;
            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    localSum = 0;
                    // i and j walk image coordinates while y0 and x0 walk the kernel from 0, so
                    // kernel cell [0,0] meets the top-left neighbour.
                    for (int i = y - upper, y0 = 0; i <= y + upper; i++, y0++)
                    {
                        for (int j = x - left, x0 = 0; j <= x + left; j++, x0++)
                        {
                            if (i >= 0 && i < img.Height && j >= 0 && j < img.Width)
                            {
                                localSum += img[i, j] * this[y0, x0];
                            }
                            else
                            {
                                // Off-image neighbours count as white: at corner (0,0) with a 3x3
                                // kernel, five of the nine cells use 255.
                                localSum += 255 * this[y0, x0];
                            }
                        }
                    }
                    // Math.Round rounds halves to even, so a sum of 5 with Factor 2 gives 2; a
                    // Factor of zero makes Convert.ToInt32 throw OverflowException.
                    matrix[y, x] = Convert.ToInt32(Math.Round(1.0 * localSum / this.Factor));
                }
            }
            return matrix;
        }
    }
}

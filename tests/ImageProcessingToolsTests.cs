/*
 * Unit tests for the image tools. They cover inverting and gray-converting bitmaps in place and
 * moving gray values between a bitmap and an ImageMatrix, with clamping on the way back. They also
 * check how ConvolutionFilter lays out its kernel, treats pixels beyond the edge and scales the
 * sum.
 */
using System;
using System.Drawing;
using ImageProcessingTools;
using Xunit;

namespace Tests
{
    public class ImageProcessingToolsTests
    {
        [Fact]
        public void InvertTurnsEveryChannelOver()
        {
            Bitmap bmp = new Bitmap(2, 1);
            bmp.SetPixel(0, 0, Color.FromArgb(10, 100, 250));
            bmp.SetPixel(1, 0, Color.White);

            ImageBasicTools.Invert(bmp);

            // Each channel becomes 255 minus its value, so 10, 100 and 250 give 245, 155 and 5.
            Assert.Equal(Color.FromArgb(245, 155, 5).ToArgb(), bmp.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void ConvertToGrayScaleWeighsRedGreenAndBlue()
        {
            Bitmap bmp = new Bitmap(1, 1);
            bmp.SetPixel(0, 0, Color.FromArgb(100, 150, 200));

            ImageBasicTools.ConvertToGrayScale(bmp);

            // The expected 140 fits the weights 0.299, 0.587 and 0.114 with the fraction dropped:
            // 29.9 + 88.05 + 22.8 = 140.75.
            Assert.Equal(Color.FromArgb(140, 140, 140).ToArgb(), bmp.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void ImageMatrixReadsGrayValuesAndWritesThemBack()
        {
            Bitmap bmp = new Bitmap(2, 1);
            bmp.SetPixel(0, 0, Color.FromArgb(100, 150, 200));
            bmp.SetPixel(1, 0, Color.FromArgb(0, 0, 255));

            ImageMatrix matrix = new ImageMatrix(bmp);
            Bitmap result = matrix.ToBitmap();

            Assert.Equal(2, matrix.Width);
            Assert.Equal(1, matrix.Height);
            Assert.Equal(140, matrix[0, 0]);
            // Matrix indexes are [row, column], so the pixel at x=1, y=0 is matrix[0, 1], and pure
            // blue reads as 29.
            Assert.Equal(29, matrix[0, 1]);
            Assert.Equal(Color.FromArgb(29, 29, 29).ToArgb(), result.GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void ToBitmapClampsValuesTo0And255()
        {
            ImageMatrix matrix = new ImageMatrix(2, 1);
            matrix[0, 0] = -40;
            matrix[0, 1] = 300;

            Bitmap bmp = matrix.ToBitmap();

            Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void ApplyTakesKernelRowsAndColumnsWithWhiteBeyondTheEdge()
        {
            ImageMatrix img = new ImageMatrix(2, 2);
            img[0, 0] = 10;
            img[0, 1] = 20;
            img[1, 0] = 30;
            img[1, 1] = 40;
            // The arguments are width, height and divisor, and the indexer is [row, column], so
            // [0, 0] is the left tap of a one-row, three-wide kernel. Each output therefore takes
            // its left neighbour, and column 0 gets 255, the value used beyond the edge.
            ConvolutionFilter shiftRight = new ConvolutionFilter(3, 1, 1);
            shiftRight[0, 0] = 1;

            ImageMatrix result = shiftRight.Apply(img);

            Assert.Equal(new[] { 255, 10, 255, 30 }, new[] { result[0, 0], result[0, 1], result[1, 0], result[1, 1] });
        }

        [Fact]
        public void ApplyDividesByTheFactorAndRounds()
        {
            ImageMatrix img = new ImageMatrix(1, 1);
            ConvolutionFilter mean = new ConvolutionFilter(3, 3, 9);
            for (int row = 0; row < 3; row++)
                for (int column = 0; column < 3; column++)
                    mean[row, column] = 1;

            // The new matrix holds 0 and the eight neighbours beyond the edge count as 255, so 8 ×
            // 255 / 9 = 226.67, which rounds to 227 instead of truncating to 226.
            Assert.Equal(227, mean.Apply(img)[0, 0]);
        }

        [Fact]
        public void ConvolutionFilterRefusesEvenSizes()
        {
            // An even width or height is refused, and the exception names which one.
            Assert.Equal("width", Assert.Throws<ArgumentOutOfRangeException>(() => new ConvolutionFilter(2, 3, 1)).ParamName);
            Assert.Equal("height", Assert.Throws<ArgumentOutOfRangeException>(() => new ConvolutionFilter(3, 4, 1)).ParamName);
        }
    }
}

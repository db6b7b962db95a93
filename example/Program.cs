/*
 * Command-line example that opens the scanner, reports whether a finger is present, sets the
 * diodes and closes it. It then blurs a grayscale version of the input image, inverts the result
 * and saves it as PNG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ImageProcessingTools;
using ScanAPIHelper;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// The weights sum to 16, which matches the filter's divisor below, so a flat area of value
        /// 100 gives 16 × 100 / 16 = 100 and stays unchanged.
        /// </summary>
        private static readonly int[,] Blur = { { 1, 2, 1 }, { 2, 4, 2 }, { 1, 2, 1 } };

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe INPUT_IMAGE OUTPUT_PNG");
                // Exit code 2 marks wrong usage, and 0 marks success.
                return 2;
            }

            using (Device device = new Device())
            {
                device.Open();
                if (device.IsFingerPresent)
                    Console.WriteLine("A finger is on the scanner.");
                else
                    Console.WriteLine("No finger on the scanner (error code {0}).", device.LastErrorCode);
                device.SetDiodesStatus(DiodesStatus.turn_on_permanent, DiodesStatus.turn_off);
                device.Close();
            }

            using (Bitmap bmp = new Bitmap(args[0]))
            {
                ImageBasicTools.ConvertToGrayScale(bmp);
                ConvolutionFilter filter = new ConvolutionFilter(3, 3, 16);
                for (int row = 0; row < 3; row++)
                    for (int column = 0; column < 3; column++)
                        filter[row, column] = Blur[row, column];
                // Apply returns a new matrix, and ToBitmap turns it back into an image that is
                // inverted, saved and then disposed.
                using (Bitmap result = filter.Apply(new ImageMatrix(bmp)).ToBitmap())
                {
                    ImageBasicTools.Invert(result);
                    result.Save(args[1], ImageFormat.Png);
                }
            }
            Console.WriteLine("Wrote {0}.", args[1]);
            return 0;
        }
    }
}

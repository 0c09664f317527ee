using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DrataFen.Helpers
{
    /// <summary>
    /// Pixel work on System.Drawing bitmaps: the effects the annotation tools apply.
    /// </summary>
    public static class ImageHelpers
    {
        public static Bitmap CreateBitmap(int width, int height, Color color)
        {
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(color);
            }

            return bmp;
        }

        /// <summary>
        /// Like a marker pen: each channel moves toward the darker of itself and the colour's
        /// channel, by strength percent (0 leaves the image as it is, 100 gives the full tint).
        /// </summary>
        public static void HighlightImage(Bitmap bmp, Color color, int strength)
        {
            ProcessPixels(bmp, (pixels, width, height) =>
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    pixels[i] = Blend(pixels[i], Math.Min(pixels[i], color.B), strength);
                    pixels[i + 1] = Blend(pixels[i + 1], Math.Min(pixels[i + 1], color.G), strength);
                    pixels[i + 2] = Blend(pixels[i + 2], Math.Min(pixels[i + 2], color.R), strength);
                }
            });
        }

        /// <summary>
        /// Every block of size × size pixels takes the average colour of the block.
        /// </summary>
        public static void Pixelate(Bitmap bmp, int size)
        {
            ProcessPixels(bmp, (pixels, width, height) =>
            {
                for (int by = 0; by < height; by += size)
                {
                    for (int bx = 0; bx < width; bx += size)
                    {
                        int yEnd = Math.Min(by + size, height);
                        int xEnd = Math.Min(bx + size, width);
                        int[] sum = new int[4];

                        for (int y = by; y < yEnd; y++)
                        {
                            for (int x = bx; x < xEnd; x++)
                            {
                                for (int c = 0; c < 4; c++)
                                {
                                    sum[c] += pixels[(y * width + x) * 4 + c];
                                }
                            }
                        }

                        int count = (yEnd - by) * (xEnd - bx);

                        for (int y = by; y < yEnd; y++)
                        {
                            for (int x = bx; x < xEnd; x++)
                            {
                                for (int c = 0; c < 4; c++)
                                {
                                    pixels[(y * width + x) * 4 + c] = (byte)(sum[c] / count);
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Box blur of the given radius, one horizontal and one vertical pass.
        /// </summary>
        public static void Blur(Bitmap bmp, int radius)
        {
            ProcessPixels(bmp, (pixels, width, height) =>
            {
                BlurPass(pixels, width, height, radius, true);
                BlurPass(pixels, width, height, radius, false);
            });
        }

        /// <summary>
        /// Averages each pixel with up to radius neighbours on both sides along one direction,
        /// keeping a running sum so the cost does not grow with the radius.
        /// </summary>
        private static void BlurPass(byte[] pixels, int width, int height, int radius, bool horizontal)
        {
            byte[] source = (byte[])pixels.Clone();
            int lines = horizontal ? height : width;
            int length = horizontal ? width : height;
            int step = (horizontal ? 1 : width) * 4;

            for (int line = 0; line < lines; line++)
            {
                int start = (horizontal ? line * width : line) * 4;

                for (int c = 0; c < 4; c++)
                {
                    int sum = 0;
                    int from = 0;
                    int to = -1;

                    for (int pos = 0; pos < length; pos++)
                    {
                        while (to < Math.Min(length - 1, pos + radius))
                        {
                            to++;
                            sum += source[start + to * step + c];
                        }
                        while (from < pos - radius)
                        {
                            sum -= source[start + from * step + c];
                            from++;
                        }

                        pixels[start + pos * step + c] = (byte)(sum / (to - from + 1));
                    }
                }
            }
        }

        private static byte Blend(byte from, int to, int strength)
        {
            return (byte)(from + (to - from) * strength / 100);
        }

        /// <summary>
        /// Copies the bitmap out as 32 bpp BGRA bytes, lets the action change them and writes them back.
        /// </summary>
        private static void ProcessPixels(Bitmap bmp, Action<byte[], int, int> action)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            try
            {
                byte[] pixels = new byte[bmp.Width * bmp.Height * 4];

                for (int y = 0; y < bmp.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * bmp.Width * 4, bmp.Width * 4);
                }

                action(pixels, bmp.Width, bmp.Height);

                for (int y = 0; y < bmp.Height; y++)
                {
                    Marshal.Copy(pixels, y * bmp.Width * 4, data.Scan0 + y * data.Stride, bmp.Width * 4);
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }
    }
}

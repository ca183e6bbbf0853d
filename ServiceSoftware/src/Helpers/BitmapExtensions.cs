/*
 * Converts raw grayscale bytes into an 8-bit indexed GDI+ bitmap with a gray palette. It also
 * turns a GDI+ bitmap into a frozen WPF BitmapImage by saving it as PNG to memory and decoding
 * that stream, then disposing the source bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace ServiceSoftware.Helpers;

public static class BitmapExtensions 
{
    public static BitmapImage GetBitmapImageAndDispose(this System.Drawing.Bitmap img)
    {
        if (img == null)
            return null;
        
        using var memory = new MemoryStream();
        var bitmapImage = new BitmapImage();
        img.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
        memory.Position = 0;
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memory;
        // OnLoad decodes the whole stream during EndInit, so the memory stream can be disposed
        // when the method returns. Freeze then lets the image cross threads.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();
        bitmapImage.Freeze();
        img.Dispose();
        return bitmapImage;
    }

    public static Bitmap CreateBitmap8bpp(this byte[] sourceData, int width, int height)
    {
        var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
        System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
        
        var stride = bitmapData.Stride;
        var Scan0 = bitmapData.Scan0.ToInt64();
        // Source row length comes from the total length, e.g. 1000 bytes over 10 rows gives 100
        // bytes per row. Only the first width bytes of each row are copied, which skips any
        // padding.
        var bytesPerLineInSource = sourceData.Length / height;

        for (int y = 0; y < height; y++)
        {
            // Destination rows start stride bytes apart because GDI+ pads rows to a multiple of
            // four bytes.
            Marshal.Copy(sourceData, y * bytesPerLineInSource, new IntPtr((Scan0 + y * stride)), width);
        }

        bitmap.UnlockBits(bitmapData);
        
        //Create a grayscale palette
        System.Drawing.Imaging.ColorPalette palette = bitmap.Palette;

        // Entry i is the gray level i, so each byte value shows directly as its intensity.
        for (int i = 0; i < 256; i++)
        {
            palette.Entries[i] = Color.FromArgb(i, i, i); 
        }
        
        bitmap.Palette = palette;

        return bitmap;
    }
}

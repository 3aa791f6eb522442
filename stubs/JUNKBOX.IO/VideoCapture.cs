// Stand-in for the JUNKBOX.IO camera capture library (a device, not rebuilt).
// Each image file in the folder that JUNKBOX_CAMERA_DIR names plays one camera.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JUNKBOX.IO
{
    public class VideoCapture
    {
        static readonly string[] imageExtensions = { ".png", ".bmp", ".jpg", ".jpeg", ".gif" };

        public List<CaptureDevice> Devices
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("JUNKBOX_CAMERA_DIR");
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    return new List<CaptureDevice>();
                return Directory.GetFiles(dir)
                    .Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => new CaptureDevice(f))
                    .ToList();
            }
        }

        /// <summary>The pixels, 4 bytes each (blue, green, red, alpha), row after row.</summary>
        public static byte[] BitmapToByteArray(Bitmap bmp)
        {
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int rowBytes = bmp.Width * 4;
                var bytes = new byte[rowBytes * bmp.Height];
                for (int y = 0; y < bmp.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * rowBytes, rowBytes);
                return bytes;
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }

        /// <summary>A new bitmap of like's size and format holding the bytes.</summary>
        public static Bitmap ByteArrayToBitmap(byte[] bytes, Bitmap like)
        {
            var bmp = new Bitmap(like.Width, like.Height, like.PixelFormat);
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                int rowBytes = bmp.Width * 4;
                for (int y = 0; y < bmp.Height; y++)
                    Marshal.Copy(bytes, y * rowBytes, data.Scan0 + y * data.Stride, rowBytes);
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return bmp;
        }
    }

    public class CaptureDevice
    {
        readonly string path;
        Bitmap picture;

        public CaptureDevice(string path)
        {
            this.path = path;
        }

        public string Name
        {
            get { return Path.GetFileName(path); }
        }

        /// <summary>Starts the camera: its picture is read once, at that size.</summary>
        public void Activate(Control panel, int width, int height)
        {
            picture = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var image = Image.FromFile(path))
            using (var g = Graphics.FromImage(picture))
            {
                g.DrawImage(image, 0, 0, width, height);
            }
        }

        /// <summary>Null until Activate, then a new 32 bpp frame of the picture.</summary>
        public Bitmap Capture()
        {
            return picture == null ? null : new Bitmap(picture);
        }
    }
}

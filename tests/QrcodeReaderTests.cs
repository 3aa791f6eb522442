/*
 * Runs the QR reader dialog end to end. One test saves a QR image into a temporary folder named by
 * JUNKBOX_CAMERA_DIR, which the capture code lists as a camera, and expects OK with the encoded
 * text. The other runs with no camera and closes the open windows on a timer, expecting Cancel.
 */
using System;
using System.Linq;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Dp3QrcodeReader;
using Xunit;
using ZXing;
using ZXing.Common;

public class QrcodeReaderTests
{
    [Fact]
    public void ScansTheQrCodeThatTheCameraShows()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        var writer = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 320, Height = 240 } };
        using (var picture = writer.Write("lap-2026-12-14"))
            picture.Save(Path.Combine(dir, "camera0.png"), ImageFormat.Png);
        // Each image file in that folder counts as one capture device.
        Environment.SetEnvironmentVariable("JUNKBOX_CAMERA_DIR", dir);
        try
        {
            using (var form = new Form_Dp3QrcodeReader())
            {
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal("lap-2026-12-14", form.getQrString());
            }
        }
        finally
        {
            // Clears the variable and deletes the folder so that later tests find no camera.
            Environment.SetEnvironmentVariable("JUNKBOX_CAMERA_DIR", null);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void WithoutACameraItSaysSoAndClosesAsCancel()
    {
        // Closes the message box, then the dialog.
        var closer = new System.Windows.Forms.Timer { Interval = 500 };
        // Copying OpenForms to a list lets forms close during the loop; closing the modal dialog
        // without OK makes ShowDialog return Cancel.
        closer.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().ToList()) f.Close(); };
        closer.Start();
        try
        {
            using (var form = new Form_Dp3QrcodeReader())
                Assert.Equal(DialogResult.Cancel, form.ShowDialog());
        }
        finally
        {
            closer.Dispose();
        }
    }
}

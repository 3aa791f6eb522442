/*
 * Shows a camera preview dialog that polls the selected capture device on a timer, draws a red
 * square guide onto each displayed frame and tries to decode a QR code from it with ZXing. The
 * constructor lists the devices in the combo box and selects the first one, which activates that
 * camera through the selection handler. Polling starts only once the form has been shown. Each
 * tick captures, overlays, decodes and displays one frame. The first successful decode sets
 * DialogResult to OK and closes the form, after which getQrString returns the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using JUNKBOX.IO;

namespace Dp3QrcodeReader
{
    public class Form_Dp3QrcodeReader : Form
    {
        private CaptureDevice camera;
        private Reader reader;
        private List<CaptureDevice> devices;
        /// <summary>
        /// Last decode result; it stays null until a code is found, and a non-null value ends
        /// scanning.
        /// </summary>
        private Result result;
        // カメラ画像の表示枠
        private System.Windows.Forms.Panel mDummyPanel = new System.Windows.Forms.Panel();
        // 使用中カメラ一覧
        private System.Collections.Hashtable mCamHash = new System.Collections.Hashtable();
        /// <summary>
        /// Set on the first Shown event; it lets the selection handler start the timer only once
        /// the form is visible.
        /// </summary>
        private bool isShown;

        public Form_Dp3QrcodeReader()
        {
            InitializeComponent();
            // Cancel stays the result unless a tick decodes a code, so closing the window by hand
            // reports Cancel.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            // Hidden 320x240 panel that cameras are activated into; the overlay arithmetic in
            // timer1_Tick assumes this frame size.
            mDummyPanel.Width = 320;
            mDummyPanel.Height = 240;

            timer1.Interval = 1;
            timer1.Tick += new System.EventHandler(this.timer1_Tick);

            comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);

            VideoCapture vc = new VideoCapture();
            devices = vc.Devices;
            bool hasCamera = false;
            foreach (CaptureDevice device in devices)
            {
                hasCamera = true;
                comboBox1.Items.Add(device.Name);
            }
            if (hasCamera)
            {
                this.reader = new QRCodeReader();
                this.result = null;
                // Setting the index fires comboBox1_SelectedIndexChanged, attached above, which
                // activates the first camera; isShown is still false, so no polling starts yet.
                comboBox1.SelectedIndex = 0;
            }
            else
            {
                MessageBox.Show("利用可能なカメラが存在しません");
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while a frame is processed so ticks cannot overlap; it is
            // restarted on the retry path or after decoding.
            timer1.Stop();
            // カメラ画像をbmpにキャプチャ
            Bitmap bmp = camera.Capture();
            if (bmp == null)
            {
                // No frame is ready yet, so retry after 100 ms instead of the 1 ms interval used
                // while frames arrive.
                timer1.Interval = 100;
                timer1.Start();
                return;
            }
            timer1.Interval = 1;
            // bmpをbytesに変換
            byte[] bytes = VideoCapture.BitmapToByteArray(bmp);

            // bytes画像への表示（オリジナル）
            int gap = 90;
            int cIndex2;
            int cIndex_base;
            // Offsets use 4 bytes per pixel on 320-pixel rows, centred on (160,120); with gap 90
            // the top edge is row 29, columns 70 to 249, bytes 37400 to 38119.
            cIndex_base = ((120 - gap - 1) * 320 + (160 - gap)) * 4;
            for (cIndex2 = cIndex_base; cIndex2 < (120 - gap) * 320 * 4 - (160 - gap) * 4; cIndex2 += 4)
            {
                bytes[cIndex2] = (byte)(bytes[cIndex2] / 2);         // 画素値を半分に
                bytes[cIndex2 + 1] = (byte)(bytes[cIndex2 + 1] / 2); // 画素値を半分に
                bytes[cIndex2 + 2] = 255;                   // 赤を足しこみ
            }
            // Bottom edge: row 209, columns 70 to 249.
            cIndex_base = ((120 + gap - 1) * 320 + (160 - gap)) * 4;
            for (cIndex2 = cIndex_base; cIndex2 < (120 + gap) * 320 * 4 - (160 - gap) * 4; cIndex2 += 4)
            {
                bytes[cIndex2] = (byte)(bytes[cIndex2] / 2);         // 画素値を半分に
                bytes[cIndex2 + 1] = (byte)(bytes[cIndex2 + 1] / 2); // 画素値を半分に
                bytes[cIndex2 + 2] = 255;                   // 赤を足しこみ
            }
            // Left edge: column 70, stepping one row (1280 bytes) at a time from row 30 through
            // row 209.
            cIndex_base = (160 - gap) * 4 + (120 - gap) * 320 * 4;
            for (cIndex2 = cIndex_base; cIndex2 < (120 + gap) * 320 * 4; cIndex2 += 320 * 4)
            {
                if (cIndex2 > bytes.Length)
                {
                    break;
                }
                bytes[cIndex2] = (byte)(bytes[cIndex2] / 2);         // 画素値を半分に
                bytes[cIndex2 + 1] = (byte)(bytes[cIndex2 + 1] / 2); // 画素値を半分に
                bytes[cIndex2 + 2] = 255;                   // 赤を足しこみ
            }
            // Right edge: column 250, rows 30 through 209.
            cIndex_base = (160 + gap) * 4 + (120 - gap) * 320 * 4;
            for (cIndex2 = cIndex_base; cIndex2 < (120 + gap) * 320 * 4; cIndex2 += 320 * 4)
            {
                if (cIndex2 > bytes.Length)
                {
                    break;
                }
                bytes[cIndex2] = (byte)(bytes[cIndex2] / 2);         // 画素値を半分に
                bytes[cIndex2 + 1] = (byte)(bytes[cIndex2 + 1] / 2); // 画素値を半分に
                bytes[cIndex2 + 2] = 255;                   // 赤を足しこみ
            }

            LuminanceSource source;
            // Decoding reads bmp, while the overlay was drawn into bytes, which are turned back
            // into an image only for display.
            source = new BitmapLuminanceSource(bmp);
            BinaryBitmap bb = new BinaryBitmap(
                new ZXing.Common.GlobalHistogramBinarizer(source));
            try
            {
                // decode returns null when no code is found. This is treated as "no result yet", and
                // scanning goes on.
                result = reader.decode(bb);
            }
            catch (System.Exception)
            {
                // A decode error is treated like finding no code, so scanning continues.
                result = null;
            }

            pictureBox1.Image = VideoCapture.ByteArrayToBitmap(bytes, bmp);

            timer1.Start();
            // The timer was restarted above and is stopped again only when a code was found, so a
            // successful tick closes the form with OK.
            if (result != null)
            {
                timer1.Stop();
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }

        }
        /// <summary>
        /// Call only after the dialog returned OK, since result is non-null only when a code was
        /// decoded.
        /// </summary>
        public String getQrString()
        {
            return result.Text;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            timer1.Stop();
            camera = devices[comboBox1.SelectedIndex];
            // カメラ使用中でないなら,使用する
            String tempCamera = (String)this.mCamHash[comboBox1.SelectedIndex];
            if (tempCamera == null)
            {
                this.mCamHash.Add(comboBox1.SelectedIndex, camera.Name);
                camera.Activate(mDummyPanel, 320, 240);
            }
            // While the constructor runs, isShown is false, so only selections made after showing
            // resume polling.
            if (isShown)
            {
                timer1.Start();
            }
        }

        private void Form_Dp3QrcodeReader_Shown(object sender, EventArgs e)
        {
            // With no camera there is nothing to poll, and the timer stays off.
            if (this.isShown == false && camera != null)
            {
                // The isShown check makes this run once; the first tick comes after 100 ms.
                this.isShown = true;
                timer1.Interval = 100;
                timer1.Start();
            }
        }

        private ComboBox comboBox1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the timer created in InitializeComponent, so disposing it also
            // disposes timer1.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(0, 240);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(320, 20);
            this.comboBox1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(320, 240);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // Form_Dp3QrcodeReader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(320, 260);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.comboBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "Form_Dp3QrcodeReader";
            this.Text = "Form_Dp3QrcodeReader";
            this.Shown += new System.EventHandler(this.Form_Dp3QrcodeReader_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}

/*
 * Command-line entry point. With no arguments it shows the QR reader dialog and prints the scanned
 * text or "Cancel". With a file path it loads the lap binary, computes longitudinal acceleration
 * and then radius and lateral acceleration, and prints the table as CSV.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Dp3QrcodeReader;
using LapCommon;

namespace Example
{
    /// <summary>
    /// 引数なし: QRコードを読み取って表示する
    /// 引数にラップのバイナリ: 読み込み、加速度を計算してCSVで表示する
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms dialogs must run on a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                using (var form = new Form_Dp3QrcodeReader())
                {
                    if (form.ShowDialog() == DialogResult.OK)
                        Console.WriteLine(form.getQrString());
                    else
                        Console.WriteLine("Cancel");
                }
                return;
            }
            var list = new InnerDataList(File.ReadAllBytes(args[0]));
            list.calcLonxAcc();
            list.calcRadiusAndLatyAcc();
            Console.Write(list.ToCSV());
        }
    }
}

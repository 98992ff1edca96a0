/*
 * Saves a PDF byte array as a uniquely named file in the application's base directory, prints it
 * through the shell's PrintTo verb to the printer named by Configuration.Printer, then deletes the
 * file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;

namespace Evvitro.PO.Backend.Helpers
{
    public class File
    {
        private StreamReader streamToPrint;
        private Font printFont;
        public void WriteFile(byte [] byteArray)
        {
            // The file name is the timestamp to the second and a Guid, so two calls within the
            // same second write two files.
            using (var stream = new FileStream(AppDomain.CurrentDomain.BaseDirectory + DateTime.Now.ToString("yyyyMMdd HHmmss") + " " + Guid.NewGuid().ToString("N") + ".pdf", System.IO.FileMode.Create, FileAccess.Write))
            {
                stream.Write(byteArray, 0, byteArray.Length);
                stream.Close();
                streamToPrint = new StreamReader(stream.Name);
                try
                {
                    var pInfo = new ProcessStartInfo();
                    pInfo.UseShellExecute = true;
                    pInfo.Verb = "PrintTo";
                    pInfo.Arguments = Configuration.Printer;
                    pInfo.FileName = stream.Name;
                    pInfo.CreateNoWindow = true;
                    pInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    using var p = new Process();
                    p.StartInfo = pInfo;
                    p.Start();
                    // WaitForInputIdle waits until the printing application is ready for input,
                    // and the fixed five-second sleep gives it time to handle the file before it
                    // is asked to close.
                    p.WaitForInputIdle();
                    Thread.Sleep(5000);
                    // CloseMainWindow returns false when the close request cannot be sent, and the
                    // process is then killed.
                    if (false == p.CloseMainWindow())
                        p.Kill();
                }
                finally
                {
                    streamToPrint.Close();
                }
                // The file is deleted only after the print process has been closed and the finally
                // block has released the reader opened on it.
                System.IO.File.Delete(stream.Name);
            }
        }
    }
}

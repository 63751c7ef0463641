/*
 * Holds the HC32F146xA/HC32M140xA settings and drives its flash jobs through MainWindow.MainForm1.
 * Each instance listens for the main window's upload and connect events, handles only those naming
 * this MCU, and runs the job on a new thread. Both jobs send ConnectCMD, then load RAM code at
 * 0x20000000 with the selected Crystal and execute it. Upload checks security and reads flash
 * back. Connect checks encryption, erases, resets, blank-checks, writes and verifies in "Normal"
 * mode with the AutoNum steps, encrypts and logs the elapsed time. The first nonzero step result
 * ends the job.
 */
using System;
using System.Threading;

namespace BririFen
{
    class ClassHC32F14xxA
    {
        public static string MCUName = "HC32F146xA/HC32M140xA";
        public static string[] FrequecyList = new string[] { "Internal CR", "4MHz", "6MHz", "8MHz", "10MHz", "12MHz", "16MHz", "18MHz", "20MHz", "24MHz", "32MHz" };
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        public static uint Ramsize = 0;
        public static string PageSize = "512";
        /// <summary>
        /// 256 pages of 512 bytes give 131072 bytes, matching the 128K in FlashSize.
        /// </summary>
        public static string PageCount = "256";
        public static string FlashSize = "128K";
        public static int BootloaderBaudrate = 9600;
        public static string RamCodeBinFile = "m_flash_swd.hc001";
        public static uint WritePacketSize = 512;
        /// <summary>
        /// Single security level; this class declares no securityConfig.
        /// </summary>
        public static uint SecLV = 1;
        /// <summary>
        /// Wiring text for a serial module: TXD(P11) goes to the module's RXD, RXD(P12) to its TXD,
        /// and MODE is tied to VCC.
        /// </summary>
        public static string IspConnection =
            "请确认目标芯片与串口模块的连接：\r\n" +
            "MCU.VCC           <--->    串口模块.VCC\r\n" +
            "MCU.GND           <--->    串口模块.GND\r\n" +
            "MCU.TXD(P11)      <--->    串口模块.RXD\r\n" +
            "MCU.RXD(P12)      <--->    串口模块.TXD\r\n" +
            "MCU.MODE          <--->    MCU.VCC\r\n"
            ;
        public static int APNum = 1;
        /// <summary>
        /// MainWindow.MainForm1 must already exist; a second instance would add a second pair of
        /// handlers.
        /// </summary>
        public ClassHC32F14xxA()
        {
            MainWindow.MainForm1.OnUpload += OnUpload;
            MainWindow.MainForm1.OnConnect += OnConnect;
        }

        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            // The name check is what keeps the other MCU classes, subscribed to the same event,
            // from acting too.
            if (MCUArgs.TargetMCU.MCUName != MCUName) return;
            // Started and not stored, so the event handler returns immediately.
            Thread thread = new Thread(UploadThread);
            thread.Start();
        }
        public void OnConnect(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName != MCUName) return;
            Thread thread = new Thread(ConnectThread);
            thread.Start();
        }

        /// <summary>
        /// Read-back job; ConnectFinish is reached only after the security check and the flash read
        /// both return 0.
        /// </summary>
        private void UploadThread()
        {
            MainWindow.MainForm1.ProgressBarvalue = 0;
            if (MainWindow.MainForm1.ConnectCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // This literal equals RamStart; keep them in step.
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // Fixed at 10 after the increments, whatever their count.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) return;
            if (MainWindow.MainForm1.UploadReadProcess() != 0) return;
            MainWindow.MainForm1.ConnectFinish();
        }
        /// <summary>
        /// ConnectFinish here runs even when the body stops early at a failed step.
        /// </summary>
        private void ConnectThread()
        {
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }
        private void ConnectThreadBody()
        {
            // Cleared at the start of every connect run.
            MainWindow.MainForm1.Encrypted = false;
            DateTime start = System.DateTime.Now;
            MainWindow.MainForm1.ProgressBarvalue = 0;
            if (MainWindow.MainForm1.ConnectCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            MainWindow.MainForm1.ProgressBarvalue = 10;
            // The encryption check runs before erase in this flow.
            if (MainWindow.MainForm1.CheckEncrypt() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.EraseProcess() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // The reset sits between erase and blank check; a nonzero result stops the run before
            // any write.
            if (MainWindow.MainForm1.MCUResetM002() != 0) return;

            MainWindow.MainForm1.ProgressBarvalue = 20;
            if (MainWindow.MainForm1.BlankCheckProcess() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 23;
            if (MainWindow.MainForm1.AutoNumWrite() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 25;
            if (MainWindow.MainForm1.WriteProcess("Normal") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 70;
            if (MainWindow.MainForm1.AutoNumVerify() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 75;
            if (MainWindow.MainForm1.VerifyProcess("Normal") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 90;
            // No mode string is passed to EncryptProcess here.
            if (MainWindow.MainForm1.EncryptProcess() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 100;


            TimeSpan ts = System.DateTime.Now - start;
            // "0.000" in invariant culture always contains '.', so nindexInt is never -1; the
            // substring keeps two decimals, e.g. 3042 ms logs 3.04.
            string TimeText = (ts.TotalMilliseconds / 1000.0).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            int nindexInt = TimeText.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + TimeText.Substring(0, nindexInt + 3) + "秒。");
            MainWindow.MainForm1.ConnectFinish();

        }
    }
}

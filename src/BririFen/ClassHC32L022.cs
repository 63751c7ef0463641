/*
 * Handles the chip model that MainWindow.MainForm1 reports as "HC32F002"; when the form raises
 * upload or connect for that name, a worker thread runs the matching sequence. Connect reads the
 * read-out protection value, and if it is nonzero it clears the protection and reconnects. It then
 * loads RAM code at 0x20000000 and runs erase, blank check, auto number write and verify, write,
 * verify and a "002" encryption step. Upload only connects and performs one ReadData call. Steps
 * return 0 on success, and any other result ends the thread.
 */
using System;
using System.Threading;


namespace BririFen
{
    class ClassHC32L022
    {
        public static string MCUName = "HC32F002";
        public static string[] FrequecyList = { "1000000", "256000", "128000", "115200", "76800", "38400" };
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        public static uint Ramsize = 0x4FF;
        /// <summary>
        /// 512 × 36 = 18432 bytes = 18K, so PageCount and FlashSize must be changed together.
        /// </summary>
        public static string PageSize = "512";
        public static string PageCount = "36"; // 18K
        public static string FlashSize = "18K";
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc022";
        public static uint WritePacketSize = 64;
        public static uint SecLV = 3;
        public static string IspConnection =
         "请确认目标芯片与串口模块的连接：\r\n" +
         "MCU.VCC           <--->    串口模块.VCC\r\n" +
         "MCU.GND           <--->    串口模块.GND\r\n" +
         "MCU.TXD(PD01)     <--->    串口模块.RXD\r\n" +
         "MCU.RXD(PC07)     <--->    串口模块.TXD\r\n" +
         "MCU.RSTB          <--->    串口模块.RTS/CTS\r\n";

        public static int APNum = 1;

       
        public ClassHC32L022()
        {
            MainWindow.MainForm1.OnUpload += OnUpload;
            MainWindow.MainForm1.OnConnect += OnConnect;
        }

        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(UploadThread));
                thread.Start();
            }
        }
        public void OnConnect(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(ConnectThread));
                thread.Start();
            }
        }
        void UploadThread()
        {
            MainWindow.MainForm1.Encrypted = false;
            MainWindow.MainForm1.ProgressBarvalue = 0;

            // On a failed connect, progress is still stepped once before returning, and
            // ConnectFinish is not reached.
            if (MainWindow.MainForm1.ConnectCMD() != 0)
            {
                MainWindow.MainForm1.ProgressBarvalue++;
                return;
            }

            // Two steps are counted with no command between them, so progress reads 2 before
            // ReadData runs.
            MainWindow.MainForm1.ProgressBarvalue++;

            MainWindow.MainForm1.ProgressBarvalue++;

            // ReadData gets a two-byte command and the count 12; a nonzero result ends the thread
            // at progress 2.
            if (MainWindow.MainForm1.ReadData(new byte[] { 0x90, 0x0D }, 12) != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            MainWindow.MainForm1.ProgressBarvalue++;

            // Reached only when both commands succeed, with progress at 4.
            MainWindow.MainForm1.ConnectFinish();
        }

        void ConnectThread()
        {
            // ConnectFinish follows the body on every return path.
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }

        void ConnectThreadBody()
        {
            MainWindow.MainForm1.Encrypted = false;
            DateTime dateBegin = System.DateTime.Now;

            MainWindow.MainForm1.ProgressBarvalue = 0;

            do
            {
                if (MainWindow.MainForm1.ConnectCMD() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 1

                uint protectionValue = 0x0;
                // protectionValue starts at 0 and is filled by reference; it is tested only if the
                // read itself returned 0.
                if (MainWindow.MainForm1.ReadOutProtectionL022(ref protectionValue) != 0) return;
                if (protectionValue != 0)
                {
                    // After DecryptL022, the link is opened again with ConnectCMD before any RAM
                    // code is sent.
                    if (MainWindow.MainForm1.DecryptL022() != 0) return;
                    if (MainWindow.MainForm1.ConnectCMD() != 0) return;
                }
                if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 2
                // This model passes 0 rather than MainForm1.Crystal to DownloadRamCodeData.
                if (MainWindow.MainForm1.DownloadRamCodeData(0) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 3
                if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 4
                MainWindow.MainForm1.ProgressBarvalue = 10;

                if (MainWindow.MainForm1.EraseProcess() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue = 20;
                if (MainWindow.MainForm1.BlankCheckProcess() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 23;
                if (MainWindow.MainForm1.AutoNumWrite() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 25;
                if (MainWindow.MainForm1.WriteProcess("Normal") != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 70;
                // The auto number verify runs after the write and before the full image verify.
                if (MainWindow.MainForm1.AutoNumVerify() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 75;
                if (MainWindow.MainForm1.VerifyProcess("Normal") != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 90;
                if (MainWindow.MainForm1.EncryptProcessSH("002") != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 100;

                TimeSpan timeSpanCount = System.DateTime.Now - dateBegin;
                // Three decimals are formatted and the first two kept: 0.98765 s becomes "0.988"
                // and is logged as "0.98".
                string TcountSeconds = (timeSpanCount.TotalMilliseconds/1000).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                int pos = TcountSeconds.IndexOf(".");
                MainWindow.MainForm1.LogInfo("连接时间" + TcountSeconds.Substring(0, pos + 3) + "秒。");

            } while (false);

            MainWindow.MainForm1.ConnectFinish();
        }
    }
}

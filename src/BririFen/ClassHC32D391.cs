/*
 * Programs and reads back one chip model over a serial link by driving MainWindow.MainForm1
 * through a fixed command sequence. The constructor hooks the form's upload and connect events,
 * and each handler starts a background thread only when the event names this class's MCUName. Both
 * threads first connect, then load a RAM code image at 0x1FFF8000 and execute it. Upload then
 * checks encryption and reads flash; connect erases, blank-checks, writes a two-byte field at
 * 0x418, writes, verifies and encrypts. Each step returns 0 on success, any other value ends the
 * thread at once, and ProgressBarvalue is advanced between steps.
 */
using System;
using System.Threading;

namespace BririFen
{
    class ClassHC32D391
    {
        public static string MCUName = "HC32D390/HC32D391";
        public static string[] FrequecyList = { "1000000", "500000", "256000", "128000", "115200" };
        public static string StartAddress = "00000000";
        /// <summary>
        /// Kept equal to the address both threads pass to DownloadRamCodeCMD, but the threads use
        /// the literal 0x1FFF8000, so editing this field alone does not move the download.
        /// </summary>
        public static uint RamStart = 0x1FFF8000;
        public static uint Ramsize = 0;
        /// <summary>
        /// PageSize times PageCount gives the flash size: 8192 × 64 = 524288 bytes, which is the
        /// 512K in FlashSize.
        /// </summary>
        public static string PageSize = "8192";
        public static string PageCount = "64";
        public static string FlashSize = "512K";
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc010";
        public static uint WritePacketSize = 512;
        public static uint SecLV = 2;
        public static string IspConnection =
         "请确认目标芯片与串口模块的连接：\r\n" +
         "MCU.VCC           <--->    串口模块.VCC\r\n" +
         "MCU.GND           <--->    串口模块.GND\r\n" +
         "MCU.TXD(PA13)     <--->    串口模块.RXD\r\n" +
         "MCU.RXD(PA14)     <--->    串口模块.TXD\r\n" +
         "MCU.MODE          <--->    MCU.GND\r\n";

        public static int APNum = 1;

        public ClassHC32D391()
        {
            // Every instance adds its own handlers, so creating the class twice makes each
            // matching event start two threads.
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
            MainWindow.MainForm1.ProgressBarvalue = 0;

            // The do/while(false) runs the body once, and each return leaves the whole method, so
            // ConnectFinish below runs only when every step returns 0.
            do
            {
                if (MainWindow.MainForm1.ConnectCMD() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 1
                if (MainWindow.MainForm1.DownloadRamCodeCMD(0x1FFF8000) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 2
                if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 3
                if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 4
                MainWindow.MainForm1.ProgressBarvalue = 10;
                if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) return;
                if (MainWindow.MainForm1.UploadReadProcess() != 0) return;
            } while (false);
            MainWindow.MainForm1.ConnectFinish();
        }
        void ConnectThread()
        {
            ConnectThreadBody();
            // ConnectFinish is called after the body whether the body returned early on a failed
            // step or ran to the end; on success the body has already called it once.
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
                if (MainWindow.MainForm1.DownloadRamCodeCMD(0x1FFF8000) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 2
                if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 3
                if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 4


                MainWindow.MainForm1.ProgressBarvalue = 10;

                MainWindow.MainForm1.ProgressBarvalue ++; // 11
                if (MainWindow.MainForm1.EraseProcess() != 0) return;
            
                MainWindow.MainForm1.ProgressBarvalue ++; // 12
                if (MainWindow.MainForm1.BlankCheckProcess() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 22;
                // Bytes 4 and 5 carry DisorderEx low byte first, so DisorderEx = 0x1234 gives 0x34
                // then 0x12; the byte casts keep only bits 0 to 15.
                byte[] disorderArray = { 0x63, 0x78, 0x77, 0x40, (byte)(MainWindow.MainForm1.DisorderEx & 0xFF), (byte)(MainWindow.MainForm1.DisorderEx >> 8), 0xFF, 0xFF };
                if (MainWindow.MainForm1.WriteDisorderProcess(0x418, disorderArray) != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 23;
                if (MainWindow.MainForm1.ClearCheckSumProcess() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 24;
                if (MainWindow.MainForm1.AutoNumWrite() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 25;
                if (MainWindow.MainForm1.WriteProcess("M010") != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 70;

                MainWindow.MainForm1.ProgressBarvalue = 75;
                if (MainWindow.MainForm1.VerifyProcess("M010") != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 90;
                if (MainWindow.MainForm1.EncryptProcess("M010") != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 100;

                TimeSpan timeSpanCount = System.DateTime.Now - dateBegin;
                // Seconds are formatted with three decimals in the invariant culture, so the
                // separator is always '.', and Substring(0, pos + 3) keeps two of them: 3.4567 s
                // becomes "3.457" and is logged as "3.45".
                string TcountSeconds = (timeSpanCount.TotalMilliseconds/1000).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                int pos = TcountSeconds.IndexOf(".");
                MainWindow.MainForm1.LogInfo("连接时间" + TcountSeconds.Substring(0, pos + 3) + "秒。");
             
            } while (false);

            MainWindow.MainForm1.ConnectFinish();
        }
    }
}

/*
 * Describes the HC32F420xAxx target with static parameters and programs it when
 * MainWindow.MainForm1 raises upload or connect events for this name. Each matching event starts a
 * thread that calls MainForm1 steps in order and stops at the first nonzero result. Connect reads
 * a protection level into the shared static SecLV, and when that level is nonzero it decrypts and
 * reconnects before loading RAM code. It then erases, blank-checks, writes, verifies, calls
 * EncryptProcessSH, and logs the elapsed time. Upload connects, loads RAM code, checks protection
 * and reads.
 */
using System;
using System.Globalization;
using System.Threading;

namespace BririFen
{
    class Hc32F420Programmer
    {
        #region 描述参数
        public static string MCUName = "HC32F420xAxx";
        public static string[] FrequecyList = { "1000000" };//CPU频率
        public static string StartAddress  = "00000000";
        public static uint RamStart   = 0x20000000;
        /// <summary>
        /// Ramsize is zero here, while RamStart still holds 0x20000000.
        /// </summary>
        public static uint Ramsize    = 0;
        public static string PageSize  = "512";    //×单页大小:字节
        /// <summary>
        /// 512 bytes times 256 pages is 131072 bytes, which is the 128K in FlashSize.
        /// </summary>
        public static string PageCount = "256";  //页数
        public static string FlashSize = "128K";        //总大小
        public static int BootloaderBaudrate = 1000000;
        public static string RamCodeBinFile = "m_flash_swd.hc018";
        public static uint WritePacketSize = 256;


        /// <summary>
        /// SecLV is static and passed by ref to ReadOutProtectionSH. Each connect run overwrites it
        /// with whatever that call writes back, so the initial 3 stands only until the first read.
        /// </summary>
        public static uint SecLV = 3;
        public static string IspConnection = "请确认目标芯片与转接板的连接：\r\n" +
                                             "半双工：VCC,GND,TOOL0,NRST\r\n" +
                                             "全双工：VCC,GND,TXD,RXD,TOOL0,NRST\r\n";
        public static int APNum = 1;
        #endregion

        /// <summary>
        /// Each constructed instance adds its own handlers to MainForm1's events.
        /// </summary>
        public Hc32F420Programmer()
        {
            MainWindow.MainForm1.OnUpload += new EventHandler<MCUEventArgs>(OnUpload);
            MainWindow.MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }
        public void OnUpload(Object source, MCUEventArgs MCUArgs)
        {
            // Only a matching target name starts work; other names are ignored.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                Thread uploadThread = new Thread(UploadThread);
                uploadThread.Start();
            }
           
        }
        public void OnConnect(Object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                Thread connectThread = new Thread(ConnectThread);
                connectThread.Start();
            }
        }
        private void UploadThread()
        {
            MainWindow.MainForm1.ProgressBarvalue = 0;
            
            // This path opens the link with ConnectCMD before the RAM code steps.
            if (MainWindow.MainForm1.ConnectCMD() != 0) return;

            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // The bar reaches 4 through the increments and is then set to 10.
            MainWindow.MainForm1.ProgressBarvalue = 10;

            // The read follows only a protection check that returned 0, and ConnectFinish only a
            // read that returned 0.
            if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) return;
            if (MainWindow.MainForm1.UploadReadProcess() != 0) return;
            MainWindow.MainForm1.ConnectFinish();
        }
        private void ConnectThread()
        {
            // ConnectFinish runs after the body regardless of the step at which it stopped.
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }
        private void ConnectThreadBody()
        {
            // Encrypted is cleared first, so an earlier run's value does not carry into this one.
            MainWindow.MainForm1.Encrypted = false;
            DateTime start = DateTime.Now;
            MainWindow.MainForm1.ProgressBarvalue = 0;

            if (MainWindow.MainForm1.ConnectCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
         
            // The read stores its result in SecLV, which is tested next.
            if (MainWindow.MainForm1.ReadOutProtectionSH("018", ref SecLV) != 0) return;
            // A nonzero level leads to DecryptProcessSH, a 500 ms pause and a fresh ConnectCMD
            // before the RAM code load. A zero level goes straight to the load.
            if (SecLV != 0)
            {
                if (MainWindow.MainForm1.DecryptProcessSH("018") != 0) return;
                Thread.Sleep(500);
                if (MainWindow.MainForm1.ConnectCMD() != 0) return;
            }
            // The RAM code is announced at 0x20000000, sent with MainForm1.Crystal, then executed.
            // Each step runs only if the previous one returned 0.
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // The bar holds 3 at this point, one increment having been spent after the first
            // connect, and is set to 10.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            MainWindow.MainForm1.ProgressBarvalue++;
            // This path calls EraseProcess and, later, EncryptProcessSH with "018", the same
            // argument passed to the protection read and decrypt calls.
            if (MainWindow.MainForm1.EraseProcess() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.BlankCheckProcess() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 22;
            if (MainWindow.MainForm1.AutoNumWrite() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 25;
            if (MainWindow.MainForm1.WriteProcess("Normal") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 70;
            // The bar moves from 70 to 75 with no step in between.
            MainWindow.MainForm1.ProgressBarvalue = 75;
            if (MainWindow.MainForm1.VerifyProcess("Normal") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 90;
            if (MainWindow.MainForm1.EncryptProcessSH("018") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 100;
            TimeSpan span = DateTime.Now - start;  //时间间隔
            // The invariant five-decimal format always contains a dot. For 7.5 s it gives
            // "7.50000"; the dot is at index 1, and Substring(0, 3) logs "7.50".
            string seconds = (span.TotalMilliseconds / 1000).ToString("0.00000", CultureInfo.InvariantCulture);
            int index = seconds.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + seconds.Substring(0, index + 3) + "秒。");
            MainWindow.MainForm1.ConnectFinish();
        }
    }
}

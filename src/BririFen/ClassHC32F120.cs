/*
 * Holds the HC32F120 settings and runs its upload and connect jobs through MainWindow.MainForm1.
 * An instance subscribes to the main window's upload and connect events, acts only when the
 * event's target MCUName equals its own, and starts a worker thread. Both jobs load RAM code at
 * 0x20000000, send its data with the selected Crystal and execute it. Upload then checks the
 * security state and reads all flash, while connect erases, blank-checks, writes, verifies and
 * encrypts, then logs the elapsed time. Each job stops at the first step that returns nonzero.
 */
using System;
using System.Threading;

namespace BririFen
{
    class ClassHC32F120
    {
        public static string MCUName = "HC32F120";
        public static string[] FrequecyList = new string[] { "1000000" };
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        public static uint Ramsize = 0;
        public static string PageSize = "512";
        /// <summary>
        /// PageSize times PageCount matches FlashSize: 512 × 128 = 65536 bytes = 64K, so change the
        /// three together.
        /// </summary>
        public static string PageCount = "128";
        public static string FlashSize = "64K";
        public static int BootloaderBaudrate = 1000000;
        public static string RamCodeBinFile = "m_flash_swd.hc012";
        public static uint WritePacketSize = 512;
        public static uint SecLV = 2;
        /// <summary>
        /// SecMaxLv 2 agrees with SecLV; each level array pairs a number with that level's
        /// MainWindow enable constant.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig { MCUName = "HC32F120", SecMaxLv = 2, SecLv1Cfg = new uint[] { 0xC8, MainWindow.ENCRYPTE_LV1_EN }, ProtctCodeAddr = 0xD0, SecLv2Cfg = new uint[] { 0xCC, MainWindow.ENCRYPTE_LV2_EN } };
        public static string IspConnection =
            "请确认目标芯片与转接板的连接：\r\n" +
            "半双工：VCC,GND,TOOL0,NRST\r\n" +
            "全双工：VCC,GND,TXD,RXD,TOOL0,NRST\r\n"
            ;
        public static int APNum = 1;
        /// <summary>
        /// Requires MainWindow.MainForm1 to exist already; every instance adds its own handlers, so
        /// two instances would each start a thread for one matching event.
        /// </summary>
        public ClassHC32F120()
        {
            MainWindow.MainForm1.OnUpload += OnUpload;
            MainWindow.MainForm1.OnConnect += OnConnect;
        }

        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            // All MCU classes hear the same events, so this name check alone picks the class that
            // acts, and MCUName values must stay distinct.
            if (MCUArgs.TargetMCU.MCUName != MCUName) return;
            // The thread is started and not kept, so the handler returns at once.
            Thread thread = new Thread(UploadThread);
            thread.Start();
        }
        public void OnConnect(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName != MCUName) return;
            Thread thread = new Thread(ConnectThread);
            thread.Start();
        }

        private void UploadThread()
        {
            MainWindow.MainForm1.ProgressBarvalue = 0;
            MainWindow.MainForm1.ProgressBarvalue++;
            // This address equals RamStart; change both together.
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // The fixed 10 overrides whatever the increments reached.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) return;//读取加密信息
            if (MainWindow.MainForm1.UploadReadProcess() != 0) return;//读取所有的Flash
            MainWindow.MainForm1.ConnectFinish();
        }

        /// <summary>
        /// Calling ConnectFinish here means it runs even when the body returns early at a failed
        /// step.
        /// </summary>
        private void ConnectThread()
        {
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }
        private void ConnectThreadBody()
        {
            MainWindow.MainForm1.Encrypted = false;
            DateTime start = System.DateTime.Now;
            MainWindow.MainForm1.ProgressBarvalue = 0;
            // This flow opens with ConnectL012CMD, while UploadThread sends no connect command
            // before loading RAM code.
            if (MainWindow.MainForm1.ConnectL012CMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            MainWindow.MainForm1.ProgressBarvalue = 10;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.EraseProcess() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.BlankCheckProcess() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 22;
            if (MainWindow.MainForm1.AutoNumWrite() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 25;
            // The same mode string "M012" goes to write, verify and encrypt.
            if (MainWindow.MainForm1.WriteProcess("M012") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 70;
            MainWindow.MainForm1.ProgressBarvalue = 75;
            if (MainWindow.MainForm1.VerifyProcess("M012") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 90;
            if (MainWindow.MainForm1.EncryptProcess("M012") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 100;


            TimeSpan ts = System.DateTime.Now - start;
            // The 0.000 format with invariant culture guarantees a '.' is present; the substring
            // then keeps two decimals, e.g. 2718 ms gives "2.718", logged as 2.71.
            string TimeText = (ts.TotalMilliseconds / 1000.0).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            int nindexInt = TimeText.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + TimeText.Substring(0, nindexInt + 3) + "秒。");
            MainWindow.MainForm1.ConnectFinish();

        }
    }
}

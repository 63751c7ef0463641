/*
 * Programs and reads back one family of parts through calls on the shared MainWindow.MainForm1.
 * The constructor subscribes to the form's OnConnect and OnUpload events, and each handler acts
 * only when the event names this class's MCUName. On a match it starts a new thread. The connect
 * sequence checks readout protection, decrypts if needed, downloads and runs RAM code, then
 * erases, blank-checks, writes, verifies and encrypts. The upload sequence reads the part back.
 * Every step returns an error code, and any nonzero code ends its chain. The static SecLV is
 * passed by reference into the protection read, so the value that read leaves decides whether
 * decryption runs.
 */
using System;
using System.Globalization;
using System.Threading;

namespace BririFen
{
    class ClassHC32L12xA
    {
        /// <summary>
        /// Compared exactly with the TargetMCU.MCUName carried by each event. Only an exact match
        /// starts a thread here.
        /// </summary>
        public static string MCUName = "HC32L121xAxx/HC32L126xAxx";
        public static string[] FrequecyList = { "1000000", "500000", "256000","128000", "115200"};
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        /// <summary>
        /// With RamStart this covers 0x20000000 through 0x20001FFF, since 0x2000 is 8192 bytes.
        /// </summary>
        public static uint Ramsize = 0x2000;
        /// <summary>
        /// PageSize times PageCount gives FlashSize: 512 × 256 = 131072 bytes, which is 128K.
        /// </summary>
        public static string PageSize = "512";
        public static string PageCount = "256";
        public static string FlashSize = "128K";
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc045";
        public static uint WritePacketSize = 0x80;
        /// <summary>
        /// Passed by reference into ReadOutProtectionSH on every connect, so it can be overwritten.
        /// After the first connect it holds the level left by the latest read, not this starting
        /// value.
        /// </summary>
        public static uint SecLV = 0x03;

        /// <summary>
        /// Wiring prompt shown to the user: the MCU's TXD and RXD pins cross to the serial module's
        /// RXD and TXD, and BOOT0 is tied to VCC.
        /// </summary>
        public static string IspConnection =
            "请确认目标芯片与串口模块的连接：\r\n" +
            "MCU.VCC           <--->    串口模块.VCC\r\n" +
            "MCU.GND           <--->    串口模块.GND\r\n" +
            "MCU.TXD(PA14)     <--->    串口模块.RXD\r\n" +
            "MCU.RXD(PA13)     <--->    串口模块.TXD\r\n" +
            "MCU.BOOT0         <--->    MCU.VCC\r\n";

        public static SecurityConfig securityConfig = null;
        public static int APNum = 1;
        /// <summary>
        /// Every programmer instance adds its own handlers to the same two events, so each event
        /// reaches all of them and the name check picks the one that acts.
        /// </summary>
        public ClassHC32L12xA()
        {
            MainWindow.MainForm1.OnUpload += new EventHandler<MCUEventArgs>(OnUpload);
            MainWindow.MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }

        public void OnUpload(Object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                // The sequence runs on its own thread, so the event handler returns without
                // waiting for the serial exchange to finish.
                Thread Thread = new Thread(UploadThread);
                Thread.Start();
            }
        }

        public void OnConnect(Object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                // A lambda is needed because the static ConnectThread takes arguments: the part
                // code "045" and the static SecLV by reference.
                Thread Thread = new Thread(() => ConnectThread("045", ref SecLV));
                Thread.Start();
            }
        }

        /// <summary>
        /// Read-back sequence: a 16-byte ReadData check, RAM code write at address 0, protection
        /// read, then a Jump before the long read. Any nonzero code returns at once, so
        /// ConnectFinish is reached only when every step succeeds.
        /// </summary>
        private void UploadThread()
        {
            byte[] Command;
            int ErrorCode;

            MainWindow.MainForm1.Encrypted = false;
            MainWindow.MainForm1.ProgressBarvalue = 0;

            MainWindow.MainForm1.ProgressBarvalue++;

            MainWindow.MainForm1.ProgressBarvalue++;

            Command = new byte[] { 0x00, 0x00, 0x10, 0x00 };
            MainWindow.MainForm1.ProgressBarvalue++;

            Command = new byte[] { 0x60, 0x0C };
            ErrorCode = MainWindow.MainForm1.ReadData(Command, 16);
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            Command = new byte[] { 0x00, 0x08, 0x00, 0x20 };
            MainWindow.MainForm1.ProgressBarvalue++;


            uint Address = 0x00000000;
            ErrorCode = MainWindow.MainForm1.WriteRamCode(Address);
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            MainWindow.MainForm1.LogInfo("写Ramcode成功！");

            ErrorCode = MainWindow.MainForm1.UploadReadOutProtectionL008();
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            Command = new byte[] { 0x04, 0x08, 0x00, 0x20 };
            ErrorCode = MainWindow.MainForm1.Jump(Command);
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            // The one-step bumps so far bring the bar to 8 (three before ReadData, then one after
            // each of five steps). It is then set straight to 10 before the long read.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            ErrorCode = MainWindow.MainForm1.UploadReadProcess();
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ConnectFinish();
        }

        /// <summary>
        /// Calls ConnectFinish after the body returns, whether the body stopped early on an error
        /// code or ran every step.
        /// </summary>
        internal static void ConnectThread(string mcuType, ref uint secLV)
        {
            ConnectThreadBody(mcuType, ref secLV);
            MainWindow.MainForm1.ConnectFinish();
            return;
        }

        /// <summary>
        /// Order matters: the protection level must be known before the RAM code goes down, and
        /// erase through encrypt run only after ExecuteCMD succeeds. A failure returns without
        /// logging, except for encryption.
        /// </summary>
        private static void ConnectThreadBody(string mcuType, ref uint secLV)
        {

            MainWindow.MainForm1.Encrypted = false;


            int ErrorCode;

            DateTime StartTime, StopTime;
            TimeSpan OperationTime;
            double ConnectTime;
            string TimeInfo;

            StartTime = DateTime.Now;

            MainWindow.MainForm1.ProgressBarvalue = 0;

            ErrorCode = MainWindow.MainForm1.ConnectCMD();
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            // May rewrite secLV through the reference. A nonzero level after this read sends the
            // flow into the decrypt branch below.
            ErrorCode = MainWindow.MainForm1.ReadOutProtectionSH(mcuType, ref secLV);
            if (ErrorCode != 0)
            {
                return;
            }

            // For a protected part the order is decrypt, a 500 ms pause, then a fresh ConnectCMD
            // before the RAM code download. The progress bar is not advanced on this branch.
            if (secLV != 0)
            {
                ErrorCode = MainWindow.MainForm1.DecryptProcessSH(mcuType);
                if (ErrorCode != 0)
                {
                    return;
                }
                Thread.Sleep(500);
                ErrorCode = MainWindow.MainForm1.ConnectCMD();
                if (ErrorCode != 0)
                {
                    return;
                }

            }

            // RAM code goes down in three ordered calls: announce the download at 0x20000000, send
            // the data with address 0, then execute.
            ErrorCode = MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000);
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            uint RamcodeAddress = 0x00000000;
            ErrorCode = MainWindow.MainForm1.DownloadRamCodeData(RamcodeAddress);
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            ErrorCode = MainWindow.MainForm1.ExecuteCMD();
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            // After the four early bumps the bar reads 4, so it jumps to 10. Later stages use the
            // fixed milestones 20, 23, 25, 70, 75, 90 and 100.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            ErrorCode = MainWindow.MainForm1.EraseProcess();
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 20;
            ErrorCode = MainWindow.MainForm1.BlankCheckProcess();
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 23;
            ErrorCode = MainWindow.MainForm1.AutoNumWrite();
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 25;
            ErrorCode = MainWindow.MainForm1.WriteProcess("Normal");
            if (ErrorCode != 0)
            {
                return;
            }


            MainWindow.MainForm1.ProgressBarvalue = 70;
            ErrorCode = MainWindow.MainForm1.AutoNumVerify();
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 75;
            ErrorCode = MainWindow.MainForm1.VerifyProcess("Normal");
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 90;
            // Encryption is the only step whose failure this class logs itself, with the message
            // 加密失败 ("encryption failed").
            ErrorCode = MainWindow.MainForm1.EncryptProcessSH(mcuType);
            if (ErrorCode != 0)
            {
                MainWindow.MainForm1.LogInfo("加密失败！");
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 100;
            StopTime = DateTime.Now;
            OperationTime = StopTime - StartTime;
            // InvariantCulture on the next line always gives a '.' separator, so IndexOf finds it.
            // For example, 12345 ms becomes "12.345", Index is 2, and Substring(0, 5) gives
            // "12.34": two decimals, truncated rather than rounded.
            ConnectTime = OperationTime.TotalMilliseconds / 1000.0;
            TimeInfo = ConnectTime.ToString("0.000", CultureInfo.InvariantCulture);
            int Index = TimeInfo.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + TimeInfo.Substring(0, Index + 3) + "秒。");

            MainWindow.MainForm1.ConnectFinish();
        }
    }
}

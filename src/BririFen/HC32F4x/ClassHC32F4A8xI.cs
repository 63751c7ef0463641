/*
 * Holds static settings for one chip model and runs its serial read-back (upload) and
 * program-and-protect (connect) jobs. The constructor hooks two MainWindow.MainForm1 events, and
 * each handler starts a thread only when the event's target name equals MCUName exactly. Both jobs
 * call MainForm1 steps in a fixed order, return at the first nonzero result, and report through
 * the shared ProgressBarvalue property.
 */
using System;

namespace BririFen
{
    class ClassHC32F4A8xI
    {
        /// <summary>
        /// The slash is part of the name. An event matches only if its target name is this entire
        /// string, not either half alone.
        /// </summary>
        public static string MCUName = "HC32F4A8xIxx/HC32A4A8xIxx";

        public static string[] FrequecyList = new string[5] { "1000000", "500000", "256000", "128000", "115200" };

        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        public static uint Ramsize = 0x1FFFF;

        /// <summary>
        /// 8192 times 256 gives 2,097,152 bytes, matching FlashSize "2M".
        /// </summary>
        public static string PageSize = "8192";
        public static string PageCount = "256";
        public static string FlashSize = "2M";

        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc037";
        /// <summary>
        /// 0x200 is 512 bytes per write packet.
        /// </summary>
        public static uint WritePacketSize = 0x200;
        public static uint SecLV = 3;
        /// <summary>
        /// MCUName here is a separate literal and must be edited alongside the class field if both
        /// should agree.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig
        {
            MCUName = "HC32F4A8xIxx/HC32A4A8xIxx",
            SecMaxLv = 3,
            SecLv1Cfg = new uint[2] { 0x430, MainWindow.ENCRYPTE_LV1_EN },
            ProtctCodeAddr = 0x3004000,
            SecLv2Cfg = new uint[2] { 0x434, MainWindow.ENCRYPTE_LV2_EN },
            SecLv3Cfg = new uint[2] { 0x420, MainWindow.WRITEPROTECTION_EN }
        };
        public static string IspConnection =
"请确认目标芯片与串口模块的连接：\r\n" +
"MCU.VCC            <--->    串口模块.VCC\r\n" +
"MCU.GND            <--->    串口模块.GND\r\n" +
"MCU.TXD(PA13,PB10) <--->    串口模块.RXD\r\n" +
"MCU.RXD(PA14,PB11) <--->    串口模块.TXD\r\n" +
"MCU.MODE           <--->    MCU.VCC\r\n";
        public static int APNum = 1;

        /// <summary>
        /// Each new instance adds one more handler pair, so two instances would start two threads
        /// per event.
        /// </summary>
        public ClassHC32F4A8xI()
        {
            MainWindow.MainForm1.OnUpload += new EventHandler<MCUEventArgs>(OnUpload);
            MainWindow.MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }

        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            // The match is exact and case-sensitive. Any other chip name leaves this handler idle.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread TD = new System.Threading.Thread(UploadThread);
                TD.Start();
            }
        }

        public void OnConnect(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread TD = new System.Threading.Thread(ConnectThread);
                TD.Start();
            }
        }

        void UploadThread()
        {
            // Setup moves the bar 0 to 4, then it is forced to 10. A nonzero step result returns
            // without ConnectFinish.
            MainWindow.MainForm1.ProgressBarvalue = 0;

            if (MainWindow.MainForm1.Connect010And020CMD() != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            // This is a fixed 0x20000000, not RamStart.
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            if (MainWindow.MainForm1.ExecuteCMD() != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            MainWindow.MainForm1.ProgressBarvalue = 10;

            if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) { return; }
            if (MainWindow.MainForm1.UploadReadProcess() != 0) { return; }
            MainWindow.MainForm1.ConnectFinish();
        }

        void ConnectThread()
        {
            // ConnectFinish runs whether the body stopped early or finished.
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }

        void ConnectThreadBody()
        {
            // These flags are cleared so a previous run's encrypted state or failures do not
            // affect this run.
            MainWindow.MainForm1.Encrypted = false;
            DateTime starttime = DateTime.Now;     //当前系统时间

            MainWindow.MainForm1.ProgressBarvalue = 0;
            MainWindow.MainForm1.ProgressBarFail = 0;

            if (MainWindow.MainForm1.Connect010And020CMD() != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            if (MainWindow.MainForm1.DownloadRamCodeCMD(RamStart) != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            if (MainWindow.MainForm1.ExecuteCMD() != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            MainWindow.MainForm1.ProgressBarvalue = 10;

            // Erase and blank check start at 11 and 12. Write runs from 25 to 70 and verify from
            // 75 to 90, so a stopped bar points to the failed step.
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.EraseProcess010() != 0) { return; }

            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.BlankCheckProcess() != 0) { return; }

            MainWindow.MainForm1.ProgressBarvalue = 22;
            if (MainWindow.MainForm1.AutoNumWrite() != 0) { return; }

            MainWindow.MainForm1.ProgressBarvalue = 25;

            if (MainWindow.MainForm1.WriteProcess("Normal") != 0) { return; }

            MainWindow.MainForm1.ProgressBarvalue = 70;

            if (MainWindow.MainForm1.AutoNumVerify() != 0) { return; }

            MainWindow.MainForm1.ProgressBarvalue = 75;
            if (MainWindow.MainForm1.VerifyProcess("Normal") != 0) { return; }

            MainWindow.MainForm1.ProgressBarvalue = 90;
            // This chip passes "M037" to EncryptProcess.
            if (MainWindow.MainForm1.EncryptProcess("M037") != 0) { return; }

            MainWindow.MainForm1.ProgressBarvalue = 100;

            TimeSpan Span = DateTime.Now - starttime;
            // Example: 3.1419 s formats as "3.142" and is cut to "3.14". The invariant culture
            // guarantees the '.' that IndexOf relies on.
            string str = (Span.TotalMilliseconds / 1000).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            int dot = str.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + str.Substring(0, dot + 3) + "秒。");
            MainWindow.MainForm1.ConnectFinish();
        }

    }
}

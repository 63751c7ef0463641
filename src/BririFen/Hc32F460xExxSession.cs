/*
 * Holds the HC32F460xExx/HC32F45xxExx settings and runs its upload and connect jobs on worker
 * threads through MainWindow.MainForm1, acting only for events whose target MCUName equals its
 * own. Both jobs start with Connect010And020CMD and load RAM code at 0x1FFF8000, this chip's
 * RamStart, then send its data with the selected Crystal and execute it. Upload checks security
 * and reads flash. Connect erases with EraseProcess010, blank-checks, runs ClearCheckSumProcess,
 * writes an 8-byte block at 0x418, then writes and verifies the AutoNum data and the image,
 * encrypts in "M010" mode and logs the elapsed time. The first nonzero step result ends a job.
 */
using System;
using System.Threading;


namespace BririFen
{
    class Hc32F460xExxSession
    {
        public static string MCUName = "HC32F460xExx/HC32F45xxExx";
        /// <summary>
        /// BootloaderBaudrate below equals the last entry, 115200.
        /// </summary>
        public static string[] FrequecyList = new string[] { "1000000", "500000", "256000", "128000", "115200" };
        public static string StartAddress = "00000000";
        /// <summary>
        /// The RAM code calls below pass this same literal, so change all of them together.
        /// </summary>
        public static uint RamStart = 0x1FFF8000;
        public static uint Ramsize = 0;
        /// <summary>
        /// 64 pages of 8192 bytes give 524288 bytes, the 512K in FlashSize.
        /// </summary>
        public static string PageSize = "8192";
        public static string PageCount = "64";
        public static string FlashSize = "512K";
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc010";
        public static uint WritePacketSize = 512;
        public static uint SecLV = 2;
        /// <summary>
        /// SecMaxLv 2 agrees with SecLV; each level array pairs a number with the MainWindow enable
        /// constant for that level.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig { MCUName = "HC32F460xExx/HC32F45xxExx", SecMaxLv = 2, SecLv1Cfg = new uint[] { 0x410, MainWindow.ENCRYPTE_LV1_EN }, ProtctCodeAddr = 0x317FFEC, SecLv2Cfg = new uint[] { 0x414, MainWindow.ENCRYPTE_LV2_EN } };
        /// <summary>
        /// Wiring text: half duplex needs 3V3, GND, RST and TOOL0, and full duplex adds TOOLTxD and
        /// TOOLRxD crossed to the adapter's RX and TX.
        /// </summary>
        public static string IspConnection =
            "请确认目标芯片与串口模块的连接：\r\n" +
            "半双工：                             \r\n" +
            "MCU.VCC           <--->    BririFen.3V3\r\n" +
            "MCU.GND           <--->    BririFen.GND\r\n" +
            "MCU.RST           <--->    BririFen.RST\r\n" +
            "MCU.TOOL0(P40)    <--->    BririFen.DIO\r\n" +
            "全双工：                             \r\n" +
            "MCU.VCC           <--->    BririFen.3V3\r\n" +
            "MCU.GND           <--->    BririFen.GND\r\n" +
            "MCU.RST           <--->    BririFen.RST\r\n" +
            "MCU.TOOL0(P40)    <--->    BririFen.DIO\r\n" +
            "MCU.TOOLTxD(P12)  <--->    BririFen.RX \r\n" +
            "MCU.TOOLRxD(P11)  <--->    BririFen.TX \r\n"
            ;
        public static int APNum = 1;
        /// <summary>
        /// MainWindow.MainForm1 must exist first; every instance subscribes again, so duplicates
        /// would start duplicate jobs.
        /// </summary>
        public Hc32F460xExxSession()
        {
            MainWindow.MainForm1.OnUpload += OnUpload;
            MainWindow.MainForm1.OnConnect += OnConnect;
        }

        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            // Every MCU class receives this event; the name match selects this one.
            if (MCUArgs.TargetMCU.MCUName != MCUName) return;
            // Runs the job off the caller's thread; the Thread is not kept.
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
            // Unlike the other chips' connect commands, this variant is sent before both jobs.
            if (MainWindow.MainForm1.Connect010And020CMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x1FFF8000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // Forces the bar to 10 after the four increments.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) return;
            if (MainWindow.MainForm1.UploadReadProcess() != 0) return;
            MainWindow.MainForm1.ConnectFinish();
        }

        /// <summary>
        /// ConnectFinish is still called after the body returns early at a failed step.
        /// </summary>
        private void ConnectThread()
        {
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }
        private void ConnectThreadBody()
        {
            // Cleared at the start of each connect run, before any step can fail.
            MainWindow.MainForm1.Encrypted = false;
            DateTime start = System.DateTime.Now;
            MainWindow.MainForm1.ProgressBarvalue = 0;
            if (MainWindow.MainForm1.Connect010And020CMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x1FFF8000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            MainWindow.MainForm1.ProgressBarvalue = 10;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.EraseProcess010() != 0) return;

            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.BlankCheckProcess() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 22;
            if (MainWindow.MainForm1.ClearCheckSumProcess() != 0) return;//固件中检验和置零
            // Bytes 4 and 5 carry DisorderEx low byte first, e.g. 0x1234 gives 0x34 then 0x12; the
            // last two bytes are fixed at 0xFF.
            Byte[] Disorder = new byte[8] { 0x63, 0x78, 0x77, 0x40, (Byte)(MainWindow.MainForm1.DisorderEx & 0xFF), (Byte)(MainWindow.MainForm1.DisorderEx >> 8), 0xFF, 0xFF };
            // Runs after the checksum step and before AutoNumWrite; a nonzero result stops the run
            // before any image write.
            if (MainWindow.MainForm1.WriteDisorderProcess(0x418, Disorder) != 0) return;
            if (MainWindow.MainForm1.AutoNumWrite() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 25;
            if (MainWindow.MainForm1.WriteProcess("Normal") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 70;
            if (MainWindow.MainForm1.AutoNumVerify() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 75;
            // Verify and encrypt both take "M010", while the write above uses "Normal".
            if (MainWindow.MainForm1.VerifyProcess("M010") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 90;
            if (MainWindow.MainForm1.EncryptProcess("M010") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 100;


            TimeSpan ts = System.DateTime.Now - start;
            // The 0.000 format in invariant culture always contains '.', so the substring keeps
            // two decimals, e.g. 12345 ms gives "12.345", logged as 12.34.
            string TimeText = (ts.TotalMilliseconds / 1000.0).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            int nindexInt = TimeText.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + TimeText.Substring(0, nindexInt + 3) + "秒。");
            MainWindow.MainForm1.ConnectFinish();

        }
    }
}

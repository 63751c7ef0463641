/*
 * Programs and reads back the HC32F460xCxx/HC32F45xxCxx parts through methods on
 * MainWindow.MainForm1, and holds their settings in public static fields. The constructor adds
 * both handlers to MainForm1's OnUpload and OnConnect events. A handler acts only when the target
 * MCU name equals MCUName, and then runs its job on a new thread. Each job calls MainForm1 steps
 * in a fixed order and stops at the first nonzero result. Before the image write, the connect job
 * clears a checksum and writes an eight-byte block built from MainForm1.DisorderEx.
 */
namespace BririFen
{
    class ClassHC32F460xCxx
    {
        public ClassHC32F460xCxx()
        {
            MainWindow.MainForm1.OnUpload += new System.EventHandler<MCUEventArgs>(OnUpload);
            MainWindow.MainForm1.OnConnect += new System.EventHandler<MCUEventArgs>(OnConnect);
        }
        /// <summary>
        /// One string holds both names joined by '/'. The handlers compare the event's name with
        /// the whole string, so the target must carry exactly this text.
        /// </summary>
        public static string MCUName = "HC32F460xCxx/HC32F45xxCxx";
        public static string[] FrequecyList = { "1000000", "500000", "256000", "128000", "115200" };
        public static string StartAddress = "00000000";
        /// <summary>
        /// Both jobs pass 0x1FFF8000 as a literal, so changing RamStart alone does not move where
        /// the RAM code is loaded.
        /// </summary>
        public static uint RamStart = 0x1FFF8000;
        public static uint Ramsize = 0;
        /// <summary>
        /// 8192-byte pages × 32 = 262144 bytes, matching FlashSize "256K".
        /// </summary>
        public static string PageSize = "8192";
        public static string PageCount = "32";
        public static string FlashSize = "256K";
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc010";
        public static uint WritePacketSize = 512;
        public static uint SecLV = 2;
        /// <summary>
        /// Two levels only: SecLV and SecMaxLv are 2, and no SecLv3Cfg is set.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig
        {
           MCUName =  "HC32F460xCxx/HC32F45xxCxx",
           SecMaxLv = 2,
           SecLv1Cfg = new uint[] { 0x410, MainWindow.ENCRYPTE_LV1_EN },
           ProtctCodeAddr = 0x317FFEC,
           SecLv2Cfg = new uint[] { 0x414, MainWindow.ENCRYPTE_LV2_EN },
        };
        /// <summary>
        /// Gives a half-duplex set and a full-duplex set; the full-duplex set adds the TOOLTxD and
        /// TOOLRxD lines to the same four.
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
		"MCU.TOOLRxD(P11)  <--->    BririFen.TX \r\n";

        public static int APNum = 1;

        public void OnUpload(System.Object source, MCUEventArgs MCUArgs)
        {          
            // The exact ordinal compare lets only the matching class answer an event that every
            // MCU class receives; the handler returns once the thread has started.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread thread1;
                thread1 = new System.Threading.Thread(new
                System.Threading.ThreadStart(UploadThread));
                thread1.Start();
            }
        }

        public void OnConnect(System.Object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread thread1;
                thread1 = new System.Threading.Thread(new
                System.Threading.ThreadStart(ConnectThread));
                thread1.Start();
            }
        }

        /// <summary>
        /// Read-back job. Any nonzero result returns without ConnectFinish, leaving the bar at the
        /// last value set; only a full run reaches ConnectFinish.
        /// </summary>
        private void UploadThread()
        {
            MainWindow.MainForm1.ProgressBarvalue = 0;
            if (MainWindow.MainForm1.Connect010And020CMD() != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;//进度条i=1
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x1FFF8000) != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;//进度条i=2
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;//进度条i=3
            if (MainWindow.MainForm1.ExecuteCMD() != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;//进度条i=4
            MainWindow.MainForm1.ProgressBarvalue = 10;
            if (MainWindow.MainForm1.UploadCheckEncrypt() != 0)
            {
                return;
            }
            if (MainWindow.MainForm1.UploadReadProcess() != 0)
            {
                return;
            }
            MainWindow.MainForm1.ConnectFinish();
        }

        /// <summary>
        /// ConnectFinish follows the body on every path, early returns included.
        /// </summary>
        private void ConnectThread()
        {
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }

        /// <summary>
        /// Programming job: setup, erase, blank check, checksum clear, block write, serial number
        /// and image write, both verifies, then encryption. Unlike the read-back job, it times
        /// itself and resets Encrypted first.
        /// </summary>
        private void ConnectThreadBody()
        {
            MainWindow.MainForm1.Encrypted = false;

            System.DateTime currentTime1 = new System.DateTime();
            //获取当前时间
            currentTime1 = System.DateTime.Now;
            MainWindow.MainForm1.ProgressBarvalue = 0;
            if (MainWindow.MainForm1.Connect010And020CMD() != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;//进度条i=1
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x1FFF8000) != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;//进度条i=2
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;//进度条i=3
            if (MainWindow.MainForm1.ExecuteCMD() != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;//进度条i=4
            MainWindow.MainForm1.ProgressBarvalue = 10;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.EraseProcess010() != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.BlankCheckProcess() != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue = 22;
            // The checksum is cleared after the blank check and before any data is written.
            if (MainWindow.MainForm1.ClearCheckSumProcess() != 0)
            {
                return;
            }
            // Four fixed bytes, then DisorderEx's low byte and its bits 8 to 15, then two 0xFF.
            // DisorderEx = 0x1234 gives 0x34, 0x12, and any bits above 15 are lost in the byte
            // casts.
            byte[] disorderbyte = { 0x63, 0x78, 0x77, 0x40, (byte)(MainWindow.MainForm1.DisorderEx & 0xff), (byte)(MainWindow.MainForm1.DisorderEx >> 8), 255, 255 };
            // A nonzero result here stops the run before the serial number and the image are
            // written.
            if (MainWindow.MainForm1.WriteDisorderProcess(0x00000418, disorderbyte) != 0)
            {
                return;
            }
            if (MainWindow.MainForm1.AutoNumWrite() != 0)//编程流水号
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue = 25;
            if (MainWindow.MainForm1.WriteProcess("Normal") != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue = 70;
            if (MainWindow.MainForm1.AutoNumVerify() != 0)//校验流水号
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue = 75;
            // Verify gets "M010" here, the same string that EncryptProcess gets below.
            if (MainWindow.MainForm1.VerifyProcess("M010") != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue = 90;//进度条i=90
            if (MainWindow.MainForm1.EncryptProcess("M010") != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue = 100;

            //22.7.8 增加计时脚本
            System.TimeSpan ts = System.DateTime.Now - currentTime1;
            // The invariant culture keeps '.' as the separator so that IndexOf finds it; the
            // "0.000" format always prints one.
            string temptime = (ts.TotalMilliseconds/1000).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            int index1 = temptime.IndexOf(".");              //查找位置索引
            // Truncates to two decimals: 3.4567 s gives "3.457", index1 = 1, and Substring(0, 4) =
            // "3.45".
            MainWindow.MainForm1.LogInfo("连接时间" + temptime.Substring(0,index1+3)+"秒。");

            MainWindow.MainForm1.ConnectFinish();
        }



    }
}

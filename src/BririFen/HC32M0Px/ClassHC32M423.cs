/*
 * Holds static settings for one chip model and runs its serial read-back (upload) and programming
 * (connect) jobs. The constructor hooks two MainWindow.MainForm1 events. A handler starts a thread
 * only when the event's target name equals MCUName exactly. Neither job sends Connect010And020CMD:
 * both start by loading RAM code. The connect job stops after erase and write.
 */
using System;

namespace BririFen
{
    /// <summary>
    /// 512-byte pages times 256 pages gives 131,072 bytes, the "128K" in FlashSize. SecMaxLv is 2
    /// and SecLv3Cfg is not set.
    /// </summary>
    class ClassHC32M423
    {
        /* 芯片名称 */
        public static string MCUName = "HC32M423";

        /* 目标芯片可设置的波特率列表 */
        public static string[] FrequecyList = new string[1] { "1000000" };

        /* 目标芯片的起始地址 */
        public static string StartAddress = "00000000";
        /* 目标芯片的Ram地址 */
        public static uint RamStart = 0x20000000;
        /* 目标芯片的Ram大小 */
        public static uint Ramsize = 0x0;
        /* 目标芯片的Flash扇区大小，单位字节 */
        public static string PageSize = "512";
        /* 目标芯片的Flash扇区数量 */
        public static string PageCount = "256";
        /* 目标芯片的Flash大小 */
        public static string FlashSize = "128K";
        /* 目标芯片的Bootloader波特率 */
        public static int BootloaderBaudrate = 1000000;
        /* 目标芯片的RamCode文件 */
        public static string RamCodeBinFile = "m_flash_swd.hc017";
        /* 目标芯片写操作的数据包大小 */
        public static uint WritePacketSize = 0x40;
        /* 目标芯片的Bootloader支持的加密等级 */
        public static uint SecLV = 2;
        /* 目标芯片安全保护配置选项 */
        public static SecurityConfig securityConfig = new SecurityConfig
        {
            MCUName = "HC32M423",
            SecMaxLv = 2,
            SecLv1Cfg = new uint[2] { 0x248, MainWindow.ENCRYPTE_LV1_EN },
            ProtctCodeAddr = 0x250,
            SecLv2Cfg = new uint[2] { 0x24C, MainWindow.ENCRYPTE_LV2_EN },
        };
        public static string IspConnection =
"请确认目标芯片与转接板的连接：\r\n" +
"半双工：VCC,GND,TOOL0,NRST\r\n" +
"全双工：VCC,GND,TXD,RXD,TOOL0,NRST\r\n";
        /* 目标芯片AP数量 */
        public static int APNum = 1;

        /// <summary>
        /// Each instance adds one more pair of handlers, so two instances would start two threads
        /// per event.
        /// </summary>
        public ClassHC32M423()
        {
            MainWindow.MainForm1.OnUpload += new EventHandler<MCUEventArgs>(OnUpload);
            MainWindow.MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }
        /*界面反应上传文件操作*/
        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            // This is an exact, case-sensitive match on the static name.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                // The job runs on an untracked foreground thread so the UI event returns at once.
                System.Threading.Thread TD = new System.Threading.Thread(UploadThread);
                TD.Start();
            }
        }
        /*界面反应下载文件操作*/
        public void OnConnect(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread TD = new System.Threading.Thread(ConnectThread);
                TD.Start();
            }
        }
        /*处理上传文件业务*/
        void UploadThread()
        {
            // Without a handshake step, the bar is bumped to 1 before RAM code loading. It is
            // forced to 10 after the four setup steps.
            MainWindow.MainForm1.ProgressBarvalue = 0;

            MainWindow.MainForm1.ProgressBarvalue++;

            /*发送031命令等待应答*/
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            /*发送834000040000到芯片上等待应答*/
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            /*发送080000010000000000100000到芯片上等待应答*/
            if (MainWindow.MainForm1.ExecuteCMD() != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            MainWindow.MainForm1.ProgressBarvalue = 10;

            /*发送0x5A到芯片上等待应答*/
            if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) { return; }
            if (MainWindow.MainForm1.UploadReadProcess() != 0) { return; }
            MainWindow.MainForm1.ConnectFinish();
        }
        /*处理下载文件业务*/
        void ConnectThread()
        {
            // ConnectFinish runs after the body whether it failed early or finished.
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }

        void ConnectThreadBody()
        {
            // Only Encrypted is cleared. ProgressBarFail is left as the last job set it.
            MainWindow.MainForm1.Encrypted = false;
            DateTime starttime = DateTime.Now;     //当前系统时间

            MainWindow.MainForm1.ProgressBarvalue = 0;

            MainWindow.MainForm1.ProgressBarvalue++;

            /*发送031命令等待应答*/
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            /*发送834000040000到芯片上等待应答*/
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            /*发送080000010000000000100000到芯片上等待应答*/
            if (MainWindow.MainForm1.ExecuteCMD() != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue++;

            MainWindow.MainForm1.ProgressBarvalue = 10;

            MainWindow.MainForm1.ProgressBarvalue++;
            // This chip uses EraseProcess, not EraseProcess010, and no blank check follows it.
            if (MainWindow.MainForm1.EraseProcess() != 0) { return; }

            MainWindow.MainForm1.ProgressBarvalue++;

            // The bar jumps from 12 to 22 to 25 with no step in between.
            MainWindow.MainForm1.ProgressBarvalue = 22;

            MainWindow.MainForm1.ProgressBarvalue = 25;

            /*发送003C802列表0并等待应答*/
            if (MainWindow.MainForm1.WriteProcess("Normal") != 0) { return; }
            MainWindow.MainForm1.ProgressBarvalue = 70;

            // The job ends after the write. There is no verify, protection or timing log, so a
            // successful run leaves the bar at 70.
            MainWindow.MainForm1.ConnectFinish();
        }
    }
}

/*
 * Runs chip operations for the family named in MCUName through MainWindow.MainForm1. The
 * constructor subscribes to its upload and connect events, and a handler starts a worker thread
 * when the event's target name matches. The upload worker reads, loads and jumps to RAM code, then
 * reads back flash. The connect worker loads and runs RAM code, then erases, blank-checks,
 * programs, verifies and encrypts. Each step returns nonzero on failure, and the worker stops
 * there with progress at its last value.
 */
using System;
using System.Threading;
using static BririFen.MainWindow;

namespace BririFen
{
    class Hc32Programmer
    {


                /// <summary>
        /// class构造函数
        /// </summary>
        public Hc32Programmer()
        {
            
            // Each constructed instance adds its own handlers, so two instances would start two
            // workers for one event.
            MainWindow.MainForm1.OnUpload += OnUpload;
            MainWindow.MainForm1.OnConnect += OnConnect;
        }

        /// <summary>
        /// 响应下载代码事件
        /// </summary>
        /// <param name="source">事件源</param>
        /// <param name="MCUArgs">响应下载代码事件的目标芯片</param>
        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            // Events naming any other chip are ignored.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                //启动线程
                Thread t1 = new Thread(new ThreadStart(UploadThread));
                // The thread is not joined, so the handler returns at once and the code raising
                // the event is not held up by the transfer.
                t1.Start();
            }
        }
        /// <summary>
        /// 响应对芯片进行擦除、空检查、连接操作事件
        /// </summary>
        /// <param name="source">事件源</param>
        /// <param name="MCUArgs">响应对芯片进行擦除、空检查、连接操作事件的目标芯片</param>
        public void OnConnect(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                //创建线程
                Thread t1 = new Thread(new ThreadStart(ConnectThread));
                //启动线程
                t1.Start();
            }
        }

        #region 

        private void UploadThread()
        {
            //设置芯片代码未加密标志
            MainForm1.Encrypted = false;
            //进度条清零
            MainForm1.ProgressBarvalue = 0;

            // Progress counts up by one for each sub-step until the flash read-back sets it to 10.
            MainForm1.ProgressBarvalue++;

            //读Flash
            MainForm1.ProgressBarvalue++;
            MainForm1.ProgressBarvalue++;
            // A nonzero return ends the upload without calling ConnectFinish, and each later step
            // here behaves the same way.
            if (MainForm1.ReadData(new byte[] { 0x60, 0x0C }, 16) != 0)
                return;
            else
                MainForm1.ProgressBarvalue++;

            //写RamCode
            MainForm1.ProgressBarvalue++;
            if (MainForm1.WriteRamCode(0) != 0) return;
            else
                MainForm1.ProgressBarvalue++;
            MainForm1.LogInfo("写Ramcode成功！");


            //Jump
            //跳转
            MainForm1.ProgressBarvalue++;
            if (MainForm1.Jump(new byte[] { 0x04, 0x08, 0x00, 0x20 }) != 0) return;
            else
                MainForm1.ProgressBarvalue++;

            //上传Flash
            MainForm1.ProgressBarvalue = 10;
            if (MainForm1.UploadReadProcess() != 0)
                return;
            // Reached only when every earlier step returned zero.
            MainForm1.ConnectFinish();
        }

        private void ConnectThread()
        {
            ConnectThreadBody();
            // Runs whether the body finished or returned early. On a full run the body has already
            // called ConnectFinish once.
            MainForm1.ConnectFinish();
        }

        private void ConnectThreadBody()
        {
            //设置芯片代码未加密标志
            MainForm1.Encrypted = false;
            //以下各类，进度条计数，方便知道进度
            //记录连接系统时间
            DateTime Starttime = DateTime.Now;
            //进度条清零
            MainForm1.ProgressBarvalue = 0;

            //发送连接命令
            if (MainForm1.ConnectCMD() != 0)
                return;

            //发送写RamCode命令
            MainForm1.ProgressBarvalue++;
            if (MainForm1.DownloadRamCodeCMD(0x20000000) != 0)
                return;
            //发送RamCode数据
            MainForm1.ProgressBarvalue++;
            if (MainForm1.DownloadRamCodeData(0) != 0)
                return;

            //发送跳转执行命令
            //跳转到Ramcode入口处
            MainForm1.ProgressBarvalue++;
            // Every later step runs only after this one succeeds, so a failure here ends the run
            // before any erase.
            if (MainForm1.ExecuteCMD() != 0)
                return;

            MainForm1.ProgressBarvalue++;

            //擦除
            MainForm1.ProgressBarvalue = 10;
            // From here progress jumps to fixed checkpoints (10, 20, 23, 25, 70, 75, 90, 100)
            // instead of counting, so programming spans 25 to 70.
            if (MainForm1.EraseProcess() != 0)
                return;

            //空检查
            MainForm1.ProgressBarvalue = 20;
            if (MainForm1.BlankCheckProcess() != 0)
                return;
            //烧录自动统计码
            MainForm1.ProgressBarvalue = 23;
            if (MainForm1.AutoNumWrite() != 0)
                return;
            //编程
            MainForm1.ProgressBarvalue = 25;
            if (MainForm1.WriteProcess("Normal") != 0)
                return;

            //编程校验和校验
            MainForm1.ProgressBarvalue = 70;
            if (MainForm1.AutoNumVerify() != 0)
                return;
            //校验
            MainForm1.ProgressBarvalue = 75;
            if (MainForm1.VerifyProcess("Normal") != 0)
                return;


            //烧录加密区
            MainForm1.ProgressBarvalue = 90;
            // Runs only after both AutoNumVerify and VerifyProcess have returned zero.
            if (MainForm1.EncryptProcess() != 0)
                return;

            //工作完成
            MainForm1.ProgressBarvalue = 100;

            //连接系统时间
            TimeSpan timespan = DateTime.Now - Starttime;
            // Invariant culture makes the separator '.', so IndexOf finds it. For example, 12.3456
            // s formats as "12.346", and Substring(0, i + 3) keeps "12.34", dropping the third
            // decimal.
            string TimeStr = (timespan.TotalMilliseconds / 1000).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            int i = TimeStr.IndexOf(".");//保留小数点后两位
            MainForm1.LogInfo("连接时间" + TimeStr.Substring(0, i + 3) + "秒。");

            MainForm1.ConnectFinish();
        }


        #endregion 


        //芯片名称
        public static string MCUName = "HC32x07xxAxx/HC32x17xxAxx";
        public static string[] FrequecyList = new string[] { "1000000", "256000", "128000", "115200", "76800", "38400", "19200" };
        public static string StartAddress = "00000000";//芯片flash起始地址

        /// <summary>
        /// 2 × 0x400 = 0x800, so this is 0x20000800.
        /// </summary>
        public static UInt32 Ramstart = 0x20000000 + 2 * 0x400;
        public static UInt32 Ramsize= 0x2000;
        public static string PageSize = "512";//扇区大小
        /// <summary>
        /// 512-byte pages × 256 pages = 131072 bytes, which matches FlashSize "128K".
        /// </summary>
        public static string PageCount = "256";//扇区数量
        public static string FlashSize = "128K";//存储空间大小
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc008";
        public static UInt32 WritePacketSize = 64;
        public static UInt32 SecLV = 1;

        public static string IspConnection = "请确认目标芯片与串口模块的连接：\r\n" +
                    "MCU.VCC           <--->    串口模块.VCC\r\n" +
                    "MCU.GND           <--->    串口模块.GND\r\n" +
                    "MCU.TXD(PA14)     <--->    串口模块.RXD\r\n" +
                    "MCU.RXD(PA13)     <--->    串口模块.TXD\r\n" +
                    "MCU.BOOT0         <--->    MCU.VCC\r\n";
        public static int APNum = 1;



    }
}

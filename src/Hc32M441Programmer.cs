/*
 * Programs a second chip family over a serial link, mirroring the same steps with only the name
 * strings changed. The constructor hooks the main window's upload and connect events, and each
 * handler starts a worker thread only when the event's target MCU name equals MCUName. Both
 * workers share the same setup: connect, download the RAM code to RamStart, send its parameters
 * and run it. The upload worker then checks encryption and reads flash back. The connect worker
 * erases, blank-checks, writes, verifies and encrypts, moving MainForm1.ProgressBarvalue through
 * fixed milestones and stopping at the first step that returns nonzero.
 */
using System;
using System.Threading;
using static BririFen.MainWindow;

namespace BririFen
{
    /// <summary>
    /// HC32M441xCxx/HC32A441xCxx 的编程流程
    /// </summary>
    class Hc32M441Programmer
    {
        //此处内容为每个MCU特有的,[固定内容]为所有MCU共有的,需要改成自己所的内容
        #region "[固定内容] 声明"
        //MCU名(Name为ClassMCU内置的,这里使用时固定为当前MCU名,即全局变量中除第一行"Name"外第一行的名字)
        public static string MCUName = "HC32M441xCxx/HC32A441xCxx";

        //界面列表值
        public static string[] FrequecyList = new string[] { "1000000", "500000", "256000", "128000", "115200" };

        //起始地址
        public static string StartAddress = "00000000";

        //芯片可提供RAM起始地址 < RamCode中可用的地址起始地址
        public static uint RamStart = 0x1FFF8000;   //32位RAM
        /// <summary>
        /// Only RamStart is passed on by this class, as the address given to DownloadRamCodeCMD in
        /// both flows.
        /// </summary>
        public static uint Ramsize = 0x2f000;       //RAM大小

        //芯片编程相关参数
        public static string PageSize = "8192";      //扇区大小
        /// <summary>
        /// 16 sectors times 8192 bytes is 131072 bytes, the 128K stated in FlashSize, so these
        /// three strings must stay consistent with each other.
        /// </summary>
        public static string PageCount = "16";      //扇区数量
        public static string FlashSize = "128K";    //Flash大小

        //写命令的包大小
        public static uint WritePacketSize = 512;

        //Bootloader通信波特率
        public static int BootloaderBaudrate = 115200;

        //RamCode文件名
        public static string RamCodeBinFile = "m_flash_swd.hc032";

        //此处内容需要修改成本MCU的(加密LV及相关值)
        public static uint SecLV = 3;
        /// <summary>
        /// The level arrays each hold a value followed by a flag constant from the MainWindow
        /// static import, and SecMaxLv equals SecLV.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig()      //加密组及相关值
        {
            MCUName = "HC32M441xCxx/HC32A441xCxx",
            SecMaxLv = 3,
            SecLv1Cfg = new uint[] { 0x430, ENCRYPTE_LV1_EN },
            ProtctCodeAddr = 0x03002040,
            SecLv2Cfg = new uint[] { 0x434, ENCRYPTE_LV2_EN },
            SecLv3Cfg = new uint[] { 0x420, WRITEPROTECTION_EN }
        };

        //软件第一次出现时的提示信息
        public static string IspConnection = "请确认目标芯片与串口模块的连接：" +
                                             "\r\nMCU.VCC            <--->    串口模块.VCC" +
                                             "\r\nMCU.GND            <--->    串口模块.GND" +
                                             "\r\nMCU.TXD(PA13,PB10) <--->    串口模块.RXD" +
                                             "\r\nMCU.RXD(PA14,PB11) <--->    串口模块.TXD" +
                                             "\r\nMCU.MODE           <--->    MCU.VCC\r\n";

        //AP选择
        public static int APNum = 1;

        #endregion

        #region "AO事件绑定"
        //构造函数
        //内容固定不需要改
        public Hc32M441Programmer()
        {
            //绑定下载事件等入口
            MainForm1.OnUpload += new EventHandler<MCUEventArgs>(OnUpload);
            // Every new instance adds another pair of handlers, so one matching event would then
            // start one thread per instance.
            MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }

        /// <summary>
        /// 【固定格式】响应下载命令,仅当本类的MCU被选择上传时才执行相关代码
        /// </summary>
        /// <param name="source"></param>
        /// <param name="MCUArgs"></param>
        public void OnUpload(Object source, MCUEventArgs MCUArgs)
        {
            // Every programmer class receives the same event, and this comparison decides which
            // one acts.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                //绑定线程
                Thread MyThread = new Thread(new ThreadStart(UploadThread));
                // The thread is started without being stored or joined, so the event returns
                // before any programming happens.
                MyThread.Start();
            }
        }

        /// <summary>
        /// 【固定格式】响应连接命令,仅当本类的MCU被选择上传时才执行相关代码
        /// </summary>
        /// <param name="source"></param>
        /// <param name="MCUArgs"></param>
        public void OnConnect(Object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                //绑定线程
                Thread MyThread = new Thread(new ThreadStart(ConnectThread));
                MyThread.Start();
            }
        }
        #endregion

        #region "Upload"
        /// <summary>
        /// 【固定格式】 多线程任务(不能修改方法名"UploadThread",进度由类中的变量ProgressBarvalue进行控制,UI调用ProcessBarChanged方法来进行进度对话框的显示)
        /// 扇区大小，扇区数量根据MCU进行修改
        /// </summary>
        private void UploadThread()
        {
            // ProgressBarFail and Encrypted keep their previous values in this flow.
            MainForm1.ProgressBarvalue = 0;//进度条需要用时重头来


            //连接，自动组合
            if (MainForm1.Connect010And020CMD() != 0)
            {
                // A failure at any step returns before the ConnectFinish call below, so it is
                // reached only when all steps succeed.
                return;//连接失败后报错退出
            }
            MainForm1.ProgressBarvalue++;


            //下发Ram代码,执行下载命令
            if (MainForm1.DownloadRamCodeCMD(RamStart) != 0)
            {
                return;//连接失败后报错退出
            }
            // The four setup increments bring the value to 4 before it is overwritten with 10.
            MainForm1.ProgressBarvalue++;


            //下发Ram代码参数



            if (MainForm1.DownloadRamCodeData(MainForm1.Crystal) != 0)
            {
                return;//连接失败后报错退出
            }
            MainForm1.ProgressBarvalue++;


            //发送运行代码命令
            if (MainForm1.ExecuteCMD() != 0)
            {
                return;//连接失败后报错退出
            }
            MainForm1.ProgressBarvalue++;

            //进度条在后面的PageSize的第一扇区擦除后,最后分配,这里涉及擦除的进度条需要执行到10
            MainForm1.ProgressBarvalue = 10;


            //读加密状态
            if (MainForm1.UploadCheckEncrypt() != 0)
            {
                return;
            }



            // Flash is read back only when UploadCheckEncrypt returned 0.
            if (MainForm1.UploadReadProcess() != 0)
            {
                return;//读取失败后报错退出
            }


            //完成设置界面进度条
            MainForm1.ConnectFinish();
        }
        #endregion

        #region "Connect"
        /// <summary>
        /// Calls ConnectFinish after the body returns, including when the body stopped at a failing
        /// step.
        /// </summary>
        internal static void ConnectThread()
        {
            ConnectThreadBody();
            MainForm1.ConnectFinish();
        }
        private static void ConnectThreadBody()
        {
            // Reset first so that a previous session's encryption state cannot affect this one.
            MainForm1.Encrypted = false;
            // Used only for the elapsed-time message, which is written when every step through
            // encryption succeeds.
            DateTime time1 = DateTime.Now;

            // Each session starts its progress and failure counters from zero.
            MainForm1.ProgressBarvalue = 0;//进度条需要用时重头来
            MainForm1.ProgressBarFail = 0;



            //连接，自动组合
            if (MainForm1.Connect010And020CMD() != 0)
            {
                return;//连接失败后报错退出
            }
            MainForm1.ProgressBarvalue++;


            //下发Ram代码,执行下载命令
            if (MainForm1.DownloadRamCodeCMD(RamStart) != 0)
            {
                return;//连接失败后报错退出
            }
            MainForm1.ProgressBarvalue++;


            //下发Ram代码参数
            if (MainForm1.DownloadRamCodeData(MainForm1.Crystal) != 0)
            {
                return;//连接失败后报错退出
            }
            MainForm1.ProgressBarvalue++;


            //发送运行代码命令
            if (MainForm1.ExecuteCMD() != 0)
            {
                return;//连接失败后报错退出
            }
            MainForm1.ProgressBarvalue++;


            //进度条在后面的PageSize的第一扇区擦除后,最后分配,这里涉及擦除的进度条需要执行到10
            MainForm1.ProgressBarvalue = 10;

            // From 10 the value becomes 11 here, 12 after erase, 22 after blank check, 25 after
            // the serial-number write, 70 after writing, 75 after the serial-number check, 90
            // after verifying and 100 after encryption.
            MainForm1.ProgressBarvalue++;

            //擦除
            if (MainForm1.EraseProcess010() != 0)
            {
                return;
            }
            MainForm1.ProgressBarvalue++;


            //空CHECK
            if (MainForm1.BlankCheckProcess() != 0)
            {
                return;
            }
            MainForm1.ProgressBarvalue = 22;


            //写自动序列号
            if (MainForm1.AutoNumWrite() != 0)
            {
                return;
            }
            // AutoNumWrite precedes the main write and AutoNumVerify follows it, so a
            // serial-number error stops the session either before or after flash is programmed.
            MainForm1.ProgressBarvalue = 25;

            //写
            if (MainForm1.WriteProcess("Normal") != 0)
            {
                return;
            }
            MainForm1.ProgressBarvalue = 70;


            //读自动序列号
            if (MainForm1.AutoNumVerify() != 0)
            {
                return;
            }
            MainForm1.ProgressBarvalue = 75;



            //一致性核对
            if (MainForm1.VerifyProcess("Normal") != 0)
            {
                return;
            }
            MainForm1.ProgressBarvalue = 90;


            //加密处理
            if (MainForm1.EncryptProcess("M032") != 0)
            {
                // EncryptProcess is called with the fixed string "M032" rather than MCUName.
                return;
            }
            MainForm1.ProgressBarvalue = 100;

            TimeSpan usetime = DateTime.Now - time1;
            // Culture-dependent formatting can produce a comma separator, in which case no dot is
            // found and the whole string is logged.
            string TotalSeconds = (usetime.TotalMilliseconds / 1000).ToString();
            int index = TotalSeconds.IndexOf(".");
            // Truncates to two decimals: "12.3456" has its dot at index 2, 2+3=5 is at most 7,
            // giving "12.34". A value like "12.3" (5 > 4) or "12" is logged unchanged.
            MainForm1.LogInfo("连接时间" + (index >= 0 && index + 3 <= TotalSeconds.Length ? TotalSeconds.Substring(0, index + 3) : TotalSeconds) + "秒。");

            // When every step succeeds, ConnectFinish runs here and once more in ConnectThread.
            MainForm1.ConnectFinish();
        }

        #endregion
    }
}

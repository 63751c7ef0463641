/*
 * Binds one chip family to the main window's upload and connect events, running each on its own
 * thread once the event's target name equals MCUName. Neither job reads protection or decrypts.
 * Both handshake with ConnectCMD, send the RAM code load command at 0x20000000 with its data, and
 * execute it. Upload then reads the flash back; connect erases, blank-checks, writes, verifies and
 * applies protection, timing the whole run for the log. Every step result is compared with NO_ERR,
 * and the first failure returns from the thread.
 */
using System;
using System.Threading;

namespace BririFen
{
    class Hc32L110x4xxFlasher
    {
        public static string MCUName = "HC32L110x4xx/HC32F003x4xx";
        /// <summary>
        /// Fastest rate first; the list ends at 9600, the BootloaderBaudrate below.
        /// </summary>
        public static string[] FrequecyList = {"691200","230400","115200","38400","19200","9600"};
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        public static uint Ramsize = 0x00002000;
        public static string PageSize = "512";
        /// <summary>
        /// 512 × 32 = 16,384 bytes, the 16K in FlashSize.
        /// </summary>
        public static string PageCount = "32";
        public static string FlashSize = "16K";
        public static int BootloaderBaudrate = 9600;
        //SWD下载算法文件名
        public static string RamCodeBinFile = "m_flash_swd.hc005";
        /// <summary>
        /// 0x40 is 64, one eighth of PageSize.
        /// </summary>
        public static uint WritePacketSize = 0x00000040;
        public static uint SecLV = 1;
        //请和芯片的实际应用连接相对应修改，主要是为了方便用户，按照提示去连接芯片板用uart和板上usd下载口软件通信
        public static string IspConnection = "请确认目标芯片与串口模块的连接：\r\n" +
                                             "MCU.VCC           <--->    串口模块.VCC\r\n" +
                                             "MCU.GND           <--->    串口模块.GND\r\n" +
                                             "MCU.TXD(P31/P35)  <--->    串口模块.RXD\r\n" +
                                             "MCU.RXD(P27/P36)  <--->    串口模块.TXD\r\n" +
                                             "MCU.RESET         <--->    串口模块.RTS/DTR\r\n";
        public static int APNum = 1;

        /// <summary>
        /// Subscribes to the shared form once per instance, so each instance starts its own thread
        /// per matching event.
        /// </summary>
        public Hc32L110x4xxFlasher()
        {
            MainWindow.MainForm1.OnUpload += OnUpload;
            MainWindow.MainForm1.OnConnect += OnConnect;
        }
        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            // Exact, case-sensitive match on the full combined name.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                Thread m_UploadThread = new Thread(UploadThread);
                m_UploadThread.Start();
            }
        }
        public void OnConnect(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                Thread m_ConnectThread = new Thread(ConnectThread);
                m_ConnectThread.Start();
            }
        }

        #region ----------ISP下载函数-----------------------------------
        /// <summary>
        /// No protection read here: the RAM code is loaded and run straight after the handshake.
        /// </summary>
        private void UploadThread()
        {
            MainWindow.MainForm1.Encrypted = false;
            //清空进度条值
            MainWindow.MainForm1.ProgressBarvalue = 0;
            //ISP与MCU建立连接、握手
            if (MainWindow.MainForm1.ConnectCMD() != XHDLError.NO_ERR)
            {
                return; //退出线程                
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            //下载soft ram code 到芯片
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            uint uCrystal = 0;
            if (MainWindow.MainForm1.DownloadRamCodeData(uCrystal) != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            //执行ram code
            if (MainWindow.MainForm1.ExecuteCMD() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            // Checkpoint 10 replaces the four increments before the read.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            //读取Flash， 并在读取结束之后保存文件
            if (MainWindow.MainForm1.UploadReadProcess() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ConnectFinish();   //退出线程
        }
        /// <summary>
        /// ConnectFinish runs after the body, whichever path the body took.
        /// </summary>
        private void ConnectThread()
        {
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();   //退出线程
        }
        /// <summary>
        /// Programming flow without RamCheck or a protection read: handshake, RAM code, erase,
        /// blank check, write, verify, protection.
        /// </summary>
        private void ConnectThreadBody()
        {
            MainWindow.MainForm1.Encrypted = false;
            //计时开始
            DateTime dt1, dt2;
            TimeSpan ts;
            dt1 = System.DateTime.Now;
            //清空进度条值
            MainWindow.MainForm1.ProgressBarvalue = 0;
            //ISP与MCU建立连接、握手
            if (MainWindow.MainForm1.ConnectCMD() != XHDLError.NO_ERR)
            {
                return; //退出线程                
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            //下载soft ram code 到芯片
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            uint uCrystal = 0;
            if (MainWindow.MainForm1.DownloadRamCodeData(uCrystal) != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            //执行ram code
            if (MainWindow.MainForm1.ExecuteCMD() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            MainWindow.MainForm1.ProgressBarvalue = 10;
            // Erase follows the running RAM code; if it fails, none of the write steps run.
            if (MainWindow.MainForm1.EraseProcess() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 20;
            // The blank check gates writing: a failed result stops before AutoNumWrite.
            if (MainWindow.MainForm1.BlankCheckProcess() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 23;
            if (MainWindow.MainForm1.AutoNumWrite() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 25;
            //烧写文件
            if (MainWindow.MainForm1.WriteProcess("Normal") != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 70;
            if (MainWindow.MainForm1.AutoNumVerify() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 75;
            if (MainWindow.MainForm1.VerifyProcess("Normal") != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 90;
            // Reached only after verify passed.
            if(MainWindow.MainForm1.EncryptProcess() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 100;

            //计时结束
            dt2 = System.DateTime.Now;
            ts = dt2 - dt1;
            // 1.5 s formats as "1.500", a is 1, and "1.50" is logged; invariant culture keeps '.'
            // for IndexOf.
            string timetaken = (ts.TotalMilliseconds / 1000).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            int a = timetaken.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + timetaken.Substring(0, a + 3) + "秒。");
            MainWindow.MainForm1.ConnectFinish();   //退出线程
        }
        #endregion -------------ISP下载函数 END----------
    }
}

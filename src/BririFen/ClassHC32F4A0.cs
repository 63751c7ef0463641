/*
 * Runs the flash jobs for one chip family over the serial bootloader. The static fields describe
 * the chip's flash, RAM, rate list and security levels, and the constructor hooks the shared main
 * window's upload and connect events. Each handler ignores events whose target name differs from
 * MCUName and otherwise starts a new thread. Both threads run a fixed chain on
 * MainWindow.MainForm1: handshake, then send the RAM code command and data and execute it. After
 * that, upload reads the flash back, and connect erases, blank-checks, writes, verifies and
 * applies protection. Any step returning other than NO_ERR ends the thread at once, and
 * ProgressBarvalue reports progress along the way.
 */
using System;
using System.Threading;

namespace BririFen
{
    class ClassHC32F4A0
    {
        public static string MCUName = "HC32A4A0xI/HC32F4A0xI/HC32F4A2xI";
        /// <summary>
        /// Candidate rates as decimal strings, listed fastest first.
        /// </summary>
        public static string[] FrequecyList = { "1000000", "500000", "256000", "128000", "115200" };
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        public static uint Ramsize = 0x1FFFF;
        /// <summary>
        /// PageSize times PageCount gives the flash size: 8192 × 256 = 2,097,152 bytes, the 2M in
        /// FlashSize, so change the three together.
        /// </summary>
        public static string PageSize = "8192";
        public static string PageCount = "256";
        public static string FlashSize = "2M";
        public static int BootloaderBaudrate = 115200;
        //SWD下载算法文件名
        public static string RamCodeBinFile = "m_flash_swd.hc020";
        public static uint WritePacketSize = 512;
        public static uint SecLV = 3;
        /// <summary>
        /// Static initializers run in text order, so MCUName is already set when this object reads
        /// it; moving this field above MCUName would leave the config's name null. SecMaxLv equals
        /// SecLV (3), and each level array pairs a value with an enable flag from MainWindow.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig
        {
            MCUName = MCUName,
            SecMaxLv = 3,
            SecLv1Cfg = new uint[] { 0x430, MainWindow.ENCRYPTE_LV1_EN },
            ProtctCodeAddr = 0x03004000,
            SecLv2Cfg = new uint[] { 0x434, MainWindow.ENCRYPTE_LV2_EN },
            SecLv3Cfg = new uint[] { 0x420, MainWindow.WRITEPROTECTION_EN }
        };
        //请和芯片的实际应用连接相对应修改，主要是为了方便用户，按照提示去连接芯片板用uart和板上usd下载口软件通信
        public static string IspConnection = "请确认目标芯片与串口模块的连接：\r\n" +
                                             "MCU.VCC            <--->    串口模块.VCC\r\n" +
                                             "MCU.GND            <--->    串口模块.GND\r\n" +
                                             "MCU.TXD(PA13,PB10) <--->    串口模块.RXD\r\n" +
                                             "MCU.RXD(PA14,PB11) <--->    串口模块.TXD\r\n" +
                                             "MCU.MODE           <--->    MCU.VCC\r\n";
        public static int APNum = 1;

        /// <summary>
        /// Each instance adds its own handlers to the shared form's events, so a second instance
        /// would start a second thread for every matching event.
        /// </summary>
        public ClassHC32F4A0()
        {
            MainWindow.MainForm1.OnUpload += OnUpload;
            MainWindow.MainForm1.OnConnect += OnConnect;

        }
        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {          
            // String == is an exact, case-sensitive match, so the selected target must carry this
            // whole combined name, slashes included.
            if(MCUArgs.TargetMCU.MCUName == MCUName)
            {
                // The job runs on a new thread that is started and never joined, so the event
                // raiser returns as soon as the thread starts.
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
        /// Reads the flash back from the chip. Unlike the connect path it does not clear Encrypted,
        /// and it reaches ConnectFinish only when every step succeeds; each early return skips it.
        /// </summary>
        private void UploadThread()
        {
            // 清空进度条值
            MainWindow.MainForm1.ProgressBarvalue = 0;
            //ISP与MCU建立连接、握手
            if (MainWindow.MainForm1.Connect010And020CMD() != XHDLError.NO_ERR)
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
            // This family passes the form's Crystal value with the RAM code data, where the other
            // chip classes here pass 0.
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != XHDLError.NO_ERR)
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
   
            // Jumps the bar to the fixed checkpoint 10, whatever count the four increments
            // reached.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            //检查MCU是否已被加密
            if (MainWindow.MainForm1.UploadCheckEncrypt() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            //读取Flash， 并在读取结束之后保存文件
            if (MainWindow.MainForm1.UploadReadProcess() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ConnectFinish();   //退出线程
            return;
          
        }
        /// <summary>
        /// ConnectFinish is called after the body returns, whether the body ended early on an error
        /// or ran to the end.
        /// </summary>
        private void ConnectThread()
        {
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();   //退出线程
        }
        /// <summary>
        /// Programs the chip. Once the RAM code runs, it erases with EraseProcess010, blank-checks,
        /// writes and verifies, then applies protection with the "M020" argument.
        /// </summary>
        private void ConnectThreadBody()
        {
            MainWindow.MainForm1.Encrypted = false;
            DateTime dt1, dt2;
            TimeSpan ts;
            //开始计时
            dt1 = System.DateTime.Now;
            //清空进度条值和失败计数
            MainWindow.MainForm1.ProgressBarvalue = 0;
            // Also clears the failure counter, which the other chip classes here do not touch.
            MainWindow.MainForm1.ProgressBarFail = 0;
            //ISP与MCU建立连接、握手
            if (MainWindow.MainForm1.Connect010And020CMD() != XHDLError.NO_ERR)
            {
                return; //退出线程               
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            //下载soft ram code 到芯片
            if (MainWindow.MainForm1.DownloadRamCodeCMD(RamStart) != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal)  != XHDLError.NO_ERR)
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
            // Sets 10 and then adds one, so the erase step starts at 11.
            MainWindow.MainForm1.ProgressBarvalue = 10;            
            MainWindow.MainForm1.ProgressBarvalue++;
            if(MainWindow.MainForm1.EraseProcess010() != XHDLError.NO_ERR)
            {
                return; //退出线程 
            }
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.BlankCheckProcess() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            // The blank check runs only after a successful erase, so writing never starts on a
            // chip whose erase reported an error.
            MainWindow.MainForm1.ProgressBarvalue = 22;
            if(MainWindow.MainForm1.AutoNumWrite() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 25;
            // The write fills 25 to 70 on the bar, the widest span. AutoNumWrite runs just before
            // it, and AutoNumVerify just before the verify.
            if(MainWindow.MainForm1.WriteProcess("Normal") != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 70;
            if(MainWindow.MainForm1.AutoNumVerify() != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 75;
            if(MainWindow.MainForm1.VerifyProcess("Normal") != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 90;
            // Protection is applied only after verify passes, so a failed write or verify returns
            // before EncryptProcess.
            if(MainWindow.MainForm1.EncryptProcess("M020") != XHDLError.NO_ERR)
            {
                return; //退出线程
            }
            MainWindow.MainForm1.ProgressBarvalue = 100;

            //计时结束
            dt2 = System.DateTime.Now;
            ts = dt2 - dt1;
            // Invariant culture fixes '.' as the separator, so IndexOf finds it. Substring(0, a +
            // 3) keeps two decimals by cutting, not rounding: 12.3456 s formats as "12.346", a is
            // 2, and "12.34" is logged.
            string timetaken = (ts.TotalMilliseconds / 1000).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
            int a = timetaken.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + timetaken.Substring(0, a + 3) + "秒。");

            MainWindow.MainForm1.ConnectFinish();   //退出线程
        }
        #endregion -------------ISP下载函数 END----------  
    }
}

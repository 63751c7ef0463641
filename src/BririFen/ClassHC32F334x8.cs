/*
 * Describes the HC32F334xx8xx target through static parameters and runs its programming sequences.
 * The constructor subscribes the instance to MainWindow.MainForm1's upload and connect events.
 * Each handler acts only when the event's target name equals MCUName, and then runs the work on a
 * new thread. Both sequences call MainForm1 one step at a time, stop at the first nonzero result,
 * and advance ProgressBarvalue between steps. The connect sequence loads and starts RAM code, then
 * erases, blank-checks, writes, verifies and encrypts the chip, and finally logs the elapsed time.
 */
using System;
using System.Globalization;
using System.Threading;

namespace BririFen
{
    class ClassHC32F334x8
    {
        #region 描述参数
        public static string MCUName = "HC32F334xx8xx";
        public static string[] FrequecyList = { "1000000", "500000", "256000", "128000", "115200" };//CPU频率
        public static string StartAddress = "00000000";
        public static uint RamStart   = 0x20000000;
        /// <summary>
        /// This holds the last offset rather than a size: 0x0001FFFF is 131071, one below 128K.
        /// </summary>
        public static uint Ramsize    = 0x0001FFFF;//128K-1
        /// <summary>
        /// Sizes are kept as strings. 4096 bytes per page times 16 pages is 65536 bytes, which is
        /// the 64K in FlashSize.
        /// </summary>
        public static string PageSize = "4096";   //×单页大小:字节
        public static string PageCount = "16"; //页数
        public static string FlashSize = "64K";       //总大小
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc039";
        public static uint WritePacketSize = 256;

        public static uint SecLV = 3;
        /// <summary>
        /// Three levels are configured, matching SecMaxLv 3. Each level's array pairs a numeric
        /// value with the MainWindow flag constant used for that level.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig
        {
            MCUName = "HC32F334xx8xx",
            SecMaxLv = 3,
            SecLv1Cfg = new uint[] { 0x430, MainWindow.ENCRYPTE_LV1_EN },//加密等级1
            ProtctCodeAddr = 0x03002040,
            SecLv2Cfg = new uint[] { 0x434, MainWindow.ENCRYPTE_LV2_EN },//加密等级2
            SecLv3Cfg = new uint[] { 0x420, MainWindow.WRITEPROTECTION_EN }//加密等级3
        };

        /// <summary>
        /// Wiring text shown to the user: VCC and GND go to the serial module, MCU TXD (PA13 or
        /// PB10) goes to module RXD, MCU RXD (PA14 or PB11) goes to module TXD, and MODE is tied to
        /// VCC.
        /// </summary>
        public static string IspConnection = "请确认目标芯片与串口模块的连接：\r\n" +
                                             "MCU.VCC            <--->    串口模块.VCC\r\n" +
                                             "MCU.GND            <--->    串口模块.GND\r\n" +
                                             "MCU.TXD(PA13,PB10) <--->    串口模块.RXD\r\n" +
                                             "MCU.RXD(PA14,PB11) <--->    串口模块.TXD\r\n" +
                                             "MCU.MODE           <--->    MCU.VCC\r\n";

        public static int APNum = 1;
        #endregion

        /// <summary>
        /// Every constructed instance adds its own pair of handlers. The object must therefore
        /// exist before MainForm1 raises upload or connect for this part.
        /// </summary>
        public ClassHC32F334x8()
        {
            MainWindow.MainForm1.OnUpload += new EventHandler<MCUEventArgs>(OnUpload);
            MainWindow.MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }
        public void OnUpload(Object source, MCUEventArgs MCUArgs)
        {
            // All the classes in this document subscribe to the same events, so this name check is
            // what keeps only the matching class responding.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                // The handler returns at once, and the upload runs on the new thread.
                Thread uploadThread = new Thread(UploadThread);
                uploadThread.Start();
            }
        }
        public void OnConnect(Object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                Thread connectThread = new Thread(ConnectThread);
                connectThread.Start();
            }
        }
        private void UploadThread()
        {              
            MainWindow.MainForm1.ProgressBarvalue = 0;

            // Each step returns 0 on success. Any other value ends the upload at that point, and
            // ConnectFinish is then not called from this method.
            if (MainWindow.MainForm1.Connect010And020CMD() != 0) return;

            MainWindow.MainForm1.ProgressBarvalue++;
            // The RAM code is loaded in three ordered steps: announce the load at 0x20000000, send
            // the code data with MainForm1.Crystal, then execute it. Each step runs only if the
            // previous one returned 0.
            if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // After four increments the bar reads 4. It is then set straight to 10 once the RAM
            // code is running.
            MainWindow.MainForm1.ProgressBarvalue = 10;

            // Reading follows only a protection check that returned 0.
            if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) return;
            if (MainWindow.MainForm1.UploadReadProcess() != 0) return;
            MainWindow.MainForm1.ConnectFinish();
        }
        private void ConnectThread()
        {
            // ConnectFinish follows the body on every path, including an early return from a
            // failed step.
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
        }
        private void ConnectThreadBody()
        {
            // Encrypted is cleared first, so a value left from an earlier run does not carry into
            // this one.
            MainWindow.MainForm1.Encrypted = false;
            DateTime start = DateTime.Now;
            MainWindow.MainForm1.ProgressBarvalue = 0;
            MainWindow.MainForm1.ProgressBarFail = 0;


            if (MainWindow.MainForm1.Connect010And020CMD() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue++;
            // This path passes RamStart, while the upload path passes the same 0x20000000 as a
            // literal.
            if (MainWindow.MainForm1.DownloadRamCodeCMD(RamStart) != 0) return;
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
            // From here on the bar jumps to fixed milestones (22, 25, 70, 75, 90, 100) instead of
            // counting.
            MainWindow.MainForm1.ProgressBarvalue = 22;
            if (MainWindow.MainForm1.AutoNumWrite() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 25;
            if (MainWindow.MainForm1.WriteProcess("Normal") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 70;
            if (MainWindow.MainForm1.AutoNumVerify() != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 75;
            if (MainWindow.MainForm1.VerifyProcess("Normal") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 90;
            // Protection is applied last, so it runs only when write and both verify steps have
            // returned 0.
            if (MainWindow.MainForm1.EncryptProcess("M039") != 0) return;
            MainWindow.MainForm1.ProgressBarvalue = 100;
            TimeSpan span = DateTime.Now - start;
            // The five-decimal invariant format always yields a dot. For 3.1234567 s it gives
            // "3.12346"; IndexOf finds the dot at 1, and Substring(0, 3) keeps "3.12".
            string seconds = (span.TotalMilliseconds / 1000).ToString("0.00000", CultureInfo.InvariantCulture);
            int index = seconds.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + seconds.Substring(0, index + 3) + "秒。");
            MainWindow.MainForm1.ConnectFinish();
        }
    }
}

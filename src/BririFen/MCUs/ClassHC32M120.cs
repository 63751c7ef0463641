/*
 * Programs and reads back one part through calls on MainWindow.MainForm1, using the ConnectL012CMD
 * handshake and the "M012" mode string. The constructor subscribes to the form's OnConnect and
 * OnUpload events, and each handler filters on MCUName before starting a new thread. Both
 * sequences first connect, download RAM code with the form's Crystal value, and execute it. Upload
 * then checks encryption and reads the part back. Connect erases, blank-checks, writes, verifies
 * and encrypts. Any nonzero error code ends the chain, and there is no readout-protection or
 * decrypt step here.
 */
using System;
using System.Globalization;
using System.Threading;

namespace BririFen
{
    class ClassHC32M120
    {
        /// <summary>
        /// Compared exactly with the event's TargetMCU.MCUName. Only a match starts a thread.
        /// </summary>
        public static string MCUName = "HC32M120";
        public static string[] FrequecyList = { "1000000" };
        public static string StartAddress = "00000000";
        public static uint Ramstart = 0x20000000;
        public static uint Ramsize = 0x0000;
        public static string PageSize = "512";
        /// <summary>
        /// PageSize times PageCount gives FlashSize: 512 × 64 = 32768 bytes, which is 32K.
        /// </summary>
        public static string PageCount = "64";
        public static string FlashSize = "32K";
        public static int BootloaderBaudrate = 1000000;
        public static string RamCodeBinFile = "m_flash_swd.hc013";

        /// <summary>
        /// 0x200 is 512 bytes, the same as PageSize for this part.
        /// </summary>
        public static uint WritePacketSize = 0x200;
        public static uint SecLV = 0x02;
        /// <summary>
        /// SecMaxLv is 2, and there are matching configuration arrays for level 1 and level 2, each
        /// holding two words.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig
        {
            MCUName = "HC32M120",
            SecMaxLv = 2,
            SecLv1Cfg = new uint[] { 0x000000C8, 0xAF0F0F02 },
            ProtctCodeAddr = 0x000000D0,
            SecLv2Cfg = new uint[] { 0x000000CC, 0xA8808BAE }
        };

        /// <summary>
        /// Wiring prompt listing the half-duplex pins (VCC, GND, TOOL0, NRST) and the full-duplex
        /// pins, which add TXD and RXD.
        /// </summary>
        public static string IspConnection =
            "请确认目标芯片与转接板的连接：\r\n"+
            "半双工：VCC,GND,TOOL0,NRST\r\n" +
            "全双工：VCC,GND,TXD,RXD,TOOL0,NRST\r\n";

        public static int APNum = 1;
        public ClassHC32M120()
        {
            MainWindow.MainForm1.OnUpload += new EventHandler<MCUEventArgs>(OnUpload);
            MainWindow.MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }

        public void OnUpload(Object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                Thread Thread = new Thread(UploadThread);
                Thread.Start();
            }
        }

        public void OnConnect(Object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                // The sequence runs on its own thread, so the event handler returns at once.
                Thread Thread = new Thread(ConnectThread);
                Thread.Start();
            }
        }

        /// <summary>
        /// Same handshake, RAM code download and execute as the connect path. UploadCheckEncrypt
        /// must then return 0 before UploadReadProcess runs. ConnectFinish is reached only if every
        /// step succeeds.
        /// </summary>
        private void UploadThread()
        {
            int ErrorCode;

            MainWindow.MainForm1.ProgressBarvalue = 0;
            ErrorCode = MainWindow.MainForm1.ConnectL012CMD();
            if (ErrorCode != 0)
            {
                return;
            }
                MainWindow.MainForm1.ProgressBarvalue++;

            ErrorCode = MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000);
            if (ErrorCode != 0)
            {
                return;
            }
                MainWindow.MainForm1.ProgressBarvalue++;

            // Unlike the address passed by the other programmers, this call passes the form's
            // Crystal value.
            ErrorCode = MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal);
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
                // Four one-step bumps leave the bar at 4, so it is set to 10 before the encryption
                // check and the read.
                MainWindow.MainForm1.ProgressBarvalue = 10;              
                ErrorCode = MainWindow.MainForm1.UploadCheckEncrypt();
                if (ErrorCode != 0)
                {
                    return;
                }
                ErrorCode = MainWindow.MainForm1.UploadReadProcess();
                if (ErrorCode != 0)
                {
                    return;
                }
            MainWindow.MainForm1.ConnectFinish();
        }
        
        /// <summary>
        /// Calls ConnectFinish after the body returns, whether the body stopped early on an error
        /// code or finished.
        /// </summary>
        private void ConnectThread()
        {
            ConnectThreadBody();
            MainWindow.MainForm1.ConnectFinish();
            return;
        }
        /// <summary>
        /// Fixed order: handshake, RAM code command, data and execute, then erase, blank check,
        /// serial-number write, write, verify and encrypt. No protection read or decrypt happens
        /// first.
        /// </summary>
        private void ConnectThreadBody()
        {
            MainWindow.MainForm1.Encrypted = false;
            int ErrorCode;

            DateTime StartTime, StopTime;
            TimeSpan OperationTime;
            double ConnectTime;
            string TimeInfo;

            StartTime = DateTime.Now;

            MainWindow.MainForm1.ProgressBarvalue = 0;
            ErrorCode = MainWindow.MainForm1.ConnectL012CMD();
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            ErrorCode = MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000);
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            ErrorCode = MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal);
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

            // The bar goes from 4 to 10, then 11 before erase and 12 before the blank check. After
            // that it uses the milestones 22, 25, 75, 90 and 100.
            MainWindow.MainForm1.ProgressBarvalue = 10;
            MainWindow.MainForm1.ProgressBarvalue++;

            ErrorCode = MainWindow.MainForm1.EraseProcess();
            if (ErrorCode != 0)
            {
                return;
            }
            MainWindow.MainForm1.ProgressBarvalue++;

            ErrorCode = MainWindow.MainForm1.BlankCheckProcess();
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 22;
            ErrorCode = MainWindow.MainForm1.AutoNumWrite();
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 25;
            // Write, verify and encrypt all take "M012", and no AutoNumVerify runs before the
            // verify in this sequence.
            ErrorCode = MainWindow.MainForm1.WriteProcess("M012");
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 70;
            MainWindow.MainForm1.ProgressBarvalue = 75;
            ErrorCode = MainWindow.MainForm1.VerifyProcess("M012");
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 90;
            ErrorCode = MainWindow.MainForm1.EncryptProcess("M012");
            if (ErrorCode != 0)
            {
                return;
            }

            MainWindow.MainForm1.ProgressBarvalue = 100;
            StopTime = DateTime.Now;
            OperationTime = StopTime - StartTime;
            ConnectTime = OperationTime.TotalMilliseconds / 1000.0;
            // The invariant format guarantees a '.' separator. For example, 3200 ms gives "3.200",
            // Index is 1, and Substring(0, 4) gives "3.20".
            TimeInfo = ConnectTime.ToString("0.000", CultureInfo.InvariantCulture);
            int Index = TimeInfo.IndexOf(".");
            MainWindow.MainForm1.LogInfo("连接时间" + TimeInfo.Substring(0, Index + 3) + "秒。");

            MainWindow.MainForm1.ConnectFinish();
        }




    }
}

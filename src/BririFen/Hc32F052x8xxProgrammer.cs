/*
 * Drives one chip model through MainWindow.MainForm1 on a worker thread whenever the form's upload
 * or connect event names "HC32F052x8xx". Connect opens the link and reads the protection value
 * with the "027" helpers; when it is nonzero, it clears the protection, waits 500 ms and
 * reconnects. It then loads and runs RAM code at 0x20000000, erases, blank-checks, writes the auto
 * number and image, waits a second, verifies and encrypts. Upload starts at the RAM code download,
 * then checks encryption and reads flash back. A nonzero result from any step returns from the
 * thread at once.
 */
using System;
using System.Threading;

namespace BririFen
{
    class Hc32F052x8xxProgrammer
    {
        public static string MCUName = "HC32F052x8xx";
        public static string[] FrequecyList = { "1000000" };
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        public static uint Ramsize = 0;
        /// <summary>
        /// 512 × 128 = 65536 bytes, the 64K in FlashSize.
        /// </summary>
        public static string PageSize = "512";
        public static string PageCount = "128";
        public static string FlashSize = "64K";
        public static int BootloaderBaudrate = 1000000;
        /// <summary>
        /// The same RAM code file and "027" helper tag serve both this class and
        /// Hc32F052xAxxProgrammer.
        /// </summary>
        public static string RamCodeBinFile = "m_flash_swd.hc027";
        public static uint WritePacketSize = 256;
        public static uint SecLV = 3;

        /// <summary>
        /// No SecurityConfig is given for this model; protection is handled through the "027" calls
        /// in ConnectThreadBody.
        /// </summary>
        public static SecurityConfig securityConfig = null;

        public static string IspConnection =
         "请确认目标芯片与转接板的连接：\r\n" +
         "半双工：VCC,GND,TOOL0,NRST\r\n" +
         "全双工：VCC,GND,TXD,RXD,TOOL0,NRST\r\n";

        public static int APNum = 1;

        /// <summary>
        /// Each instance subscribes again, so a second instance would start a second thread per
        /// matching event.
        /// </summary>
        public Hc32F052x8xxProgrammer()
        {
            MainWindow.MainForm1.OnUpload += OnUpload;
            MainWindow.MainForm1.OnConnect += OnConnect;
        }

        public void OnUpload(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(UploadThread));
                thread.Start();
            }
        }
        public void OnConnect(object source, MCUEventArgs MCUArgs)
        {
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(ConnectThread));
                thread.Start();
            }
        }
        void UploadThread()
        {
            MainWindow.MainForm1.ProgressBarvalue = 0;

            do
            {
                // Progress is counted to 1 without a connect command; the RAM code download is the
                // first command sent.
                MainWindow.MainForm1.ProgressBarvalue++;// 1

                if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 2
                if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 3
                if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 4

                MainWindow.MainForm1.ProgressBarvalue = 10;
                if (MainWindow.MainForm1.UploadCheckEncrypt() != 0) return;
                if (MainWindow.MainForm1.UploadReadProcess() != 0) return;

            } while (false);
            // Reached only when every step returns 0.
            MainWindow.MainForm1.ConnectFinish();
        }
        void ConnectThread()
        {
            ConnectThreadBody();
            // Runs however the body returned; the body already calls ConnectFinish when every step
            // succeeded.
            MainWindow.MainForm1.ConnectFinish();
        }
        void ConnectThreadBody()
        {
            MainWindow.MainForm1.Encrypted = false;
            DateTime dateBegin = System.DateTime.Now;
            MainWindow.MainForm1.ProgressBarvalue = 0;

            do
            {
                if (MainWindow.MainForm1.ConnectCMD() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 1


                // Starts at 0, so a value the helper leaves unchanged means no decrypt; it is
                // tested only when ReadOutProtectionSH returns 0.
                uint protectionValue = 0x0;
                if (MainWindow.MainForm1.ReadOutProtectionSH("027", ref protectionValue) != 0) return;
                if (protectionValue != 0)
                {
                    if (MainWindow.MainForm1.DecryptProcessSH("027") != 0) return;
                    // The pause sits between DecryptProcessSH and the second ConnectCMD, which
                    // re-opens the link; the RAM code download follows only after that reconnect
                    // succeeds.
                    System.Threading.Thread.Sleep(500);
                    if (MainWindow.MainForm1.ConnectCMD() != 0) return;
                }

                if (MainWindow.MainForm1.DownloadRamCodeCMD(0x20000000) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 2
                if (MainWindow.MainForm1.DownloadRamCodeData(MainWindow.MainForm1.Crystal) != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 3
                if (MainWindow.MainForm1.ExecuteCMD() != 0) return;
                MainWindow.MainForm1.ProgressBarvalue++;// 4
                MainWindow.MainForm1.ProgressBarvalue = 10;

                MainWindow.MainForm1.ProgressBarvalue++; // 11
                if (MainWindow.MainForm1.EraseProcess() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue++; // 12
                if (MainWindow.MainForm1.BlankCheckProcess() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 22;
                if (MainWindow.MainForm1.AutoNumWrite() != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 25;
                if (MainWindow.MainForm1.WriteProcess("Normal") != 0) return;
                // Progress jumps from 70 to 75 with no work between them.
                MainWindow.MainForm1.ProgressBarvalue = 70;
                MainWindow.MainForm1.ProgressBarvalue = 75;

                // Verify starts one second after the write finishes, and this delay adds a fixed
                // second to the logged connect time.
                System.Threading.Thread.Sleep(1000);
                if (MainWindow.MainForm1.VerifyProcess("Normal") != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 90;
                if (MainWindow.MainForm1.EncryptProcessSH("027") != 0) return;

                MainWindow.MainForm1.ProgressBarvalue = 100;

                TimeSpan timeSpanCount = System.DateTime.Now - dateBegin;
                // Two decimals survive: 5.1 s formats as "5.100" and is logged as "5.10".
                string TcountSeconds = (timeSpanCount.TotalMilliseconds / 1000).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                int pos = TcountSeconds.IndexOf(".");
                MainWindow.MainForm1.LogInfo("连接时间" + TcountSeconds.Substring(0, pos + 3) + "秒。");

            } while (false);

            MainWindow.MainForm1.ConnectFinish();
        }

    }
}

/*
 * Holds the HC32F448xAxx/HC32A448xAxx programming parameters and security table as static fields,
 * and each instance adds a handler to the main window's connect event. When the event names this
 * MCU, Hc32F448Programmer.ConnectThread runs on a new thread with no arguments, so the call hands
 * over none of these values.
 */
using System;
using System.Threading;
using static BririFen.MainWindow;

namespace BririFen
{
    /// <summary>
    /// HC32F448xAxx/HC32A448xAxx 的编程流程：与 HC32F448xCxx 相同，Flash 为其一半
    /// </summary>
    class ClassHC32F448xAxx
    {
        public static string MCUName = "HC32F448xAxx/HC32A448xAxx";
        public static string[] FrequecyList = new string[] { "1000000", "500000", "256000", "128000", "115200" };
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x1FFF8000;   //32位RAM
        /// <summary>
        /// 0x2F000 bytes from 0x1FFF8000 end at 0x20026FFF.
        /// </summary>
        public static uint Ramsize = 0x2f000;       //RAM大小
        public static string PageSize = "8192";      //扇区大小
        /// <summary>
        /// 8 sectors × 8192 bytes = 65536, which matches the 64K flash size.
        /// </summary>
        public static string PageCount = "8";       //扇区数量
        public static string FlashSize = "64K";     //Flash大小
        public static uint WritePacketSize = 512;
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc032";
        public static uint SecLV = 3;
        /// <summary>
        /// Each SecLvNCfg pairs a number with an enable constant from MainWindow, and SecMaxLv 3
        /// matches SecLV.
        /// </summary>
        public static SecurityConfig securityConfig = new SecurityConfig()      //加密组及相关值
        {
            MCUName = "HC32F448xAxx/HC32A448xAxx",
            SecMaxLv = 3,
            SecLv1Cfg = new uint[] { 0x430, ENCRYPTE_LV1_EN },
            ProtctCodeAddr = 0x03002040,
            SecLv2Cfg = new uint[] { 0x434, ENCRYPTE_LV2_EN },
            SecLv3Cfg = new uint[] { 0x420, WRITEPROTECTION_EN }
        };
        public static string IspConnection = "请确认目标芯片与串口模块的连接：" +
                                             "\r\nMCU.VCC            <--->    串口模块.VCC" +
                                             "\r\nMCU.GND            <--->    串口模块.GND" +
                                             "\r\nMCU.TXD(PA13,PB10) <--->    串口模块.RXD" +
                                             "\r\nMCU.RXD(PA14,PB11) <--->    串口模块.TXD" +
                                             "\r\nMCU.MODE           <--->    MCU.VCC\r\n";
        public static int APNum = 1;

        public ClassHC32F448xAxx()
        {
            // Each new instance adds one more handler.
            MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }

        public void OnConnect(Object source, MCUEventArgs MCUArgs)
        {
            // This is an exact string match with the slash included, so only this entry's full
            // name starts the connect.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                //与 HC32F448xCxx 同一流程
                Thread MyThread = new Thread(new ThreadStart(Hc32F448Programmer.ConnectThread));
                MyThread.Start();
            }
        }
    }
}

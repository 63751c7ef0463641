/*
 * Holds the HC32L031x8 description in static fields and subscribes to the main window's OnConnect
 * event. When the event names this chip, it starts a thread running ClassHC32L12xA.ConnectThread
 * with the code "050" and SecLV.
 */
using System;
using System.Threading;

namespace BririFen
{
    class ClassHC32L031x8
    {
        public static string MCUName = "HC32L031x8";
        public static string[] FrequecyList = { "1000000", "500000", "256000","128000", "115200"};
        public static string StartAddress = "00000000";
        public static uint RamStart = 0x20000000;
        public static uint Ramsize = 0x2000;
        public static string PageSize = "512";
        public static string PageCount = "128";
        public static string FlashSize = "64K";
        public static int BootloaderBaudrate = 115200;
        public static string RamCodeBinFile = "m_flash_swd.hc050";
        public static uint WritePacketSize = 0x80;
        public static uint SecLV = 0x03;

        public static string IspConnection =
            "请确认目标芯片与串口模块的连接：\r\n" +
            "MCU.VCC           <--->    串口模块.VCC\r\n" +
            "MCU.GND           <--->    串口模块.GND\r\n" +
            "MCU.TXD(PA14)     <--->    串口模块.RXD\r\n" +
            "MCU.RXD(PA13)     <--->    串口模块.TXD\r\n" +
            "MCU.BOOT0         <--->    MCU.VCC\r\n";

        /// <summary>
        /// This chip has no SecurityConfig.
        /// </summary>
        public static SecurityConfig securityConfig = null;
        public static int APNum = 1;
        /// <summary>
        /// Every instance adds its own handler, so two instances would start two threads for each
        /// connect event.
        /// </summary>
        public ClassHC32L031x8()
        {
            MainWindow.MainForm1.OnConnect += new EventHandler<MCUEventArgs>(OnConnect);
        }

        public void OnConnect(Object source, MCUEventArgs MCUArgs)
        {
            // This is an exact, case-sensitive comparison with MCUName.
            if (MCUArgs.TargetMCU.MCUName == MCUName)
            {
                //与 HC32L12xA 同一流程，加密代码为 "050"
                Thread Thread = new Thread(() => ClassHC32L12xA.ConnectThread("050", ref SecLV));
                // OnConnect returns at once without waiting for the thread. SecLV is passed by
                // ref, so ConnectThread can change the static field.
                Thread.Start();
            }
        }
    }
}

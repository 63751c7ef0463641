/*
 * Plain data types describing a target chip. MCU holds per-chip settings, several of them as
 * strings (start address, page size and count, flash size), MCUEventArgs carries one MCU to event
 * handlers, SecurityConfig holds per-level configuration word arrays, and XHDLError.NO_ERR is 0.
 */
using System;

namespace BririFen
{
    public class MCU
    {
        public string MCUName;
        public string[] FrequenceList;
        public string StartAddress;
        public uint RamStart;
        public uint RamSize;
        public string PageSize;
        public string PageCount;
        public string FlashSize;
        public int BootloaderBaudrate;
        public string RamCodeBinFile;
        public uint WritePacketSize;
        public uint SecLV;
        public SecurityConfig securityConfig;
        public string IspConnection;
        public int APNum;
    }

    public class MCUEventArgs : EventArgs
    {
        public MCU TargetMCU;
    }

    public class SecurityConfig
    {
        public string MCUName;
        public int SecMaxLv;
        public uint[] SecLv1Cfg;
        public uint ProtctCodeAddr;
        public uint[] SecLv2Cfg;
        public uint[] SecLv3Cfg;
    }

    public static class XHDLError
    {
        public const byte NO_ERR = 0;
    }
}

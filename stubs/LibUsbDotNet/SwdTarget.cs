// 替身：探针 SWD 口上的 HC32 目标芯片（Cortex-M）。它有 SW-DP、一个 MEM-AP、内存（Flash 从地址 0 起，
// 未写过时读 0xFF；其余内存读回写入的值）、Cortex-M 调试寄存器和核心寄存器组，以及探针驱动的 nRESET 线。
// 核心放开运行时，它代替厂商的 RamCode 执行 RamStart+0x14 处命令块里的 Flash 命令。
// 外设寄存器只有三个有芯片的行为，其余外设地址都是读回写入值的普通内存：0xE0042018 写 1 即擦除整片 Flash（强制擦除）；
// 0x4000231C 上电读 0x5A50、0x40002310 上电低字节为 0xFF（未加密的芯片），此后都读回流程写入的值。
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibUsbDotNet.LibUsb
{
    public class SwdTarget
    {
        internal const byte ACK_OK = 1;
        internal const byte ACK_FAULT = 4;
        internal const byte ACK_NONE = 7;

        private const uint DPIDR = 0x2BA01477;
        private const uint AP_IDR = 0x24770011;
        private const uint STICKY_BITS = 0x000000B2;         //STICKYORUN | STICKYCMP | STICKYERR | WDATAERR
        private const uint STICKYERR = 0x00000020;
        private const uint CDBGPWRUPREQ = 1u << 28;
        private const uint CSYSPWRUPREQ = 1u << 30;

        private const uint DHCSR = 0xE000EDF0;
        private const uint DCRSR = 0xE000EDF4;
        private const uint DCRDR = 0xE000EDF8;
        private const uint FlashEnd = 0x1FFF0000;            //此地址以下为 Flash
        private const uint ForceErase = 0xE0042018;

        private const uint EXE_PASS = 0x0D0C0000;
        private const uint EXE_UNSUPPORTED = 0x1BADC0DE;

        private uint mCtrlStat;
        private uint mSelect;
        private uint mRdBuff;
        private uint mCsw;
        private uint mTar;
        private readonly Dictionary<uint, byte> mMemory = new Dictionary<uint, byte>();
        private readonly uint[] mCoreRegs = new uint[128];
        private uint mDhcsrCtrl;
        private bool mHalted;
        private bool mRegReady;

        public SwdTarget()
        {
            WriteWord(0x4000231C, 0x5A50);
            WriteWord(0x40002310, 0xFF);
        }

        /// <summary>nRESET 线的电平（true 为高，芯片未复位）</summary>
        public bool ResetLevel { get; internal set; } = true;

        /// <summary>拔掉芯片：之后的 SWD 请求得不到 ACK</summary>
        public bool Unplugged { get; set; }

        public byte[] ReadMemory(uint address, int length)
        {
            return Enumerable.Range(0, length).Select(i => ReadByte(address + (uint)i)).ToArray();
        }

        /* 一次 SWD 传输：request 的 bit0 为 APnDP，bit1 为 RnW，bit2-3 为 A[3:2] */
        internal byte Access(byte request, ref uint value)
        {
            if (Unplugged) return ACK_NONE;
            bool read = (request & 2) != 0;
            uint a = (uint)(request & 0x0C);
            if ((request & 1) == 0)
            {
                switch (a)
                {
                    case 0x0:
                        if (read) value = DPIDR;
                        else mCtrlStat &= ~(((value & 0x1E) != 0) ? STICKY_BITS : 0);   //ABORT 清除粘滞错误
                        break;
                    case 0x4:
                        // The power-up acks mirror the request bits in the same read, whereas a
                        // real DP raises them only after the power domains respond.
                        if (read) value = mCtrlStat | ((mCtrlStat & CSYSPWRUPREQ) << 1) | ((mCtrlStat & CDBGPWRUPREQ) << 1);
                        else mCtrlStat = (mCtrlStat & STICKY_BITS) | (value & ~STICKY_BITS);
                        break;
                    case 0x8:
                        if (read) value = mRdBuff;
                        else mSelect = value;
                        break;
                    default:
                        if (read) value = mRdBuff;
                        break;
                }
                return ACK_OK;
            }
            if ((mCtrlStat & STICKYERR) != 0) return ACK_FAULT;
            if ((mCtrlStat & CDBGPWRUPREQ) == 0 || (mSelect >> 24) != 0)
            {
                mCtrlStat |= STICKYERR;
                return ACK_FAULT;
            }
            switch ((mSelect & 0xF0) | a)
            {
                case 0x00:
                    if (read) value = mCsw;
                    else mCsw = value;
                    break;
                case 0x04:
                    if (read) value = mTar;
                    else mTar = value;
                    break;
                case 0x0C:
                    DataReadWrite(read, ref value);
                    break;
                case 0xFC:
                    if (read) value = AP_IDR;
                    break;
                default:
                    if (read) value = 0;
                    break;
            }
            // AP reads return their data in the same access here, whereas a real SW-DP posts them
            // and delivers the data on the next AP read or an RDBUFF read.
            if (read) mRdBuff = value;
            return ACK_OK;
        }

        /* DRW：按 CSW 的大小访问 TAR 处的内存，地址自增只在 1KB 内有效 */
        private void DataReadWrite(bool read, ref uint value)
        {
            int size = 1 << (int)(mCsw & 7);
            uint addr = mTar & ~(uint)(size - 1);
            if (read) value = ReadWord(addr & ~3u);
            else if (size == 4) WriteWord(addr, value);
            else
            {
                for (uint i = 0; i < size; i++)
                {
                    mMemory[addr + i] = (byte)(value >> (int)(8 * ((addr + i) & 3)));
                }
            }
            if ((mCsw & 0x30) != 0) mTar = (mTar & ~0x3FFu) | ((mTar + (uint)size) & 0x3FF);
        }

        private byte ReadByte(uint addr)
        {
            byte b;
            if (mMemory.TryGetValue(addr, out b)) return b;
            // Unwritten addresses above flash read 0 with an OK ack, whereas on a real bus an
            // unmapped address answers with an error that sets STICKYERR.
            return (byte)(addr < FlashEnd ? 0xFF : 0);
        }

        private uint ReadWord(uint addr)
        {
            if (addr == DHCSR)
            {
                return mDhcsrCtrl | (mRegReady ? 1u << 16 : 0) | (mHalted ? 1u << 17 : 0);
            }
            return BitConverter.ToUInt32(ReadMemory(addr, 4), 0);
        }

        private void WriteWord(uint addr, uint value)
        {
            if (addr == DHCSR)
            {
                WriteDhcsr(value);
                return;
            }
            // Plain bus writes below FlashEnd change flash bytes directly here, whereas real
            // on-chip flash is programmed only through its controller.
            for (int i = 0; i < 4; i++)
            {
                mMemory[addr + (uint)i] = (byte)(value >> (8 * i));
            }
            if (addr == ForceErase && value == 1) Erase(0, FlashEnd);
            if (addr == DCRSR)
            {
                uint reg = value & 0x7F;
                if ((value & 0x10000) != 0) mCoreRegs[reg] = ReadWord(DCRDR);
                else WriteWord(DCRDR, mCoreRegs[reg]);
                // S_REGRDY is set at once and never cleared, and the transfer runs whether or not
                // the core is halted. On a Cortex-M, a DCRSR write clears S_REGRDY, and
                // core-register transfers need the core in Debug state.
                mRegReady = true;
            }
        }

        /* DHCSR：写入须带 DBGKEY；C_DEBUGEN 与 C_HALT 同时置位则停核，放开时运行 RamCode */
        private void WriteDhcsr(uint value)
        {
            if ((value >> 16) != 0xA05F) return;
            mDhcsrCtrl = value & 0x0F;
            bool halt = (mDhcsrCtrl & 3) == 3;
            if (mHalted && !halt) RunRamCode();
            mHalted = halt;
        }

        /* RamCode 命令块在入口 +0x14：u32Addr、u32Len、RetResult、ValidFlag、CmdId、OpResult，数据缓冲在 +0x30；
           入口处第一个字为页大小 */
        private void RunRamCode()
        {
            uint entry = mCoreRegs[15] & ~1u;
            uint block = entry + 0x14;
            if (ReadWord(block + 0x0C) != 1) return;
            uint addr = ReadWord(block);
            uint len = ReadWord(block + 0x04);
            uint buffer = entry + 0x30;
            uint result = EXE_PASS;
            switch (ReadWord(block + 0x10))
            {
                case 0:                                                     //PageErase
                    uint pageSize = ReadWord(entry);
                    Erase(addr / pageSize * pageSize, pageSize);
                    break;
                case 1:                                                     //ChipErase
                    Erase(0, FlashEnd);
                    break;
                case 2:                                                     //BlankCheck
                    uint blank = 1;
                    for (uint i = 0; i < len && blank == 1; i++)
                    {
                        if (ReadByte(addr + i) != 0xFF)
                        {
                            blank = 0;
                            WriteWord(block, addr + i);
                        }
                    }
                    WriteWord(block + 0x08, blank);
                    break;
                case 4:                                                     //Write
                case 5:                                                     //WriteDisorder
                    Copy(buffer, addr, len);
                    break;
                case 6:                                                     //CheckSum
                    uint sum = 0;
                    for (uint i = 0; i < len; i++) sum += ReadByte(addr + i);
                    WriteWord(block + 0x08, sum & 0xFFFF);
                    break;
                case 8:                                                     //EncryCheck
                    WriteWord(block + 0x08, 0);
                    break;
                case 9:                                                     //Read
                    Copy(addr, buffer, len);
                    break;
                case 3:                                                     //ClearCheckSum
                case 7:                                                     //EncrySet
                    break;
                default:
                    result = EXE_UNSUPPORTED;
                    break;
            }
            WriteWord(block + 0x14, result);
            WriteWord(block + 0x0C, 0);
        }

        private void Erase(uint start, uint length)
        {
            foreach (uint a in mMemory.Keys.Where(k => k >= start && k - start < length).ToList())
            {
                mMemory.Remove(a);
            }
        }

        private void Copy(uint from, uint to, uint length)
        {
            byte[] data = ReadMemory(from, (int)length);
            for (uint i = 0; i < length; i++) mMemory[to + i] = data[i];
        }
    }
}

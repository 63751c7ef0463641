/*
 * Layers target access on Adi_v5_swd. dap_dp_connect brings the SW-DP up, memory reads and writes
 * go through the MEM-AP registers CSW, TAR and DRW, and Cortex-M halt, resume and core-register
 * access are memory accesses to DHCSR, DCRSR and DCRDR. Each method returns 0 on success and
 * ERROR_FAIL (-4) at the first failed step; cortex_m_ishalt can also return 1. CSW is rewritten
 * before every access rather than cached, and polls stop after POLL_RETRY reads with no delay
 * between them.
 */
using System;

namespace BririFen
{
    public class ClassArmAdiv5
    {//ARM ADIv5：连接 SW-DP，经 MEM-AP 读写目标内存，经 Cortex-M 调试寄存器控制内核
        public const uint NVIC_ISER_ADR = 0xE000E100;
        public const uint NVIC_ICER_ADR = 0xE000E180;
        public const uint NVIC_ISPR_ADR = 0xE000E200;
        public const uint NVIC_ICPR_ADR = 0xE000E280;
        public const uint CSW_AHB_DEFAULT = 0xA2000000;     //DbgSwEnable | MasterType(调试) | HPROT1

        private const uint MEM_AP_REG_CSW = 0x00;
        private const uint MEM_AP_REG_TAR = 0x04;
        private const uint MEM_AP_REG_DRW = 0x0C;
        private const uint CSW_8BIT = 0x00;
        private const uint CSW_32BIT = 0x02;
        private const uint CSW_ADDRINC_SINGLE = 0x10;

        private const uint CDBGPWRUPREQ = 1u << 28;
        private const uint CDBGPWRUPACK = 1u << 29;
        private const uint CSYSPWRUPREQ = 1u << 30;
        private const uint CSYSPWRUPACK = 1u << 31;

        private const uint DCB_DHCSR = 0xE000EDF0;
        private const uint DCB_DCRSR = 0xE000EDF4;
        private const uint DCB_DCRDR = 0xE000EDF8;
        private const uint DBGKEY = 0xA05F0000;
        private const uint C_DEBUGEN = 1u << 0;
        private const uint C_HALT = 1u << 1;
        private const uint S_REGRDY = 1u << 16;
        private const uint S_HALT = 1u << 17;
        private const uint DCRSR_WnR = 1u << 16;

        private const int ERROR_FAIL = -4;
        private const int POLL_RETRY = 100;

        private Adi_v5_swd mSwd;

        public ClassArmAdiv5(Adi_v5_swd swd)
        {
            mSwd = swd;
        }

        /* 连接 SW-DP：切换到 SWD，读 DPIDR，清粘滞错误，请求调试域和系统域上电并等待应答 */
        public int dap_dp_connect(Adiv5_dap dap)
        {
            uint value = 0;
            // Forces the first AP access after connecting to write SELECT.
            dap.select = uint.MaxValue;
            if (mSwd.swd_switch_seq() != 0) return ERROR_FAIL;
            // ADIv5 expects a DPIDR read as the first transaction after a line reset; the ID value
            // is discarded.
            if (mSwd.swd_read_dp(dap, Adi_v5_swd.DP_DPIDR, ref value) != 0) return ERROR_FAIL;
            if (mSwd.swd_write_dp(dap, Adi_v5_swd.DP_ABORT, Adi_v5_swd.STICKY_CLR) != 0) return ERROR_FAIL;
            dap.dp_ctrl_stat = CDBGPWRUPREQ | CSYSPWRUPREQ;
            if (mSwd.swd_write_dp(dap, Adi_v5_swd.DP_CTRL_STAT, dap.dp_ctrl_stat) != 0) return ERROR_FAIL;
            // With ignore_syspwrupack only CDBGPWRUPACK (bit 29) is needed; otherwise both acks
            // (mask 0xA0000000) must appear in the same read.
            uint ack = dap.ignore_syspwrupack ? CDBGPWRUPACK : CDBGPWRUPACK | CSYSPWRUPACK;
            for (int retry = 0; retry < POLL_RETRY; retry++)
            {
                if (mSwd.swd_read_dp(dap, Adi_v5_swd.DP_CTRL_STAT, ref value) != 0) return ERROR_FAIL;
                if ((value & ack) == ack) return 0;
            }
            return ERROR_FAIL;
        }

        public int mem_ap_setup_csw(ref adiv5_ap ap, uint csw)
        {
            // For example, CSW_32BIT with a csw_default of CSW_AHB_DEFAULT writes 0xA2000002.
            return mSwd.swd_write_ap(ap, MEM_AP_REG_CSW, csw | ap.csw_default);
        }

        public int ReadTargetMemoryData(adiv5_ap ap, ref uint value, uint addr)
        {
            // Each single word costs three AP transfers (CSW, TAR, DRW), with AddrInc left at 0.
            if (mem_ap_setup_csw(ref ap, CSW_32BIT) != 0) return ERROR_FAIL;
            if (mSwd.swd_write_ap(ap, MEM_AP_REG_TAR, addr) != 0) return ERROR_FAIL;
            return mSwd.swd_read_ap(ap, MEM_AP_REG_DRW, ref value);
        }

        public int WriteTargetMemoeyData(adiv5_ap ap, uint addr, uint value)
        {
            if (mem_ap_setup_csw(ref ap, CSW_32BIT) != 0) return ERROR_FAIL;
            if (mSwd.swd_write_ap(ap, MEM_AP_REG_TAR, addr) != 0) return ERROR_FAIL;
            return mSwd.swd_write_ap(ap, MEM_AP_REG_DRW, value);
        }

        public int WriteTargetMemoeyDataSeq(adiv5_ap ap, uint[] addrs, uint[] values)
        {
            // Pairs addrs[i] with values[i], so values must be at least as long as addrs. It stops
            // at the first failure and leaves earlier writes in place; empty arrays give 0.
            for (int i = 0; i < addrs.Length; i++)
            {
                if (WriteTargetMemoeyData(ap, addrs[i], values[i]) != 0) return ERROR_FAIL;
            }
            return 0;
        }

        public int ReadTargetMemoeyInc(adiv5_ap ap, uint addr, byte[] buffer, uint len)
        {
            return mem_ap_transfer(ap, addr, buffer, len, false);
        }

        public int WriteTargetMemoeyInc(adiv5_ap ap, uint addr, byte[] buffer, uint len)
        {
            return mem_ap_transfer(ap, addr, buffer, len, true);
        }

        /* 任意地址与长度：对齐部分按字，首尾不对齐部分按字节；TAR 自增只在 tar_autoincr_block 内有效，跨界重写 TAR */
        private int mem_ap_transfer(adiv5_ap ap, uint addr, byte[] buffer, uint len, bool write)
        {
            uint block = ap.tar_autoincr_block != 0 ? ap.tar_autoincr_block : 1024;
            uint done = 0;
            while (done < len)
            {
                uint address = addr + done;
                // Word mode needs a 4-aligned address and at least 4 bytes left. Otherwise the
                // chunk stops at the next word boundary.
                bool word = (address & 3) == 0 && len - done >= 4;
                // With block 1024, addr 0x1FE and len 9, the loop does 2 byte accesses (capped by
                // 4 - 2), then 1 word at 0x200, then 3 bytes at 0x204 because only 3 bytes remain.
                // With addr 0x3F8 and len 16, the first chunk stops after 2 words at the 1KB edge
                // and TAR is rewritten at 0x400.
                uint n = Math.Min(len - done, block - address % block);
                n = word ? n & ~3u : Math.Min(n, 4 - (address & 3));
                int count = (int)(word ? n / 4 : n);
                uint[] data = new uint[count];
                for (int i = 0; write && i < count; i++)
                {
                    // A byte is placed on the bus lane given by its address bits 1:0; for example,
                    // address 0x1FF shifts it into bits 31:24.
                    data[i] = word ? BitConverter.ToUInt32(buffer, (int)done + 4 * i) : (uint)buffer[done + i] << (int)(8 * ((address + i) & 3));
                }
                // CSW is rewritten for each chunk because the size alternates between 8 and 32
                // bits. Single increment lets one TAR write cover the whole chunk.
                if (mem_ap_setup_csw(ref ap, (word ? CSW_32BIT : CSW_8BIT) | CSW_ADDRINC_SINGLE) != 0) return ERROR_FAIL;
                if (mSwd.swd_write_ap(ap, MEM_AP_REG_TAR, address) != 0) return ERROR_FAIL;
                if (mSwd.swd_ap_transfer(ap, MEM_AP_REG_DRW, !write, data, 0, count) != 0) return ERROR_FAIL;
                // Reads unpack in reverse: words are copied back as 4 bytes, and bytes are shifted
                // down from their lane.
                for (int i = 0; !write && i < count; i++)
                {
                    if (word) BitConverter.GetBytes(data[i]).CopyTo(buffer, (int)done + 4 * i);
                    else buffer[done + i] = (byte)(data[i] >> (int)(8 * ((address + i) & 3)));
                }
                done += n;
            }
            return 0;
        }

        /* 轮询 DHCSR 直到 mask 中的状态位置位 */
        private int cortex_m_wait(adiv5_ap ap, uint mask)
        {
            uint dhcsr = 0;
            for (int retry = 0; retry < POLL_RETRY; retry++)
            {
                if (ReadTargetMemoryData(ap, ref dhcsr, DCB_DHCSR) != 0) return ERROR_FAIL;
                // Succeeds as soon as any bit of mask is set; both callers pass a single bit.
                if ((dhcsr & mask) != 0) return 0;
            }
            return ERROR_FAIL;
        }

        public int cortex_m_halt(adiv5_ap ap)
        {
            // DHCSR ignores writes without the key in bits 31:16, and C_HALT acts only together
            // with C_DEBUGEN.
            if (WriteTargetMemoeyData(ap, DCB_DHCSR, DBGKEY | C_DEBUGEN | C_HALT) != 0) return ERROR_FAIL;
            return cortex_m_wait(ap, S_HALT);
        }

        public int cortex_m_ishalt(adiv5_ap ap)
        {
            uint dhcsr = 0;
            if (ReadTargetMemoryData(ap, ref dhcsr, DCB_DHCSR) != 0) return ERROR_FAIL;
            // The sense is inverted: 0 means halted, 1 means running, and ERROR_FAIL means the
            // read failed.
            return (dhcsr & S_HALT) != 0 ? 0 : 1;
        }

        public int cortex_m_release(adiv5_ap ap)
        {
            // Clearing C_HALT while keeping C_DEBUGEN lets the core run with debug still enabled.
            return WriteTargetMemoeyData(ap, DCB_DHCSR, DBGKEY | C_DEBUGEN);
        }

        public int cortex_m_load_core_reg_u32(adiv5_ap ap, uint regnum, ref uint value)
        {
            // With WnR clear this requests a copy of regnum into DCRDR, which is read only after
            // S_REGRDY is seen.
            if (WriteTargetMemoeyData(ap, DCB_DCRSR, regnum) != 0) return ERROR_FAIL;
            if (cortex_m_wait(ap, S_REGRDY) != 0) return ERROR_FAIL;
            return ReadTargetMemoryData(ap, ref value, DCB_DCRDR);
        }

        public int cortex_m_store_core_reg_u32(adiv5_ap ap, uint regnum, uint value)
        {
            // DCRDR must be loaded first, because the DCRSR write with WnR starts the transfer
            // from it.
            if (WriteTargetMemoeyData(ap, DCB_DCRDR, value) != 0) return ERROR_FAIL;
            if (WriteTargetMemoeyData(ap, DCB_DCRSR, regnum | DCRSR_WnR) != 0) return ERROR_FAIL;
            return cortex_m_wait(ap, S_REGRDY);
        }
    }
}

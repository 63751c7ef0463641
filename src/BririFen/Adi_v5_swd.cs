/*
 * Builds SWD request bytes and performs DP and AP register accesses through CMSISDap, mapping any
 * nonzero probe result to ERROR_FAIL (-4). AP accesses write DP SELECT only when the wanted value
 * differs from dap.select. After any failure dap.select becomes uint.MaxValue, so the next AP
 * access rewrites SELECT, and a FAULT ack is followed by an ABORT write that clears the sticky
 * flags.
 */
namespace BririFen
{
    public class Dap
    {
    }

    public class Core
    {
    }

    public struct adiv5_ap
    {
        public Adiv5_dap dap;
        public byte ap_num;
        public uint memaccess_tck;
        /// <summary>
        /// A value of 0 makes ClassArmAdiv5 use 1024-byte windows for TAR auto-increment.
        /// </summary>
        public uint tar_autoincr_block;
        public uint csw_default;
        public bool packed_transfers;
    }

    public enum reset_types
    {
        RESET_HAS_TRST,
        RESET_CNCT_UNDER_SRST,
        RESET_CNCT_RELEASE_SRST,
    }

    public class Adi_v5_swd
    {//SWD 传输层：DP/AP 寄存器读写，SELECT 缓存和最近一次 ACK 记在 Adiv5_dap 中
        public const uint DP_DPIDR = 0x0;
        /// <summary>
        /// Shares address 0 with DP_DPIDR: ADIv5 routes reads there to DPIDR and writes to ABORT.
        /// </summary>
        public const uint DP_ABORT = 0x0;
        public const uint DP_CTRL_STAT = 0x4;
        public const uint DP_SELECT = 0x8;
        public const uint STICKY_CLR = 0x1E;                //STKCMPCLR | STKERRCLR | WDERRCLR | ORUNERRCLR
        private const byte SWD_CMD_APnDP = 0x01;
        private const byte SWD_ACK_FAULT = 0x04;
        private const int ERROR_FAIL = -4;

        private CMSISDap mDAP;

        public Adi_v5_swd(Dap dap, Core core, CMSISDap cmsisDap)
        {
            mDAP = cmsisDap;
        }

        /* 线复位(>50个1)、JTAG 切换到 SWD(0xE79E)、再线复位、空闲 */
        public int swd_switch_seq()
        {
            byte[] seq = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x9E, 0xE7,
                           0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };
            // 17 bytes give a count of 136 bits.
            return mDAP.cmsis_dap_swj_sequence((byte)(seq.Length * 8), seq);
        }

        private static byte swd_cmd(bool ap, bool read, uint reg)
        {
            // Only address bits 3:2 go into the request, and bank bits 7:4 travel in SELECT, so AP
            // registers 0x0C and 0xFC use the same request address bits.
            return (byte)((ap ? SWD_CMD_APnDP : 0) | (read ? CMSISDap.SWD_CMD_RnW : 0) | (byte)(reg & 0x0C));
        }

        /* 传输失败时 SELECT 缓存作废；FAULT 则清除粘滞错误，后面的访问才能继续 */
        private int swd_check(Adiv5_dap dap, int retval)
        {
            if (retval == 0) return 0;
            dap.select = uint.MaxValue;
            if ((dap.ack & 7) == SWD_ACK_FAULT)
            {
                byte ack = 0;
                // A local ack keeps dap.ack holding the FAULT; the result of the ABORT write is
                // not checked.
                mDAP.cmsis_dap_swd_transfer(new[] { swd_cmd(false, false, DP_ABORT) }, new[] { STICKY_CLR }, 1, ref ack);
            }
            return ERROR_FAIL;
        }

        public int swd_read_dp(Adiv5_dap dap, uint reg, ref uint value)
        {
            uint[] data = { 0 };
            if (swd_check(dap, mDAP.cmsis_dap_swd_transfer(new[] { swd_cmd(false, true, reg) }, data, 1, ref dap.ack)) != 0) return ERROR_FAIL;
            // value is assigned only on success and is left as it was on failure.
            value = data[0];
            return 0;
        }

        public int swd_write_dp(Adiv5_dap dap, uint reg, uint value)
        {
            return swd_check(dap, mDAP.cmsis_dap_swd_transfer(new[] { swd_cmd(false, false, reg) }, new[] { value }, 1, ref dap.ack));
        }

        /* 对 AP 的同一个寄存器连续读写 count 个字：读的结果放回 data */
        public int swd_ap_transfer(adiv5_ap ap, uint reg, bool read, uint[] data, int offset, int count)
        {
            Adiv5_dap dap = ap.dap;
            // For example, AP 1 register 0xFC gives 0x010000F0 and AP 0 DRW gives 0, so
            // alternating between those two registers rewrites SELECT every time.
            uint select = ((uint)ap.ap_num << 24) | (reg & 0xF0);
            if (dap.select != select)
            {
                if (swd_write_dp(dap, DP_SELECT, select) != 0) return ERROR_FAIL;
                dap.select = select;
                dap.apsel = ap.ap_num;
            }
            return swd_check(dap, mDAP.cmsis_dap_swd_transfer_block(swd_cmd(true, read, reg), data, offset, count, ref dap.ack));
        }

        public int swd_read_ap(adiv5_ap ap, uint reg, ref uint value)
        {
            uint[] data = { 0 };
            if (swd_ap_transfer(ap, reg, true, data, 0, 1) != 0) return ERROR_FAIL;
            value = data[0];
            return 0;
        }

        public int swd_write_ap(adiv5_ap ap, uint reg, uint value)
        {
            return swd_ap_transfer(ap, reg, false, new[] { value }, 0, 1);
        }
    }
}

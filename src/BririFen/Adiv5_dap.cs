/*
 * Holds debug-port session state in public fields: a command journal and pool with its size, a
 * control/status value, a select cache, the last acknowledgement and read pointer, and behaviour
 * flags. The constructor sets only the AP array.
 */
using System;

namespace BririFen
{
    public class Adiv5_dap
    {
        public const int DP_APSEL_MAX = 255;

        public ListHead cmd_journal;
        public ListHead cmd_pool;
        public int cmd_pool_size;

        /** Control value for DP CTRL/STAT special care handling */
        public uint dp_ctrl_stat;

        public adiv5_ap[] ap;

        public uint apsel;
        /* DP select cache */
        public uint select;
        public byte ack;
        public IntPtr last_read;
        public bool ti_be_32_quirks;

        public bool stlink_flush_ap_write;

        public bool do_reconnect;
        public bool ignore_syspwrupack;

        static Adiv5_dap s_default;

        public Adiv5_dap(adiv5_ap[] optAp)
        {
            this.ap = optAp;
        }
    }
}

/*
 * Runs CMSIS-DAP commands over the USB backend through one packet buffer held by ClassCmsisDap, so
 * only one command is in flight and each reply overwrites the last. Cmsis_dap_init has to run
 * first: it allocates that buffer, resizes it from the probe's reported packet size, then connects
 * in SWD mode and sets the clock and transfer options. After that the transfer methods pack DP/AP
 * requests into the same buffer and unpack the replies, and cmsis_dap_quit disconnects and closes
 * the link.
 */
using System;
using LibUsbDotNet.LibUsb;

namespace BririFen
{
    public struct cmsis_dap_backend_data
    {
        public UsbContext usb_ctx;
        public IntPtr dev_handle;
        public uint ep_out;
        public uint ep_in;
        public int inter;
    }

    public class CMSISDap
    {//CMSIS-DAP 命令层：命令从 packet_buffer[1] 写出，应答读入 packet_buffer[0]
        public static ushort VendorId = 0x0D28;
        public static ushort ProductId = 0x0204;

        private const byte CMD_DAP_INFO = 0x00;
        private const byte CMD_DAP_CONNECT = 0x02;
        private const byte CMD_DAP_DISCONNECT = 0x03;
        private const byte CMD_DAP_TFER_CONFIGURE = 0x04;
        private const byte CMD_DAP_TFER = 0x05;
        private const byte CMD_DAP_TFER_BLOCK = 0x06;
        private const byte CMD_DAP_SWJ_PINS = 0x10;
        private const byte CMD_DAP_SWJ_CLOCK = 0x11;
        private const byte CMD_DAP_SWJ_SEQ = 0x12;
        private const byte CMD_DAP_SWD_CONFIGURE = 0x13;

        private const byte INFO_ID_CAPS = 0xF0;
        private const byte INFO_ID_PKT_CNT = 0xFE;
        private const byte INFO_ID_PKT_SZ = 0xFF;
        private const byte DAP_OK = 0x00;
        private const byte DAP_MODE_SWD = 1;
        private const byte SWJ_PIN_SRST = 0x80;
        public const byte DAP_TRANSFER_OK = 0x01;
        public const byte SWD_CMD_RnW = 0x02;
        private const int USB_TIMEOUT = 1000;
        /// <summary>
        /// Every failure path in this class returns this value; success is 0.
        /// </summary>
        private const int ERROR_FAIL = -4;

        private ClassCmsisDap mDap;
        private CMSISDapBackend mBackend;

        public CMSISDap(IUsbDevice Device, ClassCmsisDap dap, CMSISDapBackend backend)
        {
            mDap = dap;
            mBackend = backend;
        }

        /// <summary>
        /// The command ID is saved first because the read overwrites the buffer. This fails on a
        /// short write, on a reply under 2 bytes, or on a reply whose first byte is not that ID.
        /// </summary>
        private int cmsis_dap_xfer(int txlen)
        {
            byte cmd = mDap.packet_buffer[1];
            if (mBackend.cmsis_dap_usb_write(mDap, txlen, USB_TIMEOUT) != txlen) return ERROR_FAIL;
            if (mBackend.cmsis_dap_usb_read(mDap, USB_TIMEOUT) < 2) return ERROR_FAIL;
            return mDap.packet_buffer[0] == cmd ? 0 : ERROR_FAIL;
        }

        private int cmsis_dap_cmd(params byte[] command)
        {
            Array.Copy(command, 0, mDap.packet_buffer, 1, command.Length);
            return cmsis_dap_xfer(command.Length);
        }

        private int cmsis_dap_cmd_status(params byte[] command)
        {
            if (cmsis_dap_cmd(command) != 0 || mDap.packet_buffer[1] != DAP_OK) return ERROR_FAIL;
            return 0;
        }

        /// <summary>
        /// Reply byte 1 is the info length: 0 fails, 1 returns byte 2, and anything else reads
        /// bytes 2–3 as a 16-bit value, so length 2 with bytes 40 00 gives 64 on a little-endian
        /// host.
        /// </summary>
        private int cmsis_dap_info(byte id, ref uint value)
        {
            if (cmsis_dap_cmd(CMD_DAP_INFO, id) != 0 || mDap.packet_buffer[1] == 0) return ERROR_FAIL;
            value = mDap.packet_buffer[1] == 1 ? mDap.packet_buffer[2] : BitConverter.ToUInt16(mDap.packet_buffer, 2);
            return 0;
        }

        public int Cmsis_dap_init()
        {
            uint value = 0;
            mDap.packet_buffer = new byte[mDap.packet_size];
            if (cmsis_dap_info(INFO_ID_PKT_SZ, ref value) != 0) return ERROR_FAIL;
            // The reported size does not count the extra byte ahead of index 1, so a report of 64
            // gives packet_size 65; the buffer is rebuilt only when the sizes differ.
            if (value + 1 != mDap.packet_size)
            {
                mDap.packet_size = (ushort)(value + 1);
                mDap.packet_buffer = new byte[mDap.packet_size];
            }
            if (cmsis_dap_info(INFO_ID_PKT_CNT, ref value) != 0) return ERROR_FAIL;
            mDap.packet_count = value;
            if (cmsis_dap_info(INFO_ID_CAPS, ref value) != 0) return ERROR_FAIL;
            mDap.caps = (byte)value;

            if (cmsis_dap_cmd(CMD_DAP_CONNECT, DAP_MODE_SWD) != 0 || mDap.packet_buffer[1] != DAP_MODE_SWD) return ERROR_FAIL;
            mDap.mode = DAP_MODE_SWD;
            // speed_hz is split into four bytes in host order, so 1000000 (0x000F4240) becomes 40
            // 42 0F 00 on a little-endian host.
            byte[] clock = BitConverter.GetBytes(mDap.speed_hz);               //DAP_SWJ_Clock 以 Hz 为单位
            if (cmsis_dap_cmd_status(CMD_DAP_SWJ_CLOCK, clock[0], clock[1], clock[2], clock[3]) != 0) return ERROR_FAIL;
            /* 空闲周期 0，WAIT 重试 64 次，匹配重试 0 次 */
            if (cmsis_dap_cmd_status(CMD_DAP_TFER_CONFIGURE, 0, 64, 0, 0, 0) != 0) return ERROR_FAIL;
            /* 转向周期 1，无数据相位 */
            if (cmsis_dap_cmd_status(CMD_DAP_SWD_CONFIGURE, 0) != 0) return ERROR_FAIL;
            return 0;
        }

        /// <summary>
        /// The USB link is closed even when the disconnect command fails, and that result is still
        /// returned.
        /// </summary>
        public int cmsis_dap_quit(IUsbDevice Device)
        {
            int retval = cmsis_dap_cmd_status(CMD_DAP_DISCONNECT);
            mBackend.cmsis_dap_usb_close(Device, mDap);
            return retval;
        }

        /* level 为 nRESET 的电平：false 使芯片保持复位，true 放开 */
        public int cmsis_dap_sreset_output(bool level)
        {
            // The mask byte selects only SRST, so other pins keep their state, and the four zero
            // bytes are the pin wait time; cmsis_dap_cmd checks only the echoed command ID.
            byte pins = level ? SWJ_PIN_SRST : (byte)0;
            return cmsis_dap_cmd(CMD_DAP_SWJ_PINS, pins, SWJ_PIN_SRST, 0, 0, 0, 0);
        }

        /* SWJ 序列：bit_count 位，低位先发 */
        public int cmsis_dap_swj_sequence(byte bit_count, byte[] sequence)
        {
            // The byte count rounds up, so 10 bits need (10+7)/8 = 2 data bytes; sequence must
            // hold at least that many bytes or Array.Copy throws.
            byte[] command = new byte[2 + (bit_count + 7) / 8];
            command[0] = CMD_DAP_SWJ_SEQ;
            command[1] = bit_count;
            Array.Copy(sequence, 0, command, 2, command.Length - 2);
            return cmsis_dap_cmd_status(command);
        }

        /* DAP_Transfer：一包里的若干个 DP/AP 请求，写请求取 data[i]，读请求把结果放回 data[i] */
        public int cmsis_dap_swd_transfer(byte[] requests, uint[] data, int count, ref byte ack)
        {
            byte[] buf = mDap.packet_buffer;
            int idx = 1;
            buf[idx++] = CMD_DAP_TFER;
            buf[idx++] = 0;                                                     //DAP 索引
            // count is sent as a single byte, so it must stay below 256, and all requests must fit
            // in one packet.
            buf[idx++] = (byte)count;
            for (int i = 0; i < count; i++)
            {
                buf[idx++] = requests[i];
                if ((requests[i] & SWD_CMD_RnW) == 0)
                {
                    BitConverter.GetBytes(data[i]).CopyTo(buf, idx);
                    idx += 4;
                }
            }
            // idx - 1 is the byte count from index 1, so one write plus one read is 3 header bytes
            // + 5 + 1 = 9.
            if (cmsis_dap_xfer(idx - 1) != 0) return ERROR_FAIL;
            // Reply byte 1 holds the transfers done, byte 2 the last ACK, and read values start at
            // byte 3. ack is set before the check so that a caller sees a WAIT or FAULT ACK on
            // failure.
            ack = buf[2];
            if (buf[1] != count || ack != DAP_TRANSFER_OK) return ERROR_FAIL;
            int pos = 3;
            for (int i = 0; i < count; i++)
            {
                if ((requests[i] & SWD_CMD_RnW) != 0)
                {
                    data[i] = BitConverter.ToUInt32(buf, pos);
                    pos += 4;
                }
            }
            return 0;
        }

        /* DAP_TransferBlock：对同一个寄存器连续读写 count 个字，按包大小分段 */
        public int cmsis_dap_swd_transfer_block(byte request, uint[] data, int offset, int count, ref byte ack)
        {
            byte[] buf = mDap.packet_buffer;
            bool read = (request & SWD_CMD_RnW) != 0;
            // This is the payload room left after the header, so packet_size 65 allows (65-6)/4 =
            // 14 words per write chunk and (65-5)/4 = 15 words per read chunk.
            int maxWords = (mDap.packet_size - (read ? 5 : 6)) / 4;
            while (count > 0)
            {
                int words = Math.Min(count, maxWords);
                int idx = 1;
                buf[idx++] = CMD_DAP_TFER_BLOCK;
                buf[idx++] = 0;
                buf[idx++] = (byte)words;
                buf[idx++] = (byte)(words >> 8);
                buf[idx++] = request;
                for (int i = 0; !read && i < words; i++)
                {
                    BitConverter.GetBytes(data[offset + i]).CopyTo(buf, idx);
                    idx += 4;
                }
                if (cmsis_dap_xfer(idx - 1) != 0) return ERROR_FAIL;
                // Reply bytes 1–2 hold the words done, byte 3 the ACK, and read words start at
                // byte 4.
                ack = buf[3];
                if (BitConverter.ToUInt16(buf, 1) != words || ack != DAP_TRANSFER_OK) return ERROR_FAIL;
                for (int i = 0; read && i < words; i++)
                {
                    data[offset + i] = BitConverter.ToUInt32(buf, 4 + 4 * i);
                }
                // Chunks already sent stay done if a later one fails. With count 0 nothing is
                // sent, 0 is returned and ack is left untouched.
                offset += words;
                count -= words;
            }
            return 0;
        }
    }
}

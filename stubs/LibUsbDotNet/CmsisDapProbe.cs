// 替身：CMSIS-DAP v2 探针的固件。它解析主机从批量 OUT 端点发来的命令，按请求和目标芯片的状态算出应答，
// 主机再从批量 IN 端点读走。只实现 BririFen 发的命令。
using System;

namespace LibUsbDotNet.LibUsb
{
    internal class CmsisDapProbe
    {
        private const byte DAP_OK = 0x00;
        private const byte DAP_ERROR = 0xFF;
        private const byte PORT_SWD = 1;
        private const byte PIN_nRESET = 0x80;

        private readonly int mPacketSize;
        private byte[] mResponse;
        private bool mConnected;

        internal readonly SwdTarget Target = new SwdTarget();

        internal CmsisDapProbe(int packetSize)
        {
            mPacketSize = packetSize;
        }

        internal int WriteCommand(byte[] buffer, int offset, int count)
        {
            if (count < 1 || count > mPacketSize) return 0;
            byte[] cmd = new byte[count];
            Array.Copy(buffer, offset, cmd, 0, count);
            mResponse = Execute(cmd);
            return count;
        }

        internal int ReadResponse(byte[] buffer, int offset, int count)
        {
            if (mResponse == null) return 0;
            int len = Math.Min(count, mResponse.Length);
            Array.Copy(mResponse, 0, buffer, offset, len);
            mResponse = null;
            return len;
        }

        private byte[] Execute(byte[] cmd)
        {
            switch (cmd[0])
            {
                case 0x00: return DapInfo(cmd[1]);
                case 0x02:                                                  //DAP_Connect
                    mConnected = cmd[1] == 0 || cmd[1] == PORT_SWD;
                    return new byte[] { cmd[0], mConnected ? PORT_SWD : (byte)0 };
                case 0x03:                                                  //DAP_Disconnect
                    mConnected = false;
                    return new byte[] { cmd[0], DAP_OK };
                case 0x04:                                                  //DAP_TransferConfigure
                case 0x11:                                                  //DAP_SWJ_Clock
                case 0x13:                                                  //DAP_SWD_Configure
                    // These commands ignore their parameters and only answer DAP_OK, whereas a
                    // real probe applies the transfer, clock and SWD settings they carry.
                    return new byte[] { cmd[0], DAP_OK };
                case 0x05: return Transfer(cmd, false);
                case 0x06: return Transfer(cmd, true);
                case 0x10:                                                  //DAP_SWJ_Pins
                    if ((cmd[2] & PIN_nRESET) != 0) Target.ResetLevel = (cmd[1] & PIN_nRESET) != 0;
                    return new byte[] { cmd[0], (byte)(Target.ResetLevel ? PIN_nRESET : 0) };
                case 0x12:                                                  //DAP_SWJ_Sequence
                    // No bits are clocked out, and the answer depends only on mConnected; a real
                    // probe drives the sequence on SWDIO and SWCLK.
                    return new byte[] { cmd[0], mConnected ? DAP_OK : DAP_ERROR };
                default:
                    return new byte[] { 0xFF };                             //ID_DAP_Invalid
            }
        }

        private byte[] DapInfo(byte id)
        {
            switch (id)
            {
                case 0xF0: return new byte[] { 0x00, 1, 0x01 };             //能力：仅 SWD
                case 0xFE: return new byte[] { 0x00, 1, 4 };                //包数量
                case 0xFF: return new byte[] { 0x00, 2, (byte)mPacketSize, (byte)(mPacketSize >> 8) };
                default: return new byte[] { 0x00, 0 };
            }
        }

        /* DAP_Transfer: [index][count] 之后每个请求一字节，写请求带 4 字节数据；应答 [count][ack] 之后是读到的数据。
           DAP_TransferBlock: [index][count16][request] 之后是写数据；应答 [count16][ack] 之后是读到的数据 */
        private byte[] Transfer(byte[] cmd, bool block)
        {
            int count = block ? cmd[2] | (cmd[3] << 8) : cmd[2];
            int pos = block ? 5 : 3;
            int outPos = block ? 4 : 3;
            byte[] rsp = new byte[mPacketSize];
            rsp[0] = cmd[0];
            int done = 0;
            byte ack = SwdTarget.ACK_OK;
            // Value-match and timestamp request bits are not handled, so each request is treated
            // as a plain read or write.
            while (done < count && mConnected)
            {
                byte req = block ? cmd[4] : cmd[pos++];
                uint value = 0;
                if ((req & 2) == 0)
                {
                    value = BitConverter.ToUInt32(cmd, pos);
                    pos += 4;
                }
                ack = Target.Access(req, ref value);
                if (ack != SwdTarget.ACK_OK) break;
                if ((req & 2) != 0)
                {
                    BitConverter.GetBytes(value).CopyTo(rsp, outPos);
                    outPos += 4;
                }
                done++;
            }
            rsp[1] = (byte)done;
            if (block) rsp[2] = (byte)(done >> 8);
            rsp[block ? 3 : 2] = mConnected ? ack : (byte)0;
            Array.Resize(ref rsp, outPos);
            return rsp;
        }
    }
}

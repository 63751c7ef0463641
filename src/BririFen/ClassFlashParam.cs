/*
 * Plain data with no behaviour. ClassPublicRamParam lists where a command block's fields and data
 * buffer sit in target RAM, en_cmd_id numbers commands implicitly from PageErase = 0 to Read = 9,
 * and ClassFlashParam carries one command's address, length, id and data.
 */
using System;

namespace BririFen
{
    /* RamCode 通信接口参数：命令块各字段和数据缓冲在目标 RAM 中的地址 */
    public class ClassPublicRamParam
    {
        public uint u32Addr;
        public uint u32Len;
        public uint u32RetResult;
        public uint u32ValidFlag;
        public uint u32CmdId;
        public uint u32OpResult;
        public uint u32BufStart;
        public uint u32BufSize;
    }

    /* RamCode 命令号 */
    public enum en_cmd_id
    {
        PageErase,
        ChipErase,
        BlankCheck,
        ClearCheckSum,
        Write,
        WriteDisorder,
        CheckSum,
        EncrySet,
        EncryCheck,
        Read,
    }

    /* 发给 RamCode 的一条命令 */
    public class ClassFlashParam
    {
        public uint u32Addr;
        public uint u32Len;
        public en_cmd_id enCmdId;
        public IntPtr pu32Data;
        public byte[] DataArr;
        public int[] I32DataArr;
    }
}

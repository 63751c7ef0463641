/*
 * Decodes an Intel HEX or Motorola S-record file into one flat byte array plus a SegsInfo entry
 * for each contiguous address run. decode_init opens the file and clears the shared byte list and
 * segment lists. Each data record starts a new segment when its address does not follow on from
 * the previous record, and decode_data appends its bytes and adds them to that segment's checksum.
 * decode_uninit then closes the reader. Failures caught here return 1, and success returns 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static BririFen.MainWindow;
using System.Globalization;

namespace TargetFile_SegProcess
{
    /// <summary>
    /// Parallel lists with one entry per segment: start address, byte offset into the decoded
    /// array, length, and the wrapping sum of its data bytes.
    /// </summary>
    public class SegsInfo
    {
        public List<uint> flashAddr = new List<uint>();
        public List<uint> Offset = new List<uint>();
        public List<uint> Len = new List<uint>();
        public List<uint> CheckSum = new List<uint>();
    }

    public class TargetFile_Process
    {
        private List<byte> lbyData;
        private FileStream fs;
        private StreamReader HexReader;
        private NumberStyles number_style;

        public TargetFile_Process()
        {
            lbyData = new List<byte>();
        }

        /// <summary>
        /// Returns 1 after a red log message if the file can't be opened. Otherwise it leaves the
        /// stream open for decode_uninit and empties every list, so results from an earlier call
        /// don't carry over.
        /// </summary>
        private int decode_init(string filename, SegsInfo info)
        {
            try
            {
                fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            }
            catch
            {
                MainForm1.LogInfo("文件路径不正确或文件无效！", InfoColor.Red);
                return 1;
            }
            HexReader = new System.IO.StreamReader(fs);
            lbyData.Clear();
            info.flashAddr.Clear();
            info.Offset.Clear();
            info.Len.Clear();
            info.CheckSum.Clear();
            number_style = NumberStyles.HexNumber;
            return 0;
        }

        private int decode_uninit()
        {
            HexReader.Close();
            HexReader.Dispose();
            fs.Close();
            fs.Dispose();
            return 0;
        }

        /// <summary>
        /// Parses two hex characters at a time into bytes for segment nItemIdx, which decode_info
        /// must already have created. "0AFF" appends 0x0A and 0xFF and adds 265 to the checksum. An
        /// odd length makes Substring throw.
        /// </summary>
        private void decode_data(string HexChar, SegsInfo info, int nItemIdx)
        {
            byte dat = 0x00;
            for (int i = 0; i < (HexChar.Length); i += 2)
            {
                dat = (byte)short.Parse(HexChar.Substring(i, 2), number_style);
                lbyData.Add(dat);
                info.CheckSum[nItemIdx] += dat;
            }
        }

        /// <summary>
        /// Opens segment nItemIdx and closes the previous one, whose length is prevAddr + preLen
        /// minus its start. A segment starting at 0x1000 whose last record is 16 bytes at 0x1010
        /// gets length 0x20. Len stays one entry short until the caller appends the final length.
        /// </summary>
        private void decode_info(uint curAddr, uint prevAddr, uint preLen, SegsInfo info, int nItemIdx)
        {
            info.flashAddr.Add(curAddr);
            info.CheckSum.Add(0);
            if (nItemIdx == 0)
            {
                info.Offset.Add(0);
                return;
            }

            info.Len.Add(prevAddr + preLen - info.flashAddr[nItemIdx - 1]);
            info.Offset.Add(info.Offset[nItemIdx - 1] + info.Len[nItemIdx - 1]);
        }

        /// <summary>
        /// Gives the count of address hex characters for S1, S2 and S3 records, and -1 for any
        /// other type.
        /// </summary>
        private int srec_get_charaddrlen(uint type)
        {
            int TYPE_LENOFFSET = 4;
            switch (type)
            {
                case 1: //S1
                    TYPE_LENOFFSET = 4;
                    break;
                case 2: //S2
                    TYPE_LENOFFSET = 6;
                    break;
                case 3: //S3
                    TYPE_LENOFFSET = 8;
                    break;
                default:
                    TYPE_LENOFFSET = -1;
                    break;
            }
            return TYPE_LENOFFSET;
        }

        public int IntelHexFormatDecode(string filename, ref byte[] dataArray, SegsInfo info)
        {
            // Only a name ending in "hex", in any case, is parsed as Intel HEX; any other file is
            // read as raw binary.
            if (filename.Substring(filename.LastIndexOf(".") + 1).ToLowerInvariant() == "hex")
            {
                uint baseAddrUpper16 = 0x00;
                uint baseAddrLower16 = 0x00;
                uint prevCurLen = 0;
                uint prevCurAddr = 0;
                byte prevLen = 0;
                byte len = 0;
                int nSegNum = 0;

                if (decode_init(filename, info) != 0)
                    return 1;

                try
                {
                    while (true)
                    {
                        string h = HexReader.ReadLine();
                        if (h == null)
                            break;
                        else if (h.Length > 8 && h.Substring(1, 8) == "00000001")
                            break;
                        if (!h.StartsWith(":"))
                            continue;

                        // The type's low digit is at index 8, and the payload runs from index 9 to
                        // just before the two checksum characters. ":020000040800F2" gives 0x0800
                        // << 16 = 0x08000000. Both bases are added to later addresses.
                        if (h.Substring(8, 1) == "2")//Extended segment address record
                            baseAddrUpper16 = (uint.Parse(h.Substring(9, h.Length - 11), number_style)) << 4;
                        else if (h.Substring(8, 1) == "4")//Extended Linear Address Record
                            baseAddrLower16 = (uint.Parse(h.Substring(9, h.Length - 11), number_style)) << 16;
                        else if (h.Substring(8, 1) == "0" || h.Substring(8, 1) == "1")//Data or End
                        {
                            prevCurLen = uint.Parse(h.Substring(3, 4), number_style);
                            prevCurLen += baseAddrUpper16 + baseAddrLower16;
                            // After 16 bytes at 0x08000000, a record at 0x08000010 continues the
                            // segment, but one at 0x08000100 starts another.
                            if ((nSegNum == 0) || ((prevCurAddr + prevLen) != prevCurLen))
                            {
                                decode_info(prevCurLen, prevCurAddr, prevLen, info, nSegNum);
                                nSegNum++;
                            }
                            string s = h.Substring(9, h.Length - 11);
                            decode_data(s, info, nSegNum - 1);
                            len = (byte)(s.Length / 2);
                            prevCurAddr = prevCurLen;
                            prevLen = len;
                        }
                    }
                    // If there was no data record, flashAddr is empty, index -1 throws, and the
                    // method returns 1.
                    info.Len.Add(prevCurLen + len - info.flashAddr[info.flashAddr.Count() - 1]);//get last segment len;
                }
                catch
                {
                    decode_uninit();
                    return 1;
                }
                dataArray = lbyData.ToArray();
                decode_uninit();
            }
            else
            {
                try
                {
                    dataArray = File.ReadAllBytes(filename);
                }
                catch
                {
                    MainForm1.LogInfo("文件路径不正确或文件无效！", InfoColor.Red);
                    return 1;
                }
                // The whole file becomes one segment at address 0, and its checksum is left at 0.
                info.flashAddr.Clear();
                info.flashAddr.Add(0x00);
                info.Offset.Clear();
                info.Offset.Add(0x00);
                info.Len.Clear();
                info.Len.Add((uint)dataArray.Count());
                info.CheckSum.Clear();
                info.CheckSum.Add(0x00);
            }
            return 0;
        }

        /// <summary>
        /// Uses the same segment logic without base addresses or an extension check.
        /// </summary>
        public int MotorolaHexFormatDecode(string filename, ref byte[] dataArray, SegsInfo info)
        {
            uint prevCurAddr = 0;
            uint curAddr = 0;
            byte prevLen = 0;
            byte len = 0;
            int nSegNum = 0;
            int type_addrlen = 4;

            if (decode_init(filename, info) != 0)
                return 1;

            try
            {
                while (true)
                {
                    string h = HexReader.ReadLine();
                    if (h == null)
                        break;
                    else if (!h.StartsWith("S"))
                        continue;

                    // A type outside 1–3 is skipped, while a non-hex type character throws.
                    uint type = uint.Parse(h.Substring(1, 1), number_style);
                    if ((type_addrlen = srec_get_charaddrlen(type)) < 0)
                        continue; //无效的记录

                    curAddr = uint.Parse(h.Substring(4, type_addrlen), number_style);
                    if ((nSegNum == 0) || ((prevCurAddr + prevLen) != curAddr))
                    {
                        decode_info(curAddr, prevCurAddr, prevLen, info, nSegNum);
                        nSegNum++;
                    }
                    // Skips 'S', the type, the count and the address, and drops the checksum. A
                    // 42-character S1 line yields 32 characters, which is 16 bytes.
                    string s = h.Substring(4 + type_addrlen, h.Length - type_addrlen - 6);
                    decode_data(s, info, nSegNum - 1);
                    len = (byte)(s.Length / 2);
                    prevCurAddr = curAddr;
                    prevLen = len;
                }

                info.Len.Add(curAddr + len - info.flashAddr[info.flashAddr.Count() - 1]);//get last segment len;
            }
            catch
            {
                decode_uninit();
                return 1;
            }
            dataArray = lbyData.ToArray();
            decode_uninit();
            return 0;
        }
    }
}

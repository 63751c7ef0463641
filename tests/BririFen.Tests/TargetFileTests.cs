/*
 * Writes small target files to the temp folder and checks the decoders against them: Intel HEX
 * with extended linear address records, an upper-case extension with blank lines, a malformed
 * record, an S-record file with blank lines, a raw binary and a missing path. Each decoder takes a
 * one-byte buffer by ref and an empty SegsInfo, returns 0 on success or 1 on refusal, and fills in
 * the flash address, the offset into the joined data and the length of each segment.
 */
using System;
using System.IO;
using System.Linq;
using NameSpace_BinProcess;
using TargetFile_SegProcess;
using Xunit;

namespace BririFen.Tests
{
    public class TargetFileTests
    {
        /// <summary>
        /// Builds one Intel HEX line from the byte count, big-endian address, type and data, then
        /// the two's-complement checksum of their sum; Record(0, 4, 0x08, 0x00) gives
        /// :020000040800F2.
        /// </summary>
        private static string Record(ushort address, byte type, params byte[] data)
        {
            byte[] rec = new byte[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
            byte sum = (byte)(0x100 - rec.Sum(b => b));
            return ":" + BitConverter.ToString(rec).Replace("-", "") + sum.ToString("X2");
        }

        private static string TempFile(string extension)
        {
            // A GUID name keeps concurrent tests from sharing a file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        [Fact]
        public void HexWithTwoSegmentsAndLinearAddressDecodes()
        {
            byte[] first = Enumerable.Range(0, 0x14).Select(i => (byte)i).ToArray();
            byte[] second = { 0xA0, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7 };
            string path = TempFile(".hex");
            // Type 4 sets the upper 16 address bits, so 0x0800 starts the next records at
            // 0x08000000 and 0x0801 starts them at 0x08010000.
            File.WriteAllLines(path, new[]
            {
                Record(0, 4, 0x08, 0x00),
                Record(0x0000, 0, first.Take(16).ToArray()),
                Record(0x0010, 0, first.Skip(16).ToArray()),
                Record(0, 4, 0x08, 0x01),
                Record(0x0000, 0, second),
                ":00000001FF",
            });
            byte[] data = new byte[1];
            SegsInfo segs = new SegsInfo();
            Assert.Equal(0, new TargetFile_Process().IntelHexFormatDecode(path, ref data, segs));
            File.Delete(path);
            // The two contiguous records (0x00–0x0F and 0x10–0x13) form one 0x14-byte segment, so
            // the second segment starts at offset 0x14 in the joined data.
            Assert.Equal(new uint[] { 0x08000000, 0x08010000 }, segs.flashAddr);
            Assert.Equal(new uint[] { 0, 0x14 }, segs.Offset);
            Assert.Equal(new uint[] { 0x14, 8 }, segs.Len);
            Assert.Equal(first.Concat(second), data);
        }

        [Fact]
        public void UpperCaseHexWithBlankLinesDecodes()
        {
            byte[] bytes = { 0x11, 0x22, 0x33, 0x44 };
            string path = TempFile(".HEX");
            // With no type 4 record the address is the record's own 0x0100.
            File.WriteAllLines(path, new[] { Record(0x0100, 0, bytes), "", ":00000001FF", "" });
            byte[] data = new byte[1];
            SegsInfo segs = new SegsInfo();
            Assert.Equal(0, new TargetFile_Process().IntelHexFormatDecode(path, ref data, segs));
            File.Delete(path);
            Assert.Equal(new uint[] { 0x0100 }, segs.flashAddr);
            Assert.Equal(bytes, data);
        }

        [Fact]
        public void MalformedHexIsRefusedAndTheFileReleased()
        {
            string path = TempFile(".hex");
            // ZZ is not a hex digit pair.
            File.WriteAllLines(path, new[] { ":0400000011ZZ3344FF", ":00000001FF" });
            byte[] data = new byte[1];
            Assert.Equal(1, new TargetFile_Process().IntelHexFormatDecode(path, ref data, new SegsInfo()));
            // FileShare.None throws if the decoder still holds the file, so this checks that the
            // file was closed after the refusal.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            File.Delete(path);
        }

        [Fact]
        public void SRecordWithABlankLineDecodes()
        {
            string path = TempFile(".s19");
            File.WriteAllLines(path, new[] { "S00600004844521B", "", "S107100011223344FF", "", "S9031000EC" });
            byte[] data = new byte[1];
            SegsInfo segs = new SegsInfo();
            Assert.Equal(0, new TargetFile_Process().MotorolaHexFormatDecode(path, ref data, segs));
            File.Delete(path);
            Assert.Equal(new uint[] { 0x1000 }, segs.flashAddr);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, data);
        }

        [Fact]
        public void BinFileIsReadWhole()
        {
            string path = TempFile(".bin");
            byte[] bytes = { 0x00, 0xFF, 0x12, 0x34, 0x56 };
            File.WriteAllBytes(path, bytes);
            BinProcess bin = new BinProcess();
            bin.ReadBinFile(path);
            File.Delete(path);
            Assert.Equal(bytes, bin.BinData);
        }

        [Fact]
        public void MissingHexFileIsRefusedAndLogged()
        {
            byte[] data = new byte[1];
            Assert.Equal(1, new TargetFile_Process().IntelHexFormatDecode(TempFile(".hex"), ref data, new SegsInfo()));
            // MainForm1 is static and shared by all tests, so Lines is checked with Contains
            // rather than equality.
            Assert.Contains("文件路径不正确或文件无效！", MainWindow.MainForm1.Lines);
        }
    }
}

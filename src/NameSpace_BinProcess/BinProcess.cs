/*
 * Reads the whole file into BinData in one call, replacing earlier contents.
 */
using System.IO;

namespace NameSpace_BinProcess
{
    public class BinProcess
    {
        public byte[] BinData;

        public void ReadBinFile(string filename)
        {
            BinData = File.ReadAllBytes(filename);
        }
    }
}

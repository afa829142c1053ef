/*
 * Reads a text file in which each line holds two hex plaintexts, encrypts both with one 7-round
 * Speck32 instance whose key is fixed, and writes each ciphertext pair to the output file as
 * lowercase hex. Main checks only the argument count before handing over both paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SpeckOracle
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args == null || args.Length != 2)
            {
                Console.WriteLine("[usage] SpeckOracle <input_filepath> <output_filepath>");
                return;
            }

            EncryptPlaintextStructure(args[0], args[1]);
        }

        public static void Test()
        {
            Console.WriteLine("Hello Speck");
            var speck = new Speck32();
            speck.CheckTestVector();
        }

        public static void EncryptPlaintextStructure(string inpath, string outpath)
        {
            // The double's 8 bytes, in machine byte order, become the four 16-bit key words that
            // expand_key reads.
            var key = BitConverter.GetBytes(3.1415928); // 全く意味の無い鍵
            var speck = new Speck32();
            speck.expand_key(key, 7);

            using var sr = new StreamReader(inpath);
            using var sw = new StreamWriter(outpath);

            while (sr.Peek() >= 0)
            {
                var line = sr.ReadLine().Trim();
                var pair = line.Split(' ');
                // Tokens must be split by exactly one space, so blank lines, extra tokens or
                // doubled spaces give a count other than two and the line is skipped.
                if (pair.Length != 2) continue;

                // Each token needs at least 8 hex digits: encrypt uses only the first 4 bytes and
                // throws on shorter input.
                var pt1 = StringToByteArray(pair[0]);
                var pt2 = StringToByteArray(pair[1]);
                var ct1 = speck.encrypt(pt1);
                var ct2 = speck.encrypt(pt2);
                sw.WriteLine(ByteArrayToString(ct1) + " " + ByteArrayToString(ct2));
            }
            sr.Close();
            sw.Close();

            Console.WriteLine($"{inpath} was encrypted and saved to {outpath}");
        }

        private static void PrintByteArray(string title, byte[] array)
        {
            Console.Write($"{title}: ");
            foreach (var elem in array)
            {
                Console.Write($"{elem:x2}");
            }
            Console.WriteLine();
        }

        public static byte[] StringToByteArray(string hex)
        {
            // Takes two characters at each even index, so "4c69" gives {0x4c, 0x69}; odd-length
            // strings throw at the last Substring.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        public static string ByteArrayToString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLower();
        }
    }
}

/*
 * Implements the Speck32 block cipher on 16-bit words. expand_key stores the round keys as
 * instance state. encrypt and decrypt then walk those keys forwards and backwards through the
 * single-round functions, so expand_key must run first, and each later call replaces the schedule.
 * Bytes map to words little-endian, with word 0 as the right half.
 */
using System;
using System.Linq;

namespace SpeckOracle
{
    // SpeckのTestVectorはSwap前なので注意
    class Speck32
    {
        private const ushort ALPHA = 7;
        private const ushort BETA = 2;

        private ushort[] _rks;

        /// <summary>
        /// mk needs at least 8 bytes and num_rounds at least 1; key word 0 is round key 0 and words
        /// 1 to 3 seed l.
        /// </summary>
        public void expand_key(byte[] mk, int num_rounds)
        {
            ushort[] k = toUInt16Array(mk);
            ushort[] l = new ushort[num_rounds + 2];
            _rks = new ushort[num_rounds];

            _rks[0] = k[0];
            l[0] = k[1];
            l[1] = k[2];
            l[2] = k[3];

            for (int i = 0; i < num_rounds - 1; i++)
            {
                // Precedence makes this (round key + ror(l[i], 7)) ^ i, with the cast reducing the
                // sum mod 2^16.
                l[i + 3] = (ushort)(_rks[i] + ror(l[i], ALPHA) ^ i);
                _rks[i + 1] = (ushort)(rol(_rks[i], BETA) ^ l[i + 3]);
            }
        }

        /// <summary>
        /// XOR joins the shifted pieces exactly as OR would, because their bits never overlap for
        /// amounts 1 to 15.
        /// </summary>
        private ushort rol(ushort value, ushort amount) => (ushort)((value << amount) ^ (value >> (16 - amount)));

        private ushort ror(ushort value, ushort amount) => (ushort)((value >> amount) ^ (value << (16 - amount)));

        public ushort[] encrypt_one_round(ushort[] pt, ushort rk)
        {
            var ct = new ushort[2];

            // With x as word 1 and y as word 0, x becomes (ror(x,7) + y) ^ rk, wrapping mod 2^16,
            // and y becomes rol(y,2) ^ new x.
            ct[1] = ror(pt[1], ALPHA);

            ct[1] += pt[0];
            ct[1] ^= rk;

            ct[0] = rol(pt[0], BETA);

            ct[0] ^= ct[1];

            return ct;
        }

        public ushort[] decrypt_one_round(ushort[] ct, ushort rk)
        {
            var pt = new ushort[2];

            // y is recovered first because undoing the addition into x needs it.
            pt[0] = ror((ushort)(ct[0] ^ ct[1]), BETA);

            pt[1] = (ushort)(ct[1] ^ rk);
            pt[1] -= pt[0];

            pt[1] = rol(pt[1], ALPHA);

            return pt;
        }

        public byte[] encrypt(byte[] pt)
        {
            // Only words 0 and 1 are read, so bytes past the fourth are dropped from the 4-byte
            // result.
            ushort[] ct = toUInt16Array(pt);

            foreach (ushort rk in _rks)
            {
                ct = encrypt_one_round(ct, rk);
            }

            return toByteArray(ct);
        }

        public byte[] decrypt(byte[] ct)
        {
            ushort[] pt = toUInt16Array(ct);

            foreach (ushort rk in _rks.Reverse())
            {
                pt = decrypt_one_round(pt, rk);
            }

            return toByteArray(pt);
        }

        public void CheckTestVector()
        {
            byte[] key = new byte[] { 0x00, 0x01, 0x08, 0x09, 0x10, 0x11, 0x18, 0x19 };
            byte[] pt = new byte[] { 0x4c, 0x69, 0x74, 0x65 };
            byte[] ct = new byte[] { 0xf2, 0x42, 0x68, 0xa8 };

            // This overwrites this instance's schedule with 22 rounds.
            expand_key(key, 22);
            byte[] c = encrypt(pt);
            byte[] p = decrypt(c);

            Console.WriteLine("PT : " + BitConverter.ToString(pt).Replace("-", string.Empty));
            Console.WriteLine("ENC: " + BitConverter.ToString(c).Replace("-", string.Empty));
            Console.WriteLine("DEC: " + BitConverter.ToString(p).Replace("-", string.Empty));

            if (c.SequenceEqual(ct))
            {
                Console.WriteLine("TestVector passed");
            }
            else
            {
                Console.WriteLine("TestVector Encryption FAILED!!!");
            }

            if (p.SequenceEqual(pt))
            {
                Console.WriteLine("TestVector passed");
            }
            else
            {
                Console.WriteLine("TestVector Decryption FAILED!!!");
            }
            
        }

        private ushort[] toUInt16Array(byte[] input)
        {
            // Byte 2i is the low half, so {0x4c, 0x69} gives 0x694c; a trailing odd byte is
            // ignored.
            ushort[] output = new ushort[input.Length / 2];
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = input[i * 2];
                output[i] ^= (ushort)(input[i * 2 + 1] << 8);
            }
            return output;
        }

        private byte[] toByteArray(ushort[] input)
        {
            byte[] output = new byte[input.Length * 2];
            for (int i = 0; i < input.Length; i++)
            {
                output[i * 2] = (byte)input[i];
                output[i * 2 + 1] = (byte)(input[i] >> 8);
            }
            return output;
        }
    }
}

/*
 * Builds and checks the member numbers, each ending in the mod-10 check digit of GetDigitChecksum,
 * and the 16-byte card block. The seeded parts all depend on the static HashSeed. Hash gives the
 * M1 keys and the SeedDigits stream, which EncodeVipNumber adds and DecodeVipNumber subtracts.
 * BlockHash signs the block. HashSeed must be set before anything is encoded and must then stay
 * the same, since data made under one seed fails to decode under another.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Elvatix
{
    /// <summary>
    /// 会员卡与会员册的编号规则，及由哈希密钥（HashSeed）导出的卡号编码与 M1 卡密钥
    /// </summary>
    public static class ElvatixSchema
    {
        public static string HashSeed { get; set; }

        /// <summary>校验位：各位数字之和除以 10 的余数</summary>
        public static int GetDigitChecksum(string digits)
        {
            return digits.Sum(c => c - '0') % 10;
        }

        /// <summary>新的会员册编号：与 VipCard.NewCardId 同样的排列，首位为 2</summary>
        public static string NewVipBookNumber()
        {
            var card = VipCard.NewCardId();
            // Drops the first and last characters of the card id and puts 2 in front, so "1234567"
            // gives "223456" and, with check digit 2, "2234562".
            var body = "2" + card.Substring(1, card.Length - 2);
            return body + GetDigitChecksum(body);
        }

        /// <summary>磁卡号：卡面号前一半（向上取整）放在偶数位，其余倒序放在奇数位，再加校验位</summary>
        public static string NewVipCardBoneNumber(string facenum)
        {
            // Takes the rounded-up half. For "12345", half is 3 and rest is "54", so the even
            // positions take 1, 2, 3 and the odd ones 5, 4: "15243", then check digit 5.
            int half = (facenum.Length + 1) / 2;
            var rest = facenum.Substring(half).Reverse().ToArray();
            var bone = new StringBuilder(facenum.Length + 1);
            for (int i = 0; i < facenum.Length; i++)
                bone.Append(i % 2 == 0 ? facenum[i / 2] : rest[i / 2]);
            return bone.Append(GetDigitChecksum(bone.ToString())).ToString();
        }

        /// <summary>卡面号，校验位不符时为空串</summary>
        public static string GetVipCardFaceNumber(string bonenum)
        {
            return Jalmevik.Forest.base_function.get_keyPress(bonenum);
        }

        /// <summary>每位数字加上由 HashSeed 导出的数字流（模 10），再加校验位</summary>
        public static string EncodeVipNumber(string cardid)
        {
            var stream = SeedDigits(cardid.Length);
            // For "19" with stream digits 3 and 5, this gives "44" and then check digit 8.
            // Decoding subtracts the same digits, adding 10 first so each result stays in 0–9.
            var body = new string(cardid.Select((c, i) => (char)('0' + (c - '0' + stream[i]) % 10)).ToArray());
            return body + GetDigitChecksum(body);
        }

        /// <summary>EncodeVipNumber 的逆运算，校验位不符时为空串</summary>
        public static string DecodeVipNumber(string bonenum)
        {
            if (bonenum.Length < 2) return string.Empty;
            var body = bonenum.Substring(0, bonenum.Length - 1);
            if (GetDigitChecksum(body) != bonenum[bonenum.Length - 1] - '0') return string.Empty;
            var stream = SeedDigits(body.Length);
            return new string(body.Select((c, i) => (char)('0' + (c - '0' + 10 - stream[i]) % 10)).ToArray());
        }

        public static byte[] GetM1S5SchemaKeyA()
        {
            return Hash("KEYA").Take(6).ToArray();
        }

        public static byte[] GetM1S5SchemaKeyB()
        {
            return Hash("KEYB").Take(6).ToArray();
        }

        /// <summary>16 字节：卡号的 BCD 码（不足 16 位以 0xF 补齐）8 字节，加 HashSeed keyed 哈希 8 字节</summary>
        public static byte[] EncodeM1S5Block(string cardid)
        {
            if (cardid.Length > 16 || !cardid.All(char.IsDigit)) throw new ArgumentOutOfRangeException("cardid");
            var block = new byte[16];
            // Each pad character minus '0' is 15, so "12345" packs to 12 34 5F FF FF FF FF FF.
            var digits = cardid.PadRight(16, (char)('0' + 0xF));
            for (int i = 0; i < 8; i++)
                block[i] = (byte)(((digits[2 * i] - '0') << 4) | (digits[2 * i + 1] - '0'));
            Array.Copy(BlockHash(cardid), 0, block, 8, 8);
            return block;
        }

        /// <summary>卡号，空白块或哈希不符时为空串</summary>
        public static string DecodeM1S5Block(byte[] block)
        {
            if (block == null || block.Length != 16 || block.All(b => b == 0)) return string.Empty;
            var cardid = new StringBuilder(16);
            for (int i = 0; i < 16; i++)
            {
                int nibble = i % 2 == 0 ? block[i / 2] >> 4 : block[i / 2] & 0x0F;
                // Nibble F marks the padding. Sixteen real digits end the loop without it.
                if (nibble == 0xF) break;
                if (nibble > 9) return string.Empty;
                cardid.Append((char)('0' + nibble));
            }
            // The hash is recomputed from the digits read, so a block written under another
            // HashSeed, or with altered digits, gives an empty string.
            var hash = BlockHash(cardid.ToString());
            for (int i = 0; i < 8; i++)
                if (block[8 + i] != hash[i]) return string.Empty;
            return cardid.ToString();
        }

        static byte[] BlockHash(string cardid)
        {
            using (var hmac = new HMACMD5(Encoding.UTF8.GetBytes(HashSeed ?? string.Empty)))
                return hmac.ComputeHash(Encoding.ASCII.GetBytes(cardid));
        }

        static byte[] Hash(string label)
        {
            using (var md5 = MD5.Create())
                return md5.ComputeHash(Encoding.UTF8.GetBytes(label + ":" + HashSeed));
        }

        static int[] SeedDigits(int count)
        {
            var digits = new int[count];
            for (int i = 0; i < count; i++)
                digits[i] = Hash("VIP" + i / 16)[i % 16] % 10;
            return digits;
        }
    }
}

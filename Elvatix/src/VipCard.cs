/*
 * Builds and converts VIP card numbers. Only NewCardId and EncodePassword compute anything here;
 * the other methods pass straight through to ElvatixSchema.
 */
using System;
using System.Text;

namespace Elvatix
{
    public class VipCard
    {
        /// <summary>
        /// 生成唯一的会员卡编号
        /// </summary>
        public static string NewCardId()
        {
            // The ID is "1", then day count, then second of day, then five GUID-derived digits,
            // then a checksum over everything before it.
            StringBuilder builder = new StringBuilder(16);
            builder.Append("1");

            DateTime now = DateTime.Now;
            TimeSpan ts = now - new DateTime(2010, 7, 22);
            // The day count since the fixed date is padded to at least four digits, for example 5
            // days becomes "0005".
            builder.Append(ts.Days.ToString("d4"));

            // The seconds since midnight run from 0 to 86399, so d5 always fits. For example,
            // 01:02:03 gives 3723, which is written as "03723".
            int s = now.Hour * 3600 + now.Minute * 60 + now.Second;
            builder.Append(s.ToString("d5"));

            // Two bytes taken from a new GUID give a value from 0 to 65535, which d5 pads to five
            // digits.
            UInt16 u = BitConverter.ToUInt16(Guid.NewGuid().ToByteArray(), 2);
            builder.Append(u.ToString("d5"));

            // The checksum is computed over the digits built so far and appended as the final
            // part.
            builder.Append(ElvatixSchema.GetDigitChecksum(builder.ToString()));

            return builder.ToString();
        }

        
        /// <summary>
        /// 编码会员卡编号
        /// </summary>
        public static string EncodeVipNumber(string cardid)
        {
            return ElvatixSchema.EncodeVipNumber(cardid);
        }

        /// <summary>
        /// 解码会员卡编号
        /// </summary>
        public static string DecodeVipNumber(string bonenum)
        {
            return ElvatixSchema.DecodeVipNumber(bonenum);
        }

        /// <summary>
        /// 加密会员卡密码
        /// </summary>
        public static string EncodePassword(string password)
        {
            // The password is wrapped in "+" on both sides before hashing, so the same password
            // always maps to the same hash.
            byte[] data = Encoding.UTF8.GetBytes("+" + password + "+");
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] hash = md5.ComputeHash(data);

            // BitConverter gives "AB-CD-..."; lowering and removing dashes yields 32 lowercase hex
            // characters.
            return BitConverter.ToString(hash).ToLower().Replace("-", "");
        }

        /// <summary>
        /// 产生新的磁卡ID
        /// </summary>
        public static string NewCardBoneNumber(string facenum)
        {
            return ElvatixSchema.NewVipCardBoneNumber(facenum);
        }


        /// <summary>
        /// 磁卡解码
        /// </summary>
        public static string GetCardFaceNumber(string bonenum)
        {
            return ElvatixSchema.GetVipCardFaceNumber(bonenum);
        }
    }
}

/*
 * Produces random values from the cryptographic RandomNumberGenerator instead of System.Random.
 * The bounded integer overloads use rejection sampling so that every result in the range is
 * equally likely. The string helpers map one random byte to one character through a fixed
 * alphabet. Every method fills a fresh buffer on each call and keeps no state.
 */
using System.Security.Cryptography;

namespace TelteLin.Helpers
{
    public class RandomHelper
    {
        /// <summary>
        /// 使用RandomNumberGenerator生成随机数
        /// </summary>
        public static int Next()
        {
            var bytes = new byte[4];
            RandomNumberGenerator.Fill(bytes);
            var randomInt = BitConverter.ToInt32(bytes, 0);
            // Math.Abs drops the sign of the raw 32-bit value, so the result is not negative.
            return Math.Abs(randomInt);
        }

        /// <summary>
        /// 使用RandomNumberGenerator生成指定范围的随机数
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue)
                throw new ArgumentException("最小值大于最大值");

            var range = maxValue - minValue;
            // When the bounds are equal the range is zero and minValue is returned directly.
            // Otherwise results fall in [minValue, maxValue).
            if (range <= 0) return minValue;


            var bytes = new byte[4];
            uint randomValue;
            do
            {
                RandomNumberGenerator.Fill(bytes);
                // Masking with int.MaxValue clears the top bit and gives a value in [0,
                // int.MaxValue]. Values at or above the largest multiple of range are redrawn. For
                // range 10, int.MaxValue % 10 is 7, so draws of 2147483640 and above are rejected,
                // leaving each residue 0 to 9 equally likely.
                randomValue = BitConverter.ToUInt32(bytes, 0) & int.MaxValue;
            } while (randomValue >= int.MaxValue - (int.MaxValue % range));

            // With minValue 5 and maxValue 15, range is 10, so the result is 5 plus a residue from
            // 0 to 9, which gives 5 to 14.
            return minValue + (int)(randomValue % range);
        }

        /// <summary>
        /// 生成范围[0,maxValue)的随机数
        /// </summary>
        public static int Next(int maxValue)
        {
            if (maxValue <= 0)
                throw new ArgumentException("最大值必须大于0");


            var bytes = new byte[4];
            uint randomValue;
            do
            {
                RandomNumberGenerator.Fill(bytes);
                randomValue = BitConverter.ToUInt32(bytes, 0) & int.MaxValue;
            } while (randomValue >= int.MaxValue - (int.MaxValue % maxValue));

            // The same rejection rule applies with maxValue as the range. For example, maxValue 6
            // yields 0 to 5.
            return (int)(randomValue % maxValue);
        }


        /// <summary>
        /// 生成[0.0,1.0)的随机浮点数
        /// </summary>
        public static double NextDouble()
        {
            var bytes = new byte[8];
            RandomNumberGenerator.Fill(bytes);
            long randomValue = BitConverter.ToInt64(bytes, 0);
            // The mask keeps the low 53 bits, which fit exactly in a double's mantissa. They are
            // scaled by dividing by 2^53 − 1.
            return (randomValue & 0x1FFFFFFFFFFFFF) / 9007199254740991.0;
        }

        /// <summary>
        /// 获取随机布尔值
        /// </summary>
        public static bool NextBoolean()
        {
            byte[] bytes = new byte[1];
            RandomNumberGenerator.Fill(bytes);
            // Only the lowest bit of one random byte decides the result.
            return (bytes[0] & 1) == 0;
        }

        /// <summary>
        /// 获取随机字节
        /// </summary>
        public static byte[] NextBytes(int length)
        {
            // A length of 0 is accepted and returns an empty array. Only negative lengths throw.
            if (length < 0)
                throw new ArgumentException("长度不能为0");


            var bytes = new byte[length];
            RandomNumberGenerator.Fill(bytes);
            return bytes;
        }

        /// <summary>
        /// 创建一个指定长度的随机字符串
        /// </summary>
        public static string NextString(int length)
        {
            if (length < 0)
                throw new ArgumentException("长度不能为0");


            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var result = new char[length];
            var bytes = new byte[length];
            RandomNumberGenerator.Fill(bytes);

            for (var i = 0; i < length; i++)
            {
                // Each byte is reduced modulo the 62 letters and digits. For example, byte 200
                // gives 200 % 62 = 14, which is 'O'.
                result[i] = chars[bytes[i] % chars.Length];
            }

            return new string(result);
        }

        /// <summary>
        /// 获取指定长度的数字字符串
        /// </summary>
        public static string NextInt(int length)
        {
            if (length < 0)
                throw new ArgumentException("长度不能为0");

            // The alphabet has only the digits 1 to 9, so the string never contains '0'. For
            // example, byte 100 gives 100 % 9 = 1, which is '2'.
            const string chars = "123456789";
            var result = new char[length];
            var bytes = new byte[length];
            RandomNumberGenerator.Fill(bytes);

            for (var i = 0; i < length; i++)
            {
                result[i] = chars[bytes[i] % chars.Length];
            }

            return new string(result);
        }
    }
}

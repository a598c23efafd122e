/*
 * Checks for exactly 11 digits: a leading 1, a second digit from 3 to 9, then nine more. Null or
 * empty input gives false.
 */
using System.Text.RegularExpressions;

namespace TelteLin.Helpers
{
    public class ValidateHelper
    {
        /// <summary>
        /// 是否为中国大陆手机号
        /// </summary>
        public static bool IsMobile(string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^1[3-9]\d{9}$");
        }
    }
}

/*
 * Static regex checks for account input: an account name passes as a user name, a phone number or
 * an e-mail address.
 */
using System.Text.RegularExpressions;

namespace JX3NetAssist
{
    class Validator
    {
        //验证邮件地址  
        public static bool IsValidEmailAddress(string s)
        {
            // The domain is dot-separated labels ending in 2 to 4 letters, or four groups of 1 to
            // 3 digits.
            Regex regex = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$", RegexOptions.IgnoreCase);
            return regex.IsMatch(s);
        }

        //验证手机号
        public static bool IsValidPhoneNumber(string s)
        {
            Regex regex = new Regex(@"^\+?[\d\-]{6,15}$");
            return regex.IsMatch(s);
        }

        //验证是否有效用户名
        public static bool IsValidUserName(string s)
        {
            // A letter then 3 to 17 letters, digits, dots or underscores, so 4 to 18 characters.
            Regex regex = new Regex(@"^[a-zA-Z][0-9a-zA-Z\._]{3,17}$", RegexOptions.IgnoreCase);
            return regex.IsMatch(s);
        }

        //验证是否有效用户账号
        public static bool IsValidAccountName(string s)
        {
            return IsValidUserName(s) || IsValidPhoneNumber(s) || IsValidEmailAddress(s);
        }

        public static bool IsValidUUID(string s)
        {
            // Exactly 32 lowercase hex digits with no hyphens; uppercase fails as the regex is
            // case-sensitive.
            Regex regex = new Regex(@"^[0-9a-f]{32}$");
            return regex.IsMatch(s);
        }

    }
}

using System;
using System.IO;
using Microsoft.Win32;

namespace JX3NetAssist
{
    public class AccountInfo
    {
        public string account;
        public string zone;
    }

    public class UserData
    {
        /// <summary>
        /// The account and zone that the game last logged in with, from userdata\lastlogin.ini in
        /// the game folder; null where the folder, the file or the account is missing.
        /// </summary>
        public static AccountInfo GetAccountInfo()
        {
            string installPath = ModifyRegistry.ReadAbsolute(Registry.LocalMachine,
                @"SOFTWARE\Braririx\JX3\zhcn_PakV3", "InstallPath");
            if (String.IsNullOrEmpty(installPath))
            {
                return null;
            }
            string file = Path.Combine(installPath, "userdata", "lastlogin.ini");
            if (!File.Exists(file))
            {
                return null;
            }

            AccountInfo info = new AccountInfo();
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split(new char[] { '=' }, 2);
                if (parts.Length < 2)
                {
                    continue;
                }
                if (parts[0].Trim() == "account")
                {
                    info.account = parts[1].Trim();
                }
                else if (parts[0].Trim() == "zone")
                {
                    info.zone = parts[1].Trim();
                }
            }
            return String.IsNullOrEmpty(info.account) ? null : info;
        }
    }
}

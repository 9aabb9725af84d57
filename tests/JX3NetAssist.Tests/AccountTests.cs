/*
 * Tests the remembered account's round trip through Crypto and ModifyRegistry, and UserData's
 * reading of the game's last login by pointing the game's InstallPath at a temporary folder. Both
 * tests write real registry values, the second under HKEY_LOCAL_MACHINE, so the process needs the
 * right to write there.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace JX3NetAssist.Tests
{
    public class AccountTests
    {
        // rememberMe_Checked writes the account, OnExtraInit reads it back, rememberMe_Unchecked deletes it.
        [Fact]
        public void RememberMeKeepsTheAccountEncrypted()
        {
            ModifyRegistry registry = new ModifyRegistry();
            Assert.True(registry.Write("Account", Crypto.AesEncrypt("玩家alice")));
            // Read returns the Base64 text, not the plain account.
            Assert.NotEqual("玩家alice", registry.Read("Account"));
            Assert.Equal("玩家alice", Crypto.AesDecrypt(registry.Read("Account")));

            Assert.True(registry.DeleteKey("Account"));
            Assert.Null(registry.Read("Account"));
            Assert.Equal("", Crypto.AesDecrypt(registry.Read("Account")));
            // Base64 decoding skips the space, so "not encrypted" decodes to 9 bytes. That is not
            // a whole AES block, so decryption throws and the catch returns "".
            Assert.Equal("", Crypto.AesDecrypt("not encrypted"));
        }

        [Fact]
        public void TheLastLoginComesFromTheGameFolder()
        {
            const string gameKey = @"SOFTWARE\Braririx\JX3\zhcn_PakV3";
            string installPath = ModifyRegistry.ReadAbsolute(Registry.LocalMachine, gameKey, "InstallPath");
            string game = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(game, "userdata"));
            // The [login] line has no '=', so it is skipped. The other two lines are split at
            // their first '=' and trimmed.
            File.WriteAllLines(Path.Combine(game, "userdata", "lastlogin.ini"), new[] { "[login]", "account=alice_01", "zone=电信一区" });
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + gameKey, "InstallPath", game);
            try
            {
                AccountInfo info = UserData.GetAccountInfo();
                Assert.Equal("alice_01", info.account);
                Assert.Equal("电信一区", info.zone);

                File.Delete(Path.Combine(game, "userdata", "lastlogin.ini"));
                Assert.Null(UserData.GetAccountInfo());
            }
            finally
            {
                // On a machine without the game, InstallPath is left as an empty value rather than
                // removed. GetAccountInfo treats empty and missing the same way.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + gameKey, "InstallPath", installPath ?? "");
                Directory.Delete(game, true);
            }
        }
    }
}

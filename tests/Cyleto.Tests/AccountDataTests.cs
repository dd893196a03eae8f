/*
 * Checks account data at three points. The shipped App.config must decrypt to XML whose config
 * element fills in the listed settings. A user record must survive Encrypt and Decrypt without
 * staying readable, and form values must be percent-encoded.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Cyleto.MvvM.Models;
using Newtonsoft.Json;
using Xunit;

namespace Cyleto.Tests
{
    /// <summary>
    /// App.config 和用户文件都靠 EncryptionHelperBase（AppConfig 本身出错时弹 MessageBox，在 Linux 上不能加载，这里按它的读法读）
    /// </summary>
    public class AccountDataTests
    {
        [Fact]
        public void Shipped_AppConfig_decrypts_to_what_AppConfig_reads()
        {
            // App.config goes through the uninstStay helper, while the user-file test below uses
            // the Cyleto one.
            string text = uninstStay.EncryptionHelperBase.Decrypt(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "App.config")));

            XElement root = XDocument.Parse(text).Element("config");
            string[] names = { "Ptype", "wszAppId", "Title", "LocalData", "Amount", "time", "productID", "wszProductId", "exeName" };
            Assert.All(names, name => Assert.False(string.IsNullOrWhiteSpace(root.Element(name)?.Value), name));
            // int.Parse throws for a value that is not a whole number, which fails the test
            // without an Assert.
            int.Parse(root.Element("Amount").Value);
            int.Parse(root.Element("productID").Value);
        }

        [Fact]
        public void User_file_text_round_trips_and_is_not_plain()
        {
            var user = new UserConfingModel() { openid = "abc", username = "13800000000", logintype = "3", isreg = 0 };
            string json = JsonConvert.SerializeObject(user);

            string text = Cyleto.EncryptionHelperBase.Encrypt(json);

            Assert.NotEqual(json, text);
            var back = JsonConvert.DeserializeObject<UserConfingModel>(Cyleto.EncryptionHelperBase.Decrypt(text));
            Assert.Equal(("abc", "13800000000", "3"), (back.openid, back.username, back.logintype));
        }

        [Fact]
        public void Account_request_body_escapes_every_value()
        {
            var values = new System.Collections.Generic.Dictionary<string, string>() { { "openid", "a b" }, { "username", "张三&1" } };

            // A space becomes %20 rather than +, each UTF-8 byte of the Chinese name is escaped,
            // and & becomes %26, so it cannot start a new pair.
            Assert.Equal("openid=a%20b&username=%E5%BC%A0%E4%B8%89%261", HttpHelper.ToFormUrlEncodedString(values));
        }
    }
}

/*
 * Loads the program's settings once per process. The static constructor reads App.config from the
 * executable's folder, decrypts the whole text with EncryptionHelperBase.Decrypt, and parses it as
 * XML. It then copies each child of the root config element into a read-only static property.
 * EncryptAppConfig does the reverse: it turns a plaintext AppRaw.config into the encrypted
 * App.config that the constructor reads. If loading fails, the error is shown and logged, and the
 * properties not yet read stay null (Amount stays 0).
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;


namespace uninstStay
{
    /// <summary>
    /// AppConfig.config配置文件工具类
    /// </summary>
    public static class AppConfig
    {
        public static string Ptype { get; private set; }
        public static string wszAppId { get; private set; }
        public static string Title { get; private set; }
        public static string LocalData { get; private set; }
        public static int Amount { get; private set; }
        public static string time { get; private set; }
        public static string productID { get; private set; }
        public static string wszProductId { get; private set; }
        public static string exeName { get; private set; }
        static AppConfig()
        {
            try
            {
                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.config");
                if (!File.Exists(configPath))
                {
                    throw new FileNotFoundException("App.config 文件不存在");
                }

                //读取加密后的文件
                string decryptedText = EncryptionHelperBase.Decrypt(File.ReadAllText(configPath));

                // A missing element makes Element return null, so .Value throws; the catch below
                // then leaves this property and every later one unset.
                System.Xml.Linq.XElement root = XDocument.Parse(decryptedText).Element("config");
                Ptype = root.Element("Ptype").Value;
                wszAppId = root.Element("wszAppId").Value;
                Title = root.Element("Title").Value;
                LocalData = root.Element("LocalData").Value;
                // int.Parse throws on non-numeric text such as "ten", so Amount stays 0 and time
                // through exeName stay null.
                Amount = int.Parse(root.Element("Amount").Value);
                time = root.Element("time").Value;
                productID = root.Element("productID").Value;
                wszProductId = root.Element("wszProductId").Value;
                exeName = root.Element("exeName").Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show("App.config文件不存在！", "错误",MessageBoxButton.OK,MessageBoxImage.Hand);
                App.LogException(ex);
            }

        }

        public static void Init()
        {
            // Reading any member forces the static constructor to run now rather than at first
            // later use.
            string Title_ = Title;
        }

        public static void EncryptAppConfig()
        {
            string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppRaw.config");
            string outputPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.config");
            if (!File.Exists(configPath))
            {
                // Not caught here, so the exception reaches the caller.
                throw new FileNotFoundException("AppRaw.config 明文文件未找到");
            }
            string xmlString = File.ReadAllText(configPath);
            string encryptedText = EncryptionHelperBase.Encrypt(xmlString);
            if (!File.Exists(outputPath))
            {
                File.Create(outputPath).Dispose();
            }
            // Overwrites any existing App.config; the plaintext AppRaw.config is left in place.
            File.WriteAllText(outputPath, encryptedText);
            string info = "加密完成";
            Console.WriteLine(info);
        }

    }
}

/*
 * Keeps the email settings under HKCU\Software\CYROFEN\Common\Email, encrypting every value with
 * Encryptor and one shared key before writing, and decrypting it after reading.
 * InitializeRegistrysetting must run first, because the read and write methods open the subkey
 * without creating it and expect each value to exist. The bool/string pair handles the remembered
 * login, and the name/int pair handles single numeric settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace Cyrofen.GoldenGate.Share.Email
{
    class RegistryEdior
    {
        /// <summary>
        /// This one key encrypts and decrypts every value here, and as a DES key and IV it must be
        /// 8 ASCII characters.
        /// </summary>
        private const string sKey = "KEY_HERE";
        /// <summary>
        /// 创建注册表
        /// </summary>
        public static void InitializeRegistrysetting()
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey rKey = rk.CreateSubKey(@"CYROFEN\Common\Email"))
            {
                // Any count other than six (a new key, a missing value or an extra value) rewrites
                // all six defaults, which also wipes the stored credentials and resets IsChecked
                // to "0".
                if (rKey.ValueCount != 6)
                {
                    rKey.SetValue("IsChecked", Encryptor.Encrypt("0", sKey));
                    rKey.SetValue("UserName", Encryptor.Encrypt("", sKey));
                    rKey.SetValue("Password", Encryptor.Encrypt("", sKey));
                    rKey.SetValue("ServiceSelectedIndex", Encryptor.Encrypt("0", sKey));
                    rKey.SetValue("MailMode", Encryptor.Encrypt("0", sKey));
                    rKey.SetValue("PhotoSizeIndex", Encryptor.Encrypt("2", sKey));
                }
            }
        }

        /// <summary>
        /// 读取注册表
        /// </summary>
        public static void ReadRegistry(out bool _rememberMe, out string _account, out string _password)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey rKey = rk.OpenSubKey(@"CYROFEN\Common\Email"))
            {
                // Only a decrypted "1" means remembered. For anything else the stored UserName and
                // Password are never decrypted, and empty strings are returned.
                if (Encryptor.Decrypt((string)rKey.GetValue("IsChecked"), sKey) == "1")
                {
                    _rememberMe = true;
                    _account = Encryptor.Decrypt((string)rKey.GetValue("UserName"), sKey);
                    // Registry value names are not case-sensitive, so "PassWord" reads the value
                    // that was written as "Password".
                    _password = Encryptor.Decrypt((string)rKey.GetValue("PassWord"), sKey);
                }
                else
                {
                    _rememberMe = false;
                    _account = "";
                    _password = "";
                }
            }
        }

        /// <summary>
        /// 读取注册表
        /// </summary>
        public static void ReadRegistry(string RegistryName, out int readvalue)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey rKey = rk.OpenSubKey(@"CYROFEN\Common\Email"))
                readvalue = Convert.ToInt32(Encryptor.Decrypt((string)rKey.GetValue(RegistryName), sKey));
        }

        /// <summary>
        /// 更新注册表
        /// </summary>
        public static void WriteRegistry(bool _rememberMe, string _account, string _password)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey rKey = rk.OpenSubKey(@"CYROFEN\Common\Email", true))
            {
                if (_rememberMe)
                {
                    rKey.SetValue("IsChecked", Encryptor.Encrypt("1", sKey));
                    rKey.SetValue("UserName", Encryptor.Encrypt(_account, sKey));
                    rKey.SetValue("Password", Encryptor.Encrypt(_password, sKey));
                }
                else
                {
                    // When the login is not remembered, only IsChecked changes. The old UserName
                    // and Password stay stored, but ReadRegistry ignores them.
                    rKey.SetValue("IsChecked", Encryptor.Encrypt("0", sKey));
                }
            }
        }

        /// <summary>
        /// 更新注册表
        /// </summary>
        public static void WriteRegistry(string RegistryName, int writevalue)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey rKey = rk.OpenSubKey(@"CYROFEN\Common\Email",true))
                rKey.SetValue(RegistryName, Encryptor.Encrypt(writevalue.ToString(), sKey));
        }
    }
}

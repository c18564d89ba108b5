/*
 * Holds installer helpers: a random string builder backed by a cryptographic generator, a rewrite
 * of an ASP.NET web.config that fills in an encryption key and a SQL connection string, and a
 * lookup of the Windows edition name. GetRandomStr is an instance method and draws every index
 * through NextRandom. The other two methods are static and independent. ModifyWebConfig works on
 * files in the given folder and needs either a sample.web.config template or an existing
 * web.config there.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace InstallTools
{
    public class CommonHelper
    {
        /// <summary>
        /// 生成随机字符串
        /// </summary>
        public string GetRandomStr(bool SpecialCharacters = true, int length = 32)
        {
            List<string> chars = new List<string>()
            { "f", "F", "G", "N", "A", "S", "D", "r", "d", "q", "v", "Z", "X", "5", "j", "k", "l", "0", "t", "y", "p", "a", "s", "R", "U", "4", "e", "V", "B", "T", "Y", "M", "u", "i", "x", "c", "v", "b", "n", "w", "H", "6", "E", "K", "L", "o", "g", "h", "J", "1", "2", "3", "W", "7", "8", "9", "z", "m", "Q", "I", "O", "P", "C" };
            List<string> specialChars = new List<string>() { "@" };

            string pwd = string.Empty;
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                // The '@' position is drawn once, before the loop, from 0 to 15, so with a length
                // below 16 it can fall past the end. For example, length 10 with specialIndex 12
                // yields a string with no '@'.
                int specialIndex = NextRandom(random, 16);
                if (SpecialCharacters)
                {
                    for (int i = 0; i < length; i++)
                    {
                        // With the defaults this gives 31 list characters and one '@', e.g. specialIndex =
                        // 3 puts it fourth.
                        pwd += (i != specialIndex ? chars[NextRandom(random, chars.Count)] : specialChars[NextRandom(random, specialChars.Count)]);
                    }
                }
                else
                {
                    for (int i = 0; i < length; i++)
                    {
                        pwd += chars[NextRandom(random, chars.Count)];
                    }
                }
            }

            return pwd;
        }

        /// <summary>
        /// 取0到maxValue之间的随机数
        /// </summary>
        private static int NextRandom(RandomNumberGenerator random, int maxValue)
        {
            // Four random bytes form an unsigned 32-bit value, which is reduced modulo maxValue to
            // give 0 to maxValue-1. For example, a value of 100 with maxValue 16 gives 4. maxValue
            // must be positive, because zero would divide by zero.
            byte[] buffer = new byte[4];
            random.GetBytes(buffer);
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }

        /// <summary>
        /// 修改配置文件web.config
        /// </summary>
        public static bool ModifyWebConfig(string path, string key, string dbName, string dbUser, string dbpwd)
        {
            string text = string.Empty;
            // The sample.web.config template wins when it is present; otherwise the existing
            // web.config is edited in place. A second run therefore finds the placeholders already
            // replaced and writes the file back unchanged.
            string inpath = File.Exists(string.Format("{0}\\sample.web.config", path)) ? string.Format("{0}\\sample.web.config", path) : string.Format("{0}\\web.config", path);
            using (FileStream fstream = new FileStream(inpath, FileMode.Open))
            {
                using (StreamReader streamReader = new StreamReader(fstream, System.Text.Encoding.UTF8))
                {
                    text = streamReader.ReadToEnd();
                }
            }
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            // Each Replace needs the whole placeholder element to match character for character,
            // spacing included; unmatched text stays as it was and no error is raised. The two
            // connection-string placeholders differ only in catalog name, and both receive the
            // same database, user and password.
            text = text.Replace("<add key=\"enKey\" value=\"加密Key\"/>", string.Format("<add key=\"enKey\" value=\"{0}\"/>", key))
            .Replace("<add key=\"connectionStrings\" value=\"Server=(local);Initial Catalog=xensystem;User ID=sa;password=88888888\"/>",
            string.Format("<add key=\"connectionStrings\" value=\"Server=(local);Initial Catalog={0};User ID={1};password={2}\"/>", dbName, dbUser, dbpwd))
            .Replace("<add key=\"connectionStrings\" value=\"Server=(local);Initial Catalog=rdatacenter;User ID=sa;password=88888888\"/>",
            string.Format("<add key=\"connectionStrings\" value=\"Server=(local);Initial Catalog={0};User ID={1};password={2}\"/>", dbName, dbUser, dbpwd));


            // FileMode.Create creates or truncates web.config. The template is deleted only after
            // the write finishes, so a write that throws leaves the template in place for another
            // run.
            using (FileStream fstream = new FileStream(string.Format("{0}\\web.config", path), FileMode.Create))
            {
                using (StreamWriter streamWriter = new StreamWriter(fstream, System.Text.Encoding.UTF8))
                {
                    streamWriter.Write(text);
                }
            }
            if (File.Exists(string.Format("{0}\\sample.web.config", path)))
            {
                File.Delete(string.Format("{0}\\sample.web.config", path));
            }

            return true;
        }


        /// <summary>
        /// 获取服务器系统类型
        /// </summary>
        public static string GetProductName()
        {
            using (RegistryKey registry = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
            {
                // Reads the ProductName value of the Windows NT CurrentVersion key, which is the
                // edition name of the running Windows.
                return registry.GetValue("ProductName").ToString();
            }
        }


    }
}

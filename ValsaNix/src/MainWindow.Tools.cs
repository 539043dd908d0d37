using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// version.json of a game: the files of the current build and their MD5.
        /// </summary>
        public class PatchList
        {
            public List<PatchFile> UpdFiles { get; set; } = new List<PatchFile>();
        }

        public class PatchFile
        {
            public string Path { get; set; }
            public string Hash { get; set; }
        }

        /// <summary>
        /// Saved sign-in (data.json): the key that names the user's file cache/auth/key.json.
        /// </summary>
        public class Auth<T>
        {
            public T key { get; set; }

            public Auth(T key)
            {
                this.key = key;
            }
        }

        public static void CreateFolder(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        public static void DelFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        public static string BytesToString(long bytes)
        {
            // Divides by 1024, up to ТБ at most: 1536 gives "1.5 КБ", 1023 gives "1023 Б", and
            // -2048 gives "-2 КБ". The decimal separator follows the current culture.
            string[] units = { "Б", "КБ", "МБ", "ГБ", "ТБ" };
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return $"{size:0.##} {units[unit]}";
        }

        private static string ToHex(byte[] bytes)
        {
            // BitConverter gives "0A-FF", which becomes "0aff".
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public static string GetFileHash(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
                return ToHex(md5.ComputeHash(stream));
        }

        public static string GetWinId()
        {
            // The 64-bit view makes a 32-bit process read the same MachineGuid. A missing key or
            // value throws.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey cryptography = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                return cryptography.GetValue("MachineGuid").ToString();
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // The Key must encode to 16, 24 or 32 bytes and the IV to 16, or these assignments
            // throw. Encryption and decryption share this one pair.
            aes.Key = Encoding.UTF8.GetBytes(Key);
            aes.IV = Encoding.UTF8.GetBytes(IV);
            return aes;
        }

        /// <summary>
        /// AES over "winId:unix", as lowercase hex: it stands in the sign-in URL and names
        /// cache/auth/key.json.
        /// </summary>
        public static string CreateEncryptedKey(string winId, int unix)
        {
            // For example, winId "abc" with unix 1700000000 encrypts "abc:1700000000". The output
            // is a multiple of 16 bytes, so of 32 hex chars.
            byte[] plain = Encoding.UTF8.GetBytes(winId + ":" + unix);
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
                return ToHex(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }

        public static string DecryptKey(string text)
        {
            // Two hex chars make one byte: "0aff" gives {0x0A, 0xFF}. A trailing odd char is
            // ignored and a non-hex pair throws. Text from another key or cut short fails the
            // padding check.
            byte[] cipher = new byte[text.Length / 2];
            for (int i = 0; i < cipher.Length; i++)
                cipher[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        }

        /// <summary>
        /// Round trip in ms, or -1 when there is no successful reply or any error.
        /// </summary>
        public static async Task<long> GetIcmpPingAsync(string host, int timeoutMs)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = await ping.SendPingAsync(host, timeoutMs);
                    return reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// When settings.json names another launcher version, downloads the new ValsaNix.exe and
        /// hands it to Updater.exe, which ends this process, replaces its file and starts it.
        /// </summary>
        private async void CheckUpdLauncher()
        {
            try
            {
                string version = Json.launcher.version?.ToString();
                if (String.IsNullOrEmpty(version) || version == Assembly.GetExecutingAssembly().GetName().Version.ToString())
                    return;
                // GetTempFileName creates an empty file, which the download overwrites.
                string temp_file = Path.GetTempFileName();
                using (WebClient webClient = new WebClient())
                    await webClient.DownloadFileTaskAsync(new Uri(update_server_adress + "ValsaNix.exe"), temp_file);
                // Updater.exe gets the new file and this process's name without ".exe", each
                // quoted. It replaces <name>.exe in cur_dir.
                Process.Start(new ProcessStartInfo
                {
                    FileName = Path.Combine(cur_dir, "Updater.exe"),
                    Arguments = "\"" + temp_file + "\" \"" + Process.GetCurrentProcess().ProcessName + "\"",
                    WorkingDirectory = cur_dir
                });
            }
            catch (Exception)
            {
                Trabl("#CUL001");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Windows.Interop;
using System.IO;
using System.Net;
using Microsoft.Win32;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        private async Task<dynamic> GetUserJson()
        {

            string winId = GetWinId();
            // Whole seconds since the Unix epoch. The same value is compared with the downloaded
            // JSON's unix field, so only a response made for this request is accepted.
            int unix = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            string key = CreateEncryptedKey(winId, unix); 
            string link_launcher = domain + "auth/launcher/?&key=" + key;
            // Opens the sign-in link in the default handler through the shell. The result is then
            // looked for under the same key.
            Process.Start(new ProcessStartInfo { FileName = link_launcher, UseShellExecute = true });
            string json_link = domain + "cache/auth/" + key + ".json";
            WebClient client = new WebClient();
            dynamic user_json = null;

            // Polls once per second with no timeout or cancellation. The loop ends only when a
            // response carrying this request's unix value arrives.
            while (true)
            {
                await Task.Delay(1000);
                // A WebException, such as the file not existing yet, is swallowed so polling
                // continues. JSON parse errors are not caught and end the method.
                try
                {
                    byte[] jsonData = await client.DownloadDataTaskAsync(json_link);
                    user_json = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(jsonData));
                }
                catch (WebException){}
                
                // Both sides are compared as strings, so a JSON number 123 matches the local int
                // 123.
                if (user_json != null && user_json.unix.ToString() == unix.ToString()) break; 
            }
            client.Dispose();

            List<string> account_labels = new List<string>();

            // Each label is the decrypted login, with ": " and cha_name appended when cha_name is
            // non-empty.
            foreach (var account in user_json.accounts)
            {
                string account_label = DecryptKey(account.login.ToString());
                if (account.cha_name.ToString() != "")
                {
                    account_label += ": " + account.cha_name.ToString(); 
                }

                account_labels.Add(account_label); 
            }

            text_btn_select_account.Text = "Аккаунт";
            btn_select_accounts_img.Visibility = Visibility.Visible;
            btn_select_accounts_img_web.Visibility = Visibility.Hidden;

            // With no accounts, the button switches to an account-creation prompt with the web
            // icon.
            if (account_labels.Count == 0)
            {
                text_btn_select_account.Text = "Создать игровой аккаунт";
                btn_select_accounts_img.Visibility = Visibility.Hidden;
                btn_select_accounts_img_web.Visibility = Visibility.Visible;
            }

            AccountItemsControl.ItemsSource = account_labels;

            user_data = user_json; //сохраняем
            var data = new Auth<string>(key);
            // The target folder must already exist, or WriteAllText throws.
            File.WriteAllText(System.IO.Path.Combine(cur_dir + "\\data\\" + Json.games[game_id].name, "data.json"), JsonConvert.SerializeObject(data));

            Application.Current.Dispatcher.Invoke(() =>
            {
                var window = Application.Current.MainWindow;

                // Minimizing and restoring a Normal window before Activate helps bring it back in
                // front of the browser that took focus.
                if (window.WindowState == WindowState.Normal)
                {
                    window.WindowState = WindowState.Minimized;
                    window.WindowState = WindowState.Normal;
                }

                window.Show();
                window.Activate();
                window.Focus();
            });
            return user_json;
        }
    }
}

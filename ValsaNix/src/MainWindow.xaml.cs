/*
 * Restores a saved sign-in for the current game and switches the window between a login button and
 * an account picker with an exit button. GenInterface_Authorization reads a key from the game's
 * data.json, downloads the matching record from the server, and lists its accounts. If the file is
 * missing, the record lacks unix, or any step throws, it shows the login view and deletes the file
 * where there is one. btn_authorization_Click awaits GetUserJson, and btn_exit_Click deletes the
 * same file and clears user_data.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Security.Cryptography;
using System.Net;
using sw = System.Windows;
using swm = System.Windows.Media;
using System.Threading.Tasks;
using System.Net.Http;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        private async Task GenInterface_Authorization()
        {
            // The folder is cur_dir\data\ plus the game's name, and btn_exit_Click rebuilds the
            // same path, so the two must change together.
            string data_folder = cur_dir + @"\data\" + Json.games[game_id].name;
            CreateFolder(data_folder);
            string data_path = System.IO.Path.Combine(data_folder, "data.json");
            // With no saved file the user counts as signed out, so only the login grid is shown.
            if (!File.Exists(data_path))
            {
                grid_btn_authorization.Visibility = Visibility.Visible;
                grid_select_account_and_exit.Visibility = Visibility.Hidden;
                return;
            }
            try
            {
                string data_text = Encoding.UTF8.GetString(File.ReadAllBytes(data_path));
                dynamic saved_auth = JsonConvert.DeserializeObject(data_text);
                // The saved key picks the server record under domain's cache/auth path.
                string url = $@"{domain}cache/auth/{saved_auth.key}.json";
                byte[] res;
                using (WebClient webc = new WebClient())
                    res = webc.DownloadData(url);
                dynamic res_data = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(res));
                // A record without unix counts as invalid, and its file is removed so later loads
                // go straight to login.
                if (res_data == null || res_data.unix == null)
                {
                    DelFile(data_path);
                    grid_btn_authorization.Visibility = Visibility.Visible;
                    grid_select_account_and_exit.Visibility = Visibility.Hidden;
                    return;
                }
                List<string> acc = new List<string>();
                foreach (var item in res_data.accounts)
                {
                    // Login "abc" with cha_name "Hero" gives "abc: Hero", and an empty cha_name
                    // leaves just the decrypted login.
                    string text = DecryptKey(item.login.ToString());
                    if (item.cha_name.ToString() != "")
                    {
                        text += ": " + item.cha_name.ToString();
                    }
                    acc.Add(text);
                }
                text_btn_select_account.Text = "Аккаунт";
                btn_select_accounts_img.Visibility = Visibility.Visible;
                btn_select_accounts_img_web.Visibility = Visibility.Hidden;
                // With no accounts the button switches to the create-account text and the web
                // icon.
                if (acc.Count == 0)
                {
                    text_btn_select_account.Text = "Создать игровой аккаунт";
                    btn_select_accounts_img.Visibility = Visibility.Hidden;
                    btn_select_accounts_img_web.Visibility = Visibility.Visible;
                }
                AccountItemsControl.ItemsSource = acc;
                // user_data holds the whole server record, and btn_exit_Click clears it.
                user_data = res_data;
                grid_btn_authorization.Visibility = Visibility.Hidden;
                grid_select_account_and_exit.Visibility = Visibility.Visible;

            }
            catch
            {
                // A failed read, download or parse, or a missing field, lands here and falls back
                // to the login view.
                DelFile(data_path);
                grid_btn_authorization.Visibility = Visibility.Visible;
                grid_select_account_and_exit.Visibility = Visibility.Hidden;
            }
        }

        private async void btn_authorization_Click(object sender, RoutedEventArgs e)
        {
            await GetUserJson();
        }

        /// <summary>
        /// Signs out: the saved sign-in goes, and the login button comes back.
        /// </summary>
        private void btn_exit_Click(object sender, RoutedEventArgs e)
        {
            DelFile(System.IO.Path.Combine(cur_dir + @"\data\" + Json.games[game_id].name, "data.json"));
            user_data = null;
            grid_btn_authorization.Visibility = Visibility.Visible;
            grid_select_account_and_exit.Visibility = Visibility.Hidden;
        }
    }
}

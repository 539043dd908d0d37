using System;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        private async void RunGame()
        {
            var parameters = "";

            var selected_name = text_btn_select_account.Text;

            string[] crypt = ((string)Json.games[game_id].proxy[this.currentChannelIndex].ip).Split(':');
            string password = crypt[0];
            string user = crypt[1];

            parameters += " tom:" + password + "," + user;


            if (user_data?.accounts != null)
            {
                foreach (var i in user_data.accounts)
                {
                    string name = (string)DecryptKey(i.login.ToString());
                    string cha_name = name + ": " + i.cha_name;


                    if (name == selected_name)
                    {
                        string pass = (string)DecryptKey(i.password.ToString());
                        parameters = " tom:" + password + "," + user + "," + name + "," + pass;
                        break;
                    }
                    else if (cha_name == selected_name)
                    {
                        string pass = (string)DecryptKey(i.password.ToString());
                        parameters = string.Format(" tom:{0},{1},{2},{3},{4}", password, user, name, pass, (object)i.cha_name);
                        break;
                    }
                }
            }

            string locale = "RU";
            if (text_btn_select_lang.Text == "Язык: EN")
            {
                locale = "EN";
            }
            parameters += " locale:" + locale;

            await Task.Run(() =>
            {
                try
                {
                    Cmd("start system\\Game.exe gqsvxipnq" + parameters, 0);
                }
                catch (Exception)
                {
                    Cmd("start system\\Game.exe gqsvxipnq" + parameters, 0);
                }
            });
        }

        private void btn_select_lang_Click(object sender, RoutedEventArgs e)
        {
            text_btn_select_lang.Text = text_btn_select_lang.Text == "Язык: RU" ? "Язык: EN" : "Язык: RU";
        }
    }
}

/*
 * Builds the game client's command line from the selected channel's proxy address, the account
 * picked in the UI and the language toggle, then starts the client off the UI thread. Stored
 * logins and passwords are decrypted only to build the argument for the matching account. The
 * language button flips a label that RunGame reads back to choose the locale.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http;
using System.Text.RegularExpressions;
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

            // The proxy entry must hold "host:port". Without a colon, address[1] throws.
            string[] address = ((string)Json.games[game_id].proxy[this.currentChannelIndex].ip).Split(':');
            string host = address[0];
            string port = address[1];

            // This host-and-port argument stays when no stored account matches the selection.
            parameters += " " + QuoteArgument("tom:" + host + "," + port);


            if (user_data?.accounts != null)
            {
                foreach (var account in user_data.accounts)
                {
                    string name = DecryptKey(account.login.ToString());
                    string account_label = name + ": " + account.cha_name;


                    // The selection is either a bare login or the label "login: character". For
                    // example, login "ann" with character "Mage" matches "ann: Mage", which adds
                    // the character as a fifth field.
                    if (name == selected_name)
                    {
                        string pass = DecryptKey(account.password.ToString());
                        // Assigning here, rather than appending, replaces the host-only argument.
                        parameters = " " + QuoteArgument("tom:" + host + "," + port + "," + name + "," + pass);
                        break;
                    }
                    else if (account_label == selected_name)
                    {
                        string pass = DecryptKey(account.password.ToString());
                        parameters = " " + QuoteArgument(string.Format("tom:{0},{1},{2},{3},{4}", host, port, name, pass, (object)account.cha_name));
                        break;
                    }
                }
            }

            string locale = "RU";
            // Any label other than exactly "Язык: EN" leaves the locale as RU.
            if (text_btn_select_lang.Text == "Язык: EN")
            {
                locale = "EN";
            }
            parameters += " locale:" + locale;
            var game_start = new ProcessStartInfo(game_path + "system\\Game.exe", "gqsvxipnq" + parameters) { WorkingDirectory = game_path, UseShellExecute = false };

            await Task.Run(() =>
            {
                try
                {
                    // A failed start is tried once more with the same start info before Trabl
                    // reports the code.
                    Process.Start(game_start);
                }
                catch (Exception)
                {
                    try
                    {
                        Process.Start(game_start);
                    }
                    catch (Exception)
                    {
                        // Without a shell nothing else reports a game that can't start.
                        Trabl("#RG001");
                    }
                }
            });
        }

        /// <summary>
        /// One argument of the game's command line: as it is when it holds no space, tab or quote,
        /// else in quotes, with each quote escaped and the backslashes before it or at the end doubled.
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return arg;
            // For example, a b\ becomes "a b\\", and a "b becomes "a \"b".
            return "\"" + Regex.Replace(Regex.Replace(arg, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
        }

        private void btn_select_lang_Click(object sender, RoutedEventArgs e)
        {
            // Any text other than "Язык: RU" resets the label to RU.
            text_btn_select_lang.Text = text_btn_select_lang.Text == "Язык: RU" ? "Язык: EN" : "Язык: RU";
        }
    }
}

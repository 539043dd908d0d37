/*
 * Installs the selected game. Button_Game_Click fixes the local folder and server path.
 * InstallGame checks that the game is active, empties its folder and starts an asynchronous
 * download of a zip named by a version JSON on the server. The completion handler unpacks that zip
 * on a worker thread while a self-rescheduling poller copies progress into the UI. The static
 * fields game_path, ftp_path and games_working, plus unpack_status, percent and lenght_zip, carry
 * state between these steps, so Button_Game_Click must run first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Threading;
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        public static readonly string domain_ru = "https://game-portal.example/";
        public static readonly string domain_en = "https://www.game-portal.example/";
        /// <summary>
        /// Static field initializers in this file run top to bottom, so domain_ru and domain_en
        /// already hold their values when PickFastDomainSync is called; the same holds for the two
        /// update addresses and PickFastCdnSync.
        /// </summary>
        public static string domain = PickFastDomainSync();
        public static readonly string update_server_adress_ru = "https://updates-ru.example/";
        public static readonly string update_server_adress_en = "https://updates-en.example/";
        public static string update_server_adress = PickFastCdnSync();
        /// <summary>
        /// Index into Json.games that every lookup in this file uses: the availability check, the
        /// folder name and the server path.
        /// </summary>
        public static int game_id = 0;

        public static string cur_dir = Directory.GetCurrentDirectory();
        public static string games_dir = cur_dir + "\\games";
        /// <summary>
        /// Set to 1 while an install is in progress and back to 0 when the download fails or
        /// unpacking finishes.
        /// </summary>
        public static int games_working = 0;
        public static string game_path = "";
        public static string ftp_path = "";

        public class UserData
        {
            public string unix { get; set; }
            public string win_id { get; set; }
            public string email { get; set; }
            public List<Account> accounts { get; set; } = new List<Account>();
        }

        public class Account
        {
            public string login { get; set; }
            public string password { get; set; }
            public string cha_name { get; set; }
        }

        private static readonly string Key = "KEY_PLACEHOLDER_";
        private static readonly string IV = "IV_PLACEHOLDER__";

        private async void InstallGame()
        {
            // An active value of "0" only shows a notice popup; any other value goes on to
            // install.
            if (Json.games[game_id].active == "0")
            {
                List<string[]> popUp = new List<string[]>
                {
                    new[]{"pop_up__title","Игра недоступна"},
                    new[]{"pop_up__text","На данный момент игру установить нельзя. Следите за новостями."},
                    new[]{"pop_up__desc","Лаунчер находится на открытом beta - тестировании. Если вы столкнулись с проблемой, пожалуйста, напишите нам в Поддержку."}
                };
 
                GenPopUp(popUp);
            }

            else
            {
                CreateFolder(games_dir);
                
                games_working = 1;

                Button_Game.Visibility = Visibility.Hidden;
                install_game.Visibility = Visibility.Visible;

                // Whole seconds since the Unix epoch, truncated to int; for example, 1.5 hours
                // after midnight on 1 January 1970 gives 5400.
                unix_start = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

                InstallTitle.Text = "Подготовка";
                InstallDesc.Text = "Подготовка к загрузке...";
                await Task.Run(() =>
                {
                    try
                    {
                        // The old game folder is removed recursively and recreated empty on a
                        // worker thread, so the UI stays responsive; a failure is reported as
                        // #IG002 and the method still goes on to the download.
                        if (Directory.Exists(game_path))
                            Directory.Delete(game_path, true);
                        CreateFolder(game_path);
                    }

                    catch (Exception)
                    {
                        Trabl("#IG002");
                    }
                });

                try
                {
                    InstallTitle.Text = "Загрузка";

                    // The archive's file name comes from the HashZip value of this version JSON,
                    // so the download follows whatever the server currently lists.
                    dynamic response = GetJson(ftp_path + "compressed/client/" + "ver_ZipClient.json");

                        
                    string url = ftp_path + "compressed/client/" + (response.HashZip.ToString() + ".zip");

                    // DownloadFileAsync is started from the UI thread, so WebClient raises its
                    // progress and completion events on that thread, which lets both handlers set
                    // controls directly; a failure building the URL or starting the download is
                    // reported as #IG003.
                    WebClient webClient = new WebClient();
                    webClient.DownloadProgressChanged += DownloadGameProgressChanged;
                    webClient.DownloadFileCompleted += DownloadGameCompleted;


                    webClient.DownloadFileAsync(new Uri(url), game_path + "\\game.zip");
                }
                catch (Exception)
                {
                    Trabl("#IG003");
                }
            }

        }

        private void DownloadGameProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            InstallProgressBar.Value = e.ProgressPercentage;
            InstallTitle.Text = $"Загрузка ({e.ProgressPercentage}%)";
            InstallDesc.Text = $"{BytesToString(e.BytesReceived)} / {BytesToString(e.TotalBytesToReceive)}";
        }

        private async void ShowUnpackProgress()
        {
            // Polls every 50 ms by calling itself again after an awaited sleep, until
            // DownloadGameCompleted sets the "STOP PROC" value; each call returns at its await, so
            // the recursion does not deepen the stack.
            if (unpack_status != "STOP PROC")
            {
                InstallDesc.Text = unpack_status ?? "";

                // Progress is compressed bytes reached over the zip file size: with percent at
                // 45,000,000 and lenght_zip at 90,000,000 the bar shows 50; requiring both to be
                // positive also avoids dividing by zero.
                if (percent > 0 && lenght_zip > 0)
                {
                    InstallTitle.Text = $"Установка ({(int)(percent * 100 / lenght_zip)}%)";
                    InstallProgressBar.Value = (int)(percent * 100 / lenght_zip);
                }

                await Task.Run(() => { Thread.Sleep(50); });

                ShowUnpackProgress();
            }
        }

        private async void DownloadGameCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled download reports #DGC003, clears the busy flag and restores
            // the game button without unpacking.
            if (e.Error != null || e.Cancelled)
            {
                Trabl("#DGC003");
                games_working = 0;
                install_game.Visibility = Visibility.Hidden;
                Button_Game.Visibility = Visibility.Visible;
                return;
            }

            Button_Game.Visibility = Visibility.Hidden;
            install_game.Visibility = Visibility.Visible;

            InstallTitle.Text = "Установка";

            string path_to_zip = game_path + "game.zip";

            unpack_status = "";
            // percent is zeroed before the poller starts, so its positive check leaves the bar
            // alone until the first entry is counted.
            percent = 0;
            ShowUnpackProgress();

            FileInfo fileInfo = new FileInfo(path_to_zip);

            lenght_zip = fileInfo.Length;
            await Task.Run(() =>
            {
                try
                {
                    using (ZipArchive archive = ZipFile.Open(path_to_zip, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            try
                            {
                                unpack_status = "(" + BytesToString(entry.CompressedLength) + ") " + entry.Name;
                                // Adds each entry's compressed size as it is reached; the worker
                                // thread writes these fields while the UI poller reads them.
                                percent += entry.CompressedLength;
                            }
                            catch (Exception)
                            {
                            }

                            // Entries for which IsInsideGamePath returns false are skipped and not
                            // extracted, though their size has already been counted.
                            if (!IsInsideGamePath(game_path + entry.FullName))
                            {
                                continue;
                            }

                            try
                            {
                                // ExtractToFile without an overwrite flag throws if the target
                                // exists, so any old file is deleted first and its parent folder
                                // created; errors here are ignored, and if extraction then throws,
                                // the outer catch reports #DGC001 and the remaining entries are
                                // not unpacked.
                                DelFile(game_path + entry.FullName);
                                CreateFolder(Path.GetDirectoryName(game_path + entry.FullName));
                            }
                            catch (Exception)
                            {
                            }

                            // A directory entry has no name; its folder was made above.
                            if (entry.Name != "")
                                ZipFileExtensions.ExtractToFile(entry, game_path + entry.FullName);
                        }
                    }
                }
                catch (Exception)
                {
                    Trabl("#DGC001");
                }


                try
                {
                    // Deletion is repeated until the archive is gone; an exception ends the loop
                    // and is reported as #DGC002.
                    while (File.Exists(path_to_zip))
                    {
                        File.Delete(path_to_zip);
                    }
                }
                catch (Exception)
                {
                    Trabl("#DGC002");
                }
            });

            // Stops the poller, then marks the game as installed by switching the button to the
            // RunUpdateAndGame tag that Button_Game_Click dispatches on.
            unpack_status = "STOP PROC";

            InstallTitle.Text = "";
            InstallDesc.Text = "";

            Button_Game.Content = "Играть";
            Button_Game.Tag = "RunUpdateAndGame";

            games_working = 0;

            install_game.Visibility = Visibility.Hidden;
            Button_Game.Visibility = Visibility.Visible;
        }

        private void Button_Settings_Click(object sender, RoutedEventArgs e)
        {
            if (MenuAccount.Visibility == Visibility.Hidden)
                MenuAccount.Visibility = Visibility.Visible;
            else
                MenuAccount.Visibility = Visibility.Hidden;
        }

        private void Button_Game_Click(object sender, RoutedEventArgs e)
        {
            // Both paths are rebuilt from the selected game's name on every click, before either
            // handler runs, since the install and unpack code read them; game_path keeps a
            // trailing backslash so entry names are appended directly.
            game_path = games_dir + "\\" + Json.games[game_id].name + "\\";
            ftp_path = update_server_adress + "games/" + Json.games[game_id].name + "/";
            // A tag other than these two does nothing.
            if ((string)Button_Game.Tag == "Install")
                InstallGame();
            else if ((string)Button_Game.Tag == "RunUpdateAndGame")
                RunUpdateAndGame();
        }
    }
}

/*
 * Handles the account picker and the toggle that puts a d3d8.dll into the selected game's system
 * folder. Picking an account copies its button caption onto the main account button and closes the
 * popup. With no accounts listed, the account button opens the domain address instead. Checking
 * the extra box downloads the DLL from the update server and unchecking it deletes it;
 * GenInterface_ExtraCheckbox also deletes any copy already present. All three build the DLL path
 * the same way, and every download or delete failure shows the same popup.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        private void AccountButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // The caption is the first TextBlock inside btnAccount's Grid content; if none is
                // found the caption stays unchanged, but the popup still closes.
                TextBlock btn_label = (btnAccount.Content as Grid).Children.OfType<TextBlock>().FirstOrDefault();
                if (btn_label != null)
                {
                    btn_label.Text = btn.Content.ToString();
                }

                popupAccount.IsOpen = false;
            }
        }

        /// <summary>
        /// Opens the account list; with no game account the portal opens, where one is created.
        /// </summary>
        private void btnAccount_Click(object sender, RoutedEventArgs e)
        {
            if (AccountItemsControl.Items.Count == 0)
                System.Diagnostics.Process.Start(domain);
            else
                popupAccount.IsOpen = true;
        }

        private void extra_checkbox_Checked(object sender, RoutedEventArgs e)
        {
            DownloadDllAsync();
        }

        private void extra_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            DeleteDll();
        }
        private async void GenInterface_ExtraCheckbox()
        {
            // For example, games_dir C:\Games and game name X give C:\Games\X\system\d3d8.dll.
            string dllPath = games_dir + "\\" + Json.games[game_id].name + "\\system\\d3d8.dll"; // Локальный путь сохранения DLL

            // Сразу удаляем DLL если она есть.
            if (File.Exists(dllPath))
            {
                DeleteDll();
            }
        }

        private async void DownloadDllAsync()
        {
            string dllPath = games_dir + "\\" + Json.games[game_id].name + "\\system\\d3d8.dll"; // Локальный путь сохранения DLL
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string dl = update_server_adress + "d3d8.dll";
                    using (Stream dllStream = await client.GetStreamAsync(dl))
                    {
                        // Creates the system folder if it is missing; FileMode.Create then
                        // overwrites any existing DLL, and FileShare.None makes the open fail
                        // while another process has the file open.
                        Directory.CreateDirectory(Path.GetDirectoryName(dllPath) ?? string.Empty);
                        using (FileStream fileStream = new FileStream(dllPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                        {
                            await dllStream.CopyToAsync(fileStream);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the request, the folder creation or the write lands here and
                // shows a popup telling the user to close the game or restart the PC.
                List<string[]> popup_obj_fixed = new List<string[]>();
                popup_obj_fixed.Add(new string[2] { "pop_up__title", "Ошибка!" });
                popup_obj_fixed.Add(new string[2] { "pop_up__text", "Выключите игру, прежде чем изменить настройку." });
                popup_obj_fixed.Add(new string[2] { "pop_up__desc", "Если игра выключена, то перезапустите ПК." });
                GenPopUp(popup_obj_fixed);
            }

        }

        private void DeleteDll()
        {
            string dllPath = games_dir + "\\" + Json.games[game_id].name + "\\system\\d3d8.dll"; // Локальный путь

            try
            {
                // A missing file is not an error, so unchecking with no DLL present does nothing.
                if (File.Exists(dllPath))
                {
                    File.Delete(dllPath); // Удаляем DLL
                }
            }
            catch (Exception)
            {
                List<string[]> popup_obj_fixed = new List<string[]>();
                popup_obj_fixed.Add(new string[2] { "pop_up__title", "Ошибка!" });
                popup_obj_fixed.Add(new string[2] { "pop_up__text", "Выключите игру, прежде чем изменить настройку." });
                popup_obj_fixed.Add(new string[2] { "pop_up__desc", "Если игра выключена, то перезапустите ПК." });
                GenPopUp(popup_obj_fixed);
            }
        }
    }
}

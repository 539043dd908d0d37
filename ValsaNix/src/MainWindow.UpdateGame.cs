/*
 * Checks a game's files against a server list of paths and hashes, downloads and unpacks each file
 * that differs, then starts the game through RunGame and packs any crash dumps found under the
 * game folder. RunUpdateAndGame drives this whole sequence on the UI thread. Only file downloads,
 * extraction and compression run on worker tasks through await, and the install_game panel
 * replaces Button_Game while work is in progress. IsInsideGamePath guards every patch path, so
 * only files that resolve under game_path are checked or written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Newtonsoft.Json;
using System.Net.Http;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The update stage and the dump stage each catch their own errors, so a failed version
        /// list, download or dump step still lets the method reach RunGame or the button restore at
        /// the end.
        /// </summary>
        public async void RunUpdateAndGame()
        {

            // Проверка, что игра доступна в данноме лаунчере
            if (Json["games"][game_id].active == "0")
            {
                // Each pair is a key followed by its text and is handed to GenPopUp; nothing is
                // updated or launched while the game is marked inactive.
                var popUp = new List<string[]>
                {
                    new string[] { "pop_up__title", "Игра недоступна" },
                    new string[] { "pop_up__text", "На данный момент игру запустить нельзя. Следите за новостями." },
                    new string[] { "pop_up__desc", "Лаунчер находится на открытом beta - тестировании. Если вы столкнулись с проблемой, пожалуйста, напишите нам в Поддержку." }
                };
                GenPopUp(popUp);
                return;
            }

            // Подготвка окна к проверке обновления игры 
            InstallTitle.Text = "Проверка...";
            // Set before any network work; it is reset to 0 on two exits: the running-game exit
            // and the normal end of the method.
            games_working = 1;
            Button_Game.Visibility = Visibility.Hidden;
            install_game.Visibility = Visibility.Visible;

            // Assigned up front so the variable is set even when the download below throws and
            // Trabl is called with RUAG001.
            PatchList patch_list = new PatchList();
            // Получение списка патчей с сервера
            try
            { 
                WebClient wc = new WebClient();
                // The URL is update_server_adress + "games/<name>/version.json", where name comes
                // from the game's entry in Json. DownloadData blocks until the whole body arrives,
                // and the body is then decoded as UTF-8 and deserialized.
                patch_list = JsonConvert.DeserializeObject<PatchList>(Encoding.UTF8.GetString(wc.DownloadData(update_server_adress + "games/" + Json["games"][game_id].name + "/version.json")));
            }
            catch (Exception)
            {
                Trabl("RUAG001");
            }

            try
            {
                // Проверка нужно ли обновляться
                int count_of_needs_update = 0;
                // The first pass only counts mismatches, so the running-game check below happens
                // before any file is touched; as a result, each hash is computed again in the
                // second pass.
                foreach (var patch_file in patch_list.UpdFiles)
                {
                    // This is plain concatenation, so the separator between game_path and the
                    // patch path must come from one of the two strings.
                    var file_path = game_path + patch_file.Path;
                    // Entries that resolve outside game_path, for example through ".." segments,
                    // are skipped here and again in the download loop.
                    if (!IsInsideGamePath(file_path))
                    {
                        continue;
                    }
                    // A file is outdated when it is missing or when its GetFileHash result is not
                    // exactly equal to the listed hash string.
                    if (!File.Exists(file_path) || GetFileHash(file_path) != patch_file.Hash)
                    {
                        count_of_needs_update += 1;
                    }
                }
                if (count_of_needs_update > 0)
                {
                    // Process names are matched without the .exe extension, so any running process
                    // named Game is found, whatever folder it was started from.
                    var processes = System.Diagnostics.Process.GetProcessesByName("Game");
                    if (processes.Length > 0)
                    {
                        // Сообщение о том, что игра не обновлена именно потому, что запущена. 
                        var popUp = new List<string[]>
                        {
                            new string[] { "pop_up__title", "Не удалось обновить игру" },
                            new string[] { "pop_up__text", "Пожалуйста, закройте игру перед обновлением.\n\nЕсли игра уже закрыта, проверьте, что процесс Game.exe не запущен в Диспетчере задач. Если процесс запущен, завершите его перед обновлением или перезапустите ПК." }
                        };
                        GenPopUp(popUp);
                        RunGame(); // Открытие игры несмотря на то, что игра не обновлена до конца
                        Button_Game.Content = "Играть"; // Возврат кнопки
                        Button_Game.Tag = "RunUpdateAndGame";

                        install_game.Visibility = Visibility.Hidden;
                        Button_Game.Visibility = Visibility.Visible;

                        // This exit restores the button and the flag itself because it returns
                        // before the common tail at the end of the method.
                        games_working = 0;
                        return;
                    }

                    // Files are handled one at a time, and each download is awaited before the
                    // next file is checked.
                    foreach (var patch_file in patch_list.UpdFiles)
                    {
                        // Описание, какой файл скачивается
                        InstallTitle.Text = "Обновление...";
                        var file_path = game_path + patch_file.Path;

                        if (!IsInsideGamePath(file_path))
                        {
                            continue;
                        }

                        if (!File.Exists(file_path) || GetFileHash(file_path) != patch_file.Hash)
                        {
                            InstallDesc.Text = Path.GetFileName(file_path);
                            CreateFolder(Path.GetDirectoryName(file_path));
                            // The old file goes to DelFile before extraction because
                            // ExtractToDirectory, called without an overwrite flag, throws when a
                            // file it would create already exists.
                            DelFile(file_path);
                            // The archive is saved beside its target: "...\bin\a.dll" downloads as
                            // "...\bin\a.dll.zip" and is extracted into "...\bin", so the
                            // archive's entry must carry the file's final name at its root.
                            string filename = file_path + ".zip";
                            string path_file = Path.GetDirectoryName(filename);
                            Random rnd = new Random();
                            // A random query number is appended so that every request URL differs.
                            string pf_file_path = ftp_path + "compressed/upd_files/" + patch_file.Path + ".zip" + "?random=" + rnd.Next();

                            // Download, extraction and removal of the archive run on a worker
                            // thread, and the loop resumes on the UI thread after each file.
                            await Task.Run(() =>
                            {
                                CreateFolder(path_file);
                                WebClient wc = new WebClient();
                                wc.DownloadFile(new Uri(pf_file_path), filename);
                                System.IO.Compression.ZipFile.ExtractToDirectory(filename, path_file);
                                File.Delete(filename);
                            });
                        }
                    }
                }
            }
            catch(Exception)
            {
                // An error in either pass, including one rethrown by await from a worker task,
                // stops the remaining downloads; the game is still launched below.
                Trabl("RUAG002");
            }

            RunGame();

            try
            {
                // A missing dumps folder skips straight to the minimize step at the end.
                string dumpsFolder = Path.Combine(game_path, "dumps");
                if (Directory.Exists(dumpsFolder))
                {
                    // Проверяем, есть ли уже готовые архивы
                    var existingZips = Directory.GetFiles(dumpsFolder, "*.zip");
                    // Existing archives take precedence: new .dmp files are not packed while any
                    // .zip remains in the folder.
                    if (existingZips.Length > 0)
                    {
                        // Архивы уже есть — просто встречаем игрока
                        Button_Game.Content = "Играть";
                        Button_Game.Tag = "RunUpdateAndGame";
                        Button_Game.Visibility = Visibility.Visible;
                        install_game.Visibility = Visibility.Hidden;

                        var popUp = new List<string[]>
                        {
                            new string[] { "pop_up__title", "Информация" },
                            new string[] { "pop_up__text", "Найдены архивы с отчётами об ошибках. Просим вас направить их нам для дальнейшего анализа.\n\nПосле отправки удалите архивы, чтобы освободить место и убрать это сообщение.\n\nЕсли благодаря вашему содействию мы сможем устранить выявленные ошибки, вы получите бонус." },
                            new string[] { "pop_up__desc", $"Расположение архивов: {dumpsFolder}" }
                        };
                        GenPopUp(popUp);

                        var openDumpsButton = new Button
                        {
                            Content = "Открыть папку с отчётами",
                            Margin = new Thickness(5),
                            Padding = new Thickness(10, 5, 10, 5)
                        };
                        // The handler captures dumpsFolder, so the button keeps opening the same
                        // folder after this method has returned.
                        openDumpsButton.Click += (s, e) =>
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = "explorer.exe",
                                Arguments = $"\"{dumpsFolder}\"",
                                UseShellExecute = true
                            });
                        };
                        StackPopUp.Children.Add(openDumpsButton);

                        var supportButton = new Button
                        {
                            Content = "Служба Поддержки",
                            Margin = new Thickness(5),
                            Padding = new Thickness(10, 5, 10, 5)
                        };
                        supportButton.Click += (s, e) =>
                        {
                            // The link is read at click time; if the game entry has no support
                            // value, the click does nothing.
                            var support_url = Json["games"][game_id]?.support?.ToString();
                            if (!String.IsNullOrEmpty(support_url))
                            {
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(support_url) { UseShellExecute = true });
                            }
                        };
                        StackPopUp.Children.Add(supportButton);

                        // Показываем окно, если оно свёрнуто
                        this.Show();
                        // Unlike the normal end, which minimizes the window, these exits bring it
                        // to the front so the notice is seen.
                        this.WindowState = WindowState.Normal;
                        this.Activate();
                        return;
                    }

                    // Архивов нет, но есть дампы — создаём их
                    var dumpFiles = Directory.GetFiles(dumpsFolder, "*.dmp").ToList();
                    // This branch is reached only when the folder holds no .zip, so each
                    // ZipFile.Open in Create mode below starts from a file name that does not
                    // exist yet.
                    if (dumpFiles.Count > 0)
                    {
                        InstallTitle.Text = "Сжатие отчётов об ошибках";
                        install_game.Visibility = Visibility.Visible;
                        Button_Game.Visibility = Visibility.Hidden;

                        // Progress is counted in dumps: with 3 dumps, the bar reads 1, 2 and 3 of
                        // 3 as each one starts.
                        InstallProgressBar.Maximum = dumpFiles.Count;
                        InstallProgressBar.Value = 0;

                        for (int i = 0; i < dumpFiles.Count; i++)
                        {
                            string dumpFile = dumpFiles[i];
                            InstallProgressBar.Value = i + 1;
                            string fileName = Path.GetFileName(dumpFile);
                            InstallDesc.Text = fileName;
                            // Yielding lets the UI draw the new bar value and file name before
                            // compression begins.
                            await Task.Yield();

                            // Each dump gets its own archive with the same base name; for example,
                            // crash01.dmp becomes crash01.zip, holding one entry named
                            // crash01.dmp.
                            string zipPath = Path.Combine(dumpsFolder, Path.GetFileNameWithoutExtension(fileName) + ".zip");
                            await Task.Run(() =>
                            {
                                using (var archive = System.IO.Compression.ZipFile.Open(zipPath, System.IO.Compression.ZipArchiveMode.Create))
                                {
                                    archive.CreateEntryFromFile(dumpFile, fileName, System.IO.Compression.CompressionLevel.Optimal);
                                }
                            });

                            // A dump that cannot be deleted stays in place, but its archive now
                            // exists, so the next run takes the archive branch instead of packing
                            // it again.
                            try { File.Delete(dumpFile); } catch { }
                        }

                        Button_Game.Content = "Играть";
                        Button_Game.Tag = "RunUpdateAndGame";
                        Button_Game.Visibility = Visibility.Visible;
                        install_game.Visibility = Visibility.Hidden;

                        var popUp = new List<string[]>
                        {
                            new string[] { "pop_up__title", "Информация" },
                            new string[] { "pop_up__text", "Отчёты об ошибках успешно упакованы в архив. Просим вас направить их нам для дальнейшего анализа.\n\nПосле отправки удалите архивы, чтобы освободить место и убрать это сообщение.\n\nЕсли благодаря вашему содействию мы сможем устранить выявленные ошибки, вы получите бонус." },
                            new string[] { "pop_up__desc", $"Расположение архивов: {dumpsFolder}" }
                        };
                        GenPopUp(popUp);

                        var openDumpsButton = new Button
                        {
                            Content = "Открыть папку с отчётами",
                            Margin = new Thickness(5),
                            Padding = new Thickness(10, 5, 10, 5)
                        };
                        openDumpsButton.Click += (s, e) =>
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = "explorer.exe",
                                Arguments = $"\"{dumpsFolder}\"",
                                UseShellExecute = true
                            });
                        };
                        StackPopUp.Children.Add(openDumpsButton);

                        var supportButton = new Button
                        {
                            Content = "Служба Поддержки",
                            Margin = new Thickness(5),
                            Padding = new Thickness(10, 5, 10, 5)
                        };
                        supportButton.Click += (s, e) =>
                        {
                            string support_url = Json["games"][game_id]?.support?.ToString();
                            if (!String.IsNullOrEmpty(support_url))
                            {
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(support_url) { UseShellExecute = true });
                            }
                        };
                        StackPopUp.Children.Add(supportButton);

                        // Показываем окно, если оно свёрнуто
                        this.Show();
                        this.WindowState = WindowState.Normal;
                        this.Activate();
                        return;
                    }
                }
            }
            catch (Exception) { }

            // This is the normal end when no dump notice was shown: the window is minimized after
            // launch, and the button and flag are restored for the next click.
            WindowState = WindowState.Minimized; // Сворачивание окна

            // Возврат кнопки
            Button_Game.Content = "Играть";
            Button_Game.Tag = "RunUpdateAndGame";
            install_game.Visibility = Visibility.Hidden;
            Button_Game.Visibility = Visibility.Visible;
            games_working = 0;
        }

        /// <summary>
        /// Both paths are resolved to absolute form before a case-insensitive prefix test, so ".."
        /// segments and relative parts are normalized first.
        /// </summary>
        private bool IsInsideGamePath(string file_path)
        {
            // An empty or null game_path stands for the current working directory.
            string basePath = Path.GetFullPath(String.IsNullOrEmpty(game_path) ? "." : game_path);
            // The trailing separator keeps a sibling folder from matching: "C:\Games\X2\a.dll"
            // passes a bare prefix test against "C:\Games\X" but fails against "C:\Games\X\".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // For example, game_path "C:\Games\X" with patch path "\..\Y\a.dll" resolves to
            // "C:\Games\Y\a.dll", which lacks the prefix, so the method returns false.
            return Path.GetFullPath(file_path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Handles the launcher window's own chrome and menus: bottom-menu clicks, game switching, a
 * content-driven pop-up, error notices, and removal of game folders no longer listed in
 * Json.games. The games_working flag set to 1 blocks both reinstalling and switching games and
 * shows a wait pop-up instead. GenPopUp fills and shows the pop-up, and FormBtnClosePopUp empties
 * and hides it. The cleaningOldFolders flag keeps one folder cleanup from starting while another
 * is running.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Windows.Threading;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Branches on the runtime type of the clicked element. A Border, or any Run not named
        /// "reinstall", opens its Tag string with Process.Start. A Run named "reinstall" starts a
        /// reinstall. Any other sender reports an error code.
        /// </summary>
        private void BottomMenu_ClickOnItem_border(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType().ToString() == "System.Windows.Controls.Border")
            {
                Process.Start((String)((Border)sender).Tag);
            }
            else if (sender.GetType().ToString() == "System.Windows.Documents.Run")
            {
                Run r = (Run)sender;
                if (r.Name == "reinstall")
                {
                    // A value of 1 means an install or fix is already under way, so only the wait
                    // pop-up is shown.
                    if (games_working == 1)
                    {
                        List<String[]> pop_up_event = new List<string[]>();
                        pop_up_event.Add(new String[] { "pop_up__title", "Пожалуйста, подождите" });
                        pop_up_event.Add(new String[] { "pop_up__text", "На данный момент у Вас уже запущен процесс автоисправления. Нужно дождаться окончания процесса." });
                        pop_up_event.Add(new String[] { "pop_up__desc", "Лаунчер находится на открытом beta - тестировании. Если вы столкнулись с проблемой, пожалуйста, напишите нам в Поддержку." });
                        GenPopUp(pop_up_event);
                    }
                    else
                    {
						// Both paths come from the selected game's name before InstallGame runs.
						// For a game named "X", game_path is games_dir + "\X\" and ftp_path is
						// update_server_adress + "games/X/".
						game_path = games_dir + "\\" + Json.games[game_id].name + "\\";
						ftp_path = update_server_adress + "games/" + Json.games[game_id].name + "/";
						InstallGame();
                    }
                }
                else
                {
                    Process.Start((String)r.Tag);
                }
            }
            else
            {
                Trabl("#BMCOI01_b");
            }
            
        }
		/// <summary>
		/// Each entry is a pair of style key and value. The key also picks a Style from the window
		/// Resources. "pop_up__progressbar" adds a ProgressBar named by the value, "clouse_pop_up"
		/// with "Hidden" hides the close button, and any other key adds a TextBlock. Old content is
		/// cleared first, and entries appear in list order.
		/// </summary>
		public  void GenPopUp(List<String[]> PopUp_Content){
			StackPopUp.Children.Clear();
			foreach (String[] pop_up_parts in PopUp_Content)
			{
				if(pop_up_parts[0] == "pop_up__progressbar"){
					StackPopUp.Children.Add(new System.Windows.Controls.ProgressBar() { Style = Resources[pop_up_parts[0]] as Style, Name = pop_up_parts[1] });
				}else if(pop_up_parts[0] =="clouse_pop_up" && pop_up_parts[1] =="Hidden")
                {
                    clouse_pop_up.Visibility = System.Windows.Visibility.Hidden;
                }
                else{
					StackPopUp.Children.Add(new System.Windows.Controls.TextBlock() { Style = Resources[pop_up_parts[0]] as Style, Text = pop_up_parts[1] });
				}
			}
            pop_up.Visibility = System.Windows.Visibility.Visible;
		}
		public void BottomMenu_ChengeGame(object sender, EventArgs eventArgs){
			// Senders that are not toggle buttons are ignored.
			if (sender.GetType().ToString()== "System.Windows.Controls.Primitives.ToggleButton"){
				if(games_working == 1){
					List<String[]> pop_up_event = new List<String[]>();
					pop_up_event.Add(new String[] { "pop_up__title", "Пожалуйста, подождите" });
					pop_up_event.Add(new String[] { "pop_up__text", "На данный момент у Вас запущен процесс по установке или обновлению игры. Нужно дождаться окончания процесса." });
					pop_up_event.Add(new String[] { "pop_up__desc", "Лаунчер находится на открытом beta - тестировании. Если вы столкнулись с проблемой, пожалуйста, напишите нам в Поддержку." });
					GenPopUp(pop_up_event);
				}else{
					ToggleButton btn = (ToggleButton)sender;
					// The button's Uid holds the game index as text. Convert.ToInt32 throws if it
					// is not numeric.
					this.DataContext = Bind.GetBind(Convert.ToInt32(btn.Uid));
					GenInterface(Convert.ToInt32(btn.Uid));
				}
			}
		}
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, so the exception is
                // swallowed.
                DragMove();
            }
            catch
            {

            }
        }

        private void FormBtnCloseMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ends the process at once, with no normal window shutdown.
            Process.GetCurrentProcess().Kill();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void FormBtnClosePopUp(object sender, MouseButtonEventArgs e)
        {
            // Restoring the close button undoes a "Hidden" request from GenPopUp, so the next
            // pop-up starts with the button shown.
            while (StackPopUp.Children.Count > 0)
            {
                StackPopUp.Children.RemoveAt(StackPopUp.Children.Count - 1);
            }
            clouse_pop_up.Visibility = System.Windows.Visibility.Visible;
            pop_up.Visibility = System.Windows.Visibility.Hidden;
        }
		public void Trabl(string number_error)
		{
			MessageBox.Show("Произошла ошибка... Пожалуйста, сообщите нам: " + number_error);
		}

        private async Task CleanObsoleteGameFoldersAsync()
        {
            // Returns without doing anything when a cleanup is already running or the games folder
            // is missing.
            if (cleaningOldFolders || !Directory.Exists(games_dir))
            {
                return;
            }

            cleaningOldFolders = true;
            try
            {
                var games = (IEnumerable<dynamic>)Json.games;
                // Game names are compared ignoring case. With one listed game "Alpha", a folder
                // "alpha" is kept and a folder "Beta" is deleted recursively.
                var actual = new HashSet<string>(
                    games.Select(g => (string)g.name),
                    StringComparer.OrdinalIgnoreCase
                );

                var obsolete = Directory.GetDirectories(games_dir)
                    .Where(d => !actual.Contains(Path.GetFileName(d)));

                foreach (var dir in obsolete)
                {
                    // Deletions run one at a time on the thread pool. Each failure is ignored, so
                    // one locked folder does not stop the rest. After ConfigureAwait(false), later
                    // steps may not run on the UI thread.
                    await Task.Run(() =>
                    {
                        try { Directory.Delete(dir, true); }
                        catch { /* игнор */ }
                    }).ConfigureAwait(false);
                }
            }
            finally
            {
                // The finally block clears the flag even if listing or enumeration throws, so
                // later cleanups are not blocked.
                cleaningOldFolders = false;
            }
        }
    }
}

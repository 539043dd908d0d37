/*
 * Builds the left-hand game selector and sets the main game button for the selected game.
 * GenInterface_LeftMenu adds one styled toggle button per entry in Json.games and stores the
 * chosen index in game_id. GenGameBtn reads game_id to pick Button_Game's label and Tag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json;
using System.IO.Compression;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        #region Object
        #region private object
        /// <summary>
        /// Builds one toggle button per game in Json.games; the button whose index equals game_index
        /// gets the active style and sets game_id. A game_index outside the list leaves game_id
        /// unchanged.
        /// </summary>
        private async void GenInterface_LeftMenu(int game_index)
        {
            // Awaiting an empty task hands control back to the caller before any work; the rest
            // runs later on the captured context.
            await System.Threading.Tasks.Task.Run(() => { });

            try
            {

                for (int i = 0; i < Json.games.Count; i++)
                {
                    
                    String sourceStyle = "change_game_test";
                    if (i == game_index)
                    {
                        game_id = i;
                        sourceStyle = "change_game_test_active";
                    }

                    // Tag holds the icon URL built from update_server_adress, the game name and
                    // icon_img; Uid keeps the index as text.
                    ToggleButton btn = new ToggleButton()
                    {   
                        Tag = update_server_adress + "games/" + Json.games[i].name + "/launcher_resource/" + Json.games[i].icon_img,
                        Uid = i.ToString(),
                        ToolTip = Json.games[i].tooltip,
                        Style = this.Resources[sourceStyle] as Style
                    };
                    // Checked and Unchecked share one handler, so it runs on every toggle.
                    btn.Checked += new RoutedEventHandler(BottomMenu_ChengeGame);
                    btn.Unchecked += new RoutedEventHandler(BottomMenu_ChengeGame);
                    this.LeftMenu.Children.Add(btn);
                }
            }catch(Exception)
            {
                MessageBox.Show("GenInterface_LeftMenu");
            }
        }
        private async void GenGameBtn()
        {
            await System.Threading.Tasks.Task.Run(()=> { });

            // Json.games[game_id] needs game_id to be a valid index. Whether a folder named after
            // the game exists under games_dir decides between the install and run states.
            if (!Directory.Exists(games_dir + @"\" + Json.games[game_id].name))
            {
  
                Button_Game.Content = "Установить";
                Button_Game.Tag = "Install";

                
            }
            else
            {
                Button_Game.Content = "Играть";
                Button_Game.Tag = "RunUpdateAndGame";

            }

        }
        #endregion
        #endregion
    }
}

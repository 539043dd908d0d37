/*
 * Builds the clickable social-menu icons for the current game from the JSON configuration, and
 * rebuilds the news panels. Each social_menu entry becomes an Image whose picture is loaded from
 * the update server's res folder, whose Tag holds the entry's link, and whose click goes to
 * BottomMenu_ClickOnItem. Any failure shows a message box naming the method.
 */
using System;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Windows.Media.Imaging;
using System.Media;
using Microsoft.CSharp.RuntimeBinder;

namespace ValsaNix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private async void GenInterface_SocialMenu()
        {
            await Task.Run(() =>
            {

            });
            try
            {
                // Json is read dynamically, so a missing game or field shows up only at runtime
                // and lands in the catch below; icons added before the failure stay in SocialMenu.
                dynamic socials = Json.games[game_id].social_menu;
                for (int i = 0; i < socials.Count; i++)
                {
                    // The icon name is appended right after res/, so the server address needs its
                    // trailing slash; a result that is not an absolute URI throws in the Uri
                    // constructor.
                    string adress = update_server_adress + "res/" + socials[i].icon.ToString();
                    Image socialImage = new Image()
                    {
                        Source = new BitmapImage(new Uri(adress, UriKind.Absolute)),
                        Tag = socials[i].link.ToString(),
                        Style = Resources["btn_Social"] as Style,
                    };
                    socialImage.MouseLeftButtonDown += BottomMenu_ClickOnItem;
                    SocialMenu.Children.Add(socialImage);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("GenInterface_SocialMenu");
            }
        }
        private void RefreshNewsPanel()
        {
            // Both panels are cleared first so that regenerating them does not append duplicate
            // entries.
            NewsPanel.Children.Clear();
            LastPostPanel.Children.Clear();
            GenInterface_NewsPanel();
        }
    }
}

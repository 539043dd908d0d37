using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ValsaNix
{
    public partial class MainWindow
    {
        private async void GenInterface_BottomMenu()
        {
            // Awaiting an empty Task.Run lets the method give control back to its caller before
            // building the menu.
            await Task.Run(() =>
            {
            });
            try
            {
                link_support.Tag = Json.games[game_id].support.ToString();
                var bottom_menu = Json.games[game_id].bottom_menu;
                for (int i = 0; bottom_menu.Count > i; i++)
                {
                    // Each entry becomes an upper-cased TextBlock that keeps its link string in
                    // Tag, since one shared click handler is attached to every item.
                    var link = new TextBlock()
                    {
                        Text = bottom_menu[i].title.ToString().ToUpper(),
                        Tag = bottom_menu[i].link.ToString()
                    };
                    // If no resource has this key, the "as" cast leaves Style null.
                    link.Style = Resources["link_bottom_menu"] as Style;
                    link.MouseLeftButtonDown += BottomMenu_ClickOnItem;
                    BottomMenu.Children.Add(link);
                }
            }
            catch (Exception)
            {
                // Any failure, such as an unknown game_id or a null title, stops the loop, but
                // items already added stay.
                MessageBox.Show("GenInterface_BottomMenu");
            }
        }
    }
}

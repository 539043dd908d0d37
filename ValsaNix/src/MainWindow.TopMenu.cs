/*
 * Builds the top menu from the launcher's top_menu entries in Json, adding one styled, upper-cased
 * text link per entry to the TopMenu panel.
 */
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Newtonsoft.Json;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        private async void GenInterface_TopMenu()
        {
            // The method returns to its caller here and builds the links in a continuation.
            await Task.Run(() => { });
            try
            {
                for (int i = 0; i < Json.launcher.top_menu.Count; i++)
                {
                    TextBlock link = new TextBlock();
                    link.Text = Json.launcher.top_menu[i].title.ToString().ToUpper();
                    // The handler attached below reads the link target from Tag.
                    link.Tag = Json.launcher.top_menu[i].link.ToString();
                    link.Style = this.Resources["link_top_menu"] as Style;
                    // Clicks use the same handler as the bottom menu's items.
                    link.MouseLeftButtonDown += new MouseButtonEventHandler(BottomMenu_ClickOnItem);
                    TopMenu.Children.Add(link);
                }
            }
            catch (Exception) { MessageBox.Show("GenInterface_TopMenu"); }
        }
    }
}

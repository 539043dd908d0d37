/*
 * Downloads a news feed as JSON from the site given by domain and turns its entries into toggle
 * buttons in two panels. Entries of the feed's "all" array go to NewsPanel with the news_games
 * style, and entries of "exlusion_2" go to LastPostPanel with news_games_2. Each button holds its
 * forum topic address in Tag and its start date as tooltip, and sends both checking and unchecking
 * to BottomMenu_ClickOnItem.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;

namespace ValsaNix
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        private async Task GenInterface_NewsPanel()
        {
            // Any failure in the download, the parsing or a missing field ends the method without
            // a message, keeping the buttons already added.
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    //json
                    dynamic news = JObject.Parse(await client.GetStringAsync(domain + "cache/news_launcher.json"));
                    for (int i = 0; i < news.all.Count; i++)
                    {
                        var el = news.all[i];
                        string title = el.title;
                        // Titles over 180 characters are cut to 180 plus an ellipsis, so a
                        // 200-character title shows as 183 characters.
                        if (title.Length > 180)
                            title = title.Substring(0, 180) + "...";
                        ToggleButton tb = new ToggleButton();
                        tb.Tag = domain+ "forum/index.php?showtopic="+el.tid;
                        tb.Content = title;
                        tb.ToolTip = el.start_date;
                        tb.Style = this.Resources["news_games"] as Style;
                        tb.Checked += new RoutedEventHandler(BottomMenu_ClickOnItem);
                        tb.Unchecked += new RoutedEventHandler(BottomMenu_ClickOnItem);
                        NewsPanel.Children.Add(tb);
                    }

                    // Same steps as the loop above, but with the second array, style and panel.
                    for (int i = 0; i < news.exlusion_2.Count; i++)
                    {
                        var el = news.exlusion_2[i];
                        string title = el.title;
                        if (title.Length > 180)
                            title = title.Substring(0, 180) + "...";

                        ToggleButton tb = new ToggleButton();
                        tb.Tag = domain + "forum/index.php?showtopic=" + el.tid;
                        tb.Content = title;
                        tb.ToolTip = el.start_date;
                        tb.Style = this.Resources["news_games_2"] as Style;
                        tb.Checked += new RoutedEventHandler(BottomMenu_ClickOnItem);
                        tb.Unchecked += new RoutedEventHandler(BottomMenu_ClickOnItem);
                        LastPostPanel.Children.Add(tb);
                    }

                }
            }
            catch { }
        }
    }
}

/*
 * Chooses between RU and EN servers by racing HTTP requests, loads the news and settings JSON into
 * static fields, and then builds the launcher window from that data. The static pickers fill News
 * and Json and set domain and update_server_adress. The constructor reads those to label the
 * channel and domain, so the pickers have to run before the window is created. A one-second
 * dispatcher timer then pings the selected proxy channel and writes the result into the channel
 * button.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.IO.Compression;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Parsed news_launcher.json, assigned by PickFastDomainSync.
        /// </summary>
        public static object News;
        /// <summary>
        /// Parsed settings.json from the chosen update server; UpdateCurrentChannelPing reads
        /// games[game_id].proxy from it, so it must be set before the first timer tick.
        /// </summary>
        public static dynamic Json;
        public static string news_1__link;
        public static string news_2__link;
        public static string news_3__link;
        public dynamic user_data; // Может быть в любой момент = null. использовать перед проверкой !

        private volatile bool cleaningOldFolders;
        private const string FilePath = "selected_channel.txt";
        private int unix_start;
        private long percent;
        private long lenght_zip;


        /// <summary>
        /// Returns the domain that served news_launcher.json and sets News and domain as side
        /// effects, blocking the calling thread through .Result. Example: RU fails after 0.5 s and
        /// EN succeeds after 1 s; first is RU, so EN is waited for, the RU check fails and EN is
        /// chosen.
        /// </summary>
        private static string PickFastDomainSync()
        {
            try
            {
                using (var http = new HttpClient())
                {
                    // The 3-second limit covers both requests, because they share this client.
                    http.Timeout = TimeSpan.FromSeconds(3);
                    var ru = http.GetAsync(domain_ru + "cache/news_launcher.json");
                    var en = http.GetAsync(domain_en + "cache/news_launcher.json");
                    // WhenAny returns as soon as one request ends. When that one failed, the
                    // other is waited for too, so a working server is not passed over.
                    var first = Task.WhenAny(ru, en).Result;
                    // When the first finished request succeeded, the other is not waited for; RU
                    // still wins whenever both have already completed successfully, since it is
                    // checked first.
                    if (first.IsFaulted || first.IsCanceled || !first.Result.IsSuccessStatusCode)
                        Task.WhenAny(first == ru ? en : ru).Wait();
                    if (ru.IsCompleted && !ru.IsFaulted && !ru.IsCanceled && ru.Result.IsSuccessStatusCode)
                    {
                        News = JsonConvert.DeserializeObject(ru.Result.Content.ReadAsStringAsync().Result);
                        domain = domain_ru;
                        return domain_ru;
                    }
                    if (en.IsCompleted && !en.IsFaulted && !en.IsCanceled && en.Result.IsSuccessStatusCode)
                    {
                        News = JsonConvert.DeserializeObject(en.Result.Content.ReadAsStringAsync().Result);
                        domain = domain_en;
                        return domain_en;
                    }
                    // Neither request succeeded: falls back to a blocking download from RU with
                    // no 3-second limit.
                    News = JsonConvert.DeserializeObject(new WebClient().DownloadString(domain_ru + "cache/news_launcher.json"));
                    domain = domain_ru;
                    return domain_ru;
                }
            }
            catch
            {
                // Any exception above lands here, including a failed JSON parse, and repeats the
                // RU download; an exception thrown here reaches the caller.
                News = JsonConvert.DeserializeObject(new WebClient().DownloadString(domain_ru + "cache/news_launcher.json"));
                domain = domain_ru;
                return domain_ru;
            }
        }

        /// <summary>
        /// Same race as PickFastDomainSync, but for settings.json; it sets Json and
        /// update_server_adress instead of News and domain.
        /// </summary>
        private static string PickFastCdnSync()
        {
            try
            {
                using (var http = new HttpClient())
                {
                    http.Timeout = TimeSpan.FromSeconds(3);
                    var ru = http.GetAsync(update_server_adress_ru + "settings.json");
                    var en = http.GetAsync(update_server_adress_en + "settings.json");
                    var first = Task.WhenAny(ru, en).Result;
                    if (first.IsFaulted || first.IsCanceled || !first.Result.IsSuccessStatusCode)
                        Task.WhenAny(first == ru ? en : ru).Wait();
                    if (ru.IsCompleted && !ru.IsFaulted && !ru.IsCanceled && ru.Result.IsSuccessStatusCode)
                    {
                        Json = JsonConvert.DeserializeObject(ru.Result.Content.ReadAsStringAsync().Result);
                        update_server_adress = update_server_adress_ru;
                        return update_server_adress_ru;
                    }
                    if (en.IsCompleted && !en.IsFaulted && !en.IsCanceled && en.Result.IsSuccessStatusCode)
                    {
                        Json = JsonConvert.DeserializeObject(en.Result.Content.ReadAsStringAsync().Result);
                        update_server_adress = update_server_adress_en;
                        return update_server_adress_en;
                    }
                    Json = JsonConvert.DeserializeObject(new WebClient().DownloadString(update_server_adress_ru + "settings.json"));
                    update_server_adress = update_server_adress_ru;
                    return update_server_adress_ru;
                }
            }
            catch
            {
                // The catch path always settles on RU; an exception thrown here reaches the
                // caller.
                Json = JsonConvert.DeserializeObject(new WebClient().DownloadString(update_server_adress_ru + "settings.json"));
                update_server_adress = update_server_adress_ru;
                return update_server_adress_ru;
            }
        }

        /// <summary>
        /// Downloads raw bytes and decodes them as UTF-8 before parsing, so the decoding does not
        /// depend on WebClient's encoding; a null link is passed on as an empty string.
        /// </summary>
        public static object GetJson(string link_api)
        {
            var web_request = new WebClient();         
            return JsonConvert.DeserializeObject(System.Text.Encoding.UTF8.GetString(web_request.DownloadData(link_api ?? "")));
        }
        
        private string unpack_status = "";

        public MainWindow()
        {
            InitializeComponent();

            // When the address matches neither constant, the label text is left unchanged.
            if (update_server_adress == update_server_adress_ru)
            {
                text_channel.Text = "RU";
            } 
            else if (update_server_adress == update_server_adress_en)
            {
                text_channel.Text = "EN";
            }

            if (domain == domain_ru)
            {
                text_domain.Text = "RU";
            }
            else if (domain == domain_en)
            {
                text_domain.Text = "EN";
            }

            // Old-folder cleanup starts only after the window has first rendered, so it does not
            // delay showing the window.
            ContentRendered += async (_, __) => { await CleanObsoleteGameFoldersAsync(); };

            // Index 0 is used both for the binding and for GenInterface, so the two stay on the
            // same game.
            DataContext = Bind.GetBind(0);
            GenInterface(0); // параметр для определения игры 0 - pio 1 - wop - не реализовано
            CheckUpdLauncher();

            _pingTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            // The tick handler awaits the ping, so UI text updates run back on the dispatcher
            // thread.
            _pingTimer.Tick += async (_, __) => await UpdateCurrentChannelPing();
            _pingTimer.Start();

            // Первичный запрос
            UpdateCurrentChannelPing();
        }

        private readonly System.Windows.Threading.DispatcherTimer _pingTimer;
        private int currentChannelIndex = 0;

        private async Task UpdateCurrentChannelPing()
        {
            // When the proxy list is null or empty, the method returns and the button text is left
            // as it was.
            dynamic channels = Json.games[game_id].proxy;
            if (channels == null || channels.Count == 0)
                return;

            dynamic channel = channels[currentChannelIndex];
            string title = channel.title;
            string targetHost = channel.ip.ToString().Split(':')[0];

            // При свернутом окне не делаем ICMP, просто покажем заглушку
            if (!IsActive || WindowState == WindowState.Minimized)
            {
                // An inactive or minimized window shows "- мс" without sending any network
                // traffic.
                text_btn_select_canal.Text = "Канал: " + title + " (- мс)";
                return;
            }

            // A 1000 ms timeout is used; a negative result is taken to mean the host could not be
            // reached.
            long ms = await GetIcmpPingAsync(targetHost, 1000);
            if (ms >= 0)
                text_btn_select_canal.Text = $"Канал: {title} ({ms} мс)";
            else
                text_btn_select_canal.Text = "Канал: " + title + " (недоступен)";
        }

        /// <summary>
        /// Clears and regenerates each panel in a fixed order. Any exception stops the remaining
        /// steps and shows one message box, so panels later in the sequence keep their previous
        /// content.
        /// </summary>
        private void GenInterface(int game_index)
        {
            try
            {
                // LeftMenu - menu - Select
                LeftMenu.Children.Clear();
                GenInterface_LeftMenu(game_index);

                // Extra_ckeckbox 
                GenInterface_ExtraCheckbox();

                // TopMenu - Authorization
                GenInterface_Authorization();

                // CenterMenu - menu - Play - go to game
                GenGameBtn();

                // TopMenu - name updater - News
                TopMenu.Children.Clear();
                GenInterface_TopMenu();

                // Bottom and Social - menu - FAQ/Forum/...
                BottomMenu.Children.Clear();
                GenInterface_BottomMenu();

                SocialMenu.Children.Clear();
                GenInterface_SocialMenu();
                
                // NewsPanel - where anons news and progress bar
                NewsPanel.Children.Clear();
                RefreshNewsPanel(); // Gen the news

                // youtube_video - is it current video at youtube ?
                GenInterface_youtube_video();

                // Reached only when every earlier generation step succeeded.
                LoadChannelSelection();
            }
            catch (Exception)
            {
                MessageBox.Show("Ошибка генерации интерфейса...");
            }
        }
    }
}

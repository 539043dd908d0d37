/*
 * Restores the saved channel for the current game, shows its name and ICMP ping on the channel
 * button, and cycles channels on each click. The chosen index is kept as plain text in the file at
 * FilePath: LoadChannelSelection reads it at load and the click handler writes it, and both share
 * currentChannelIndex.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace ValsaNix
{
    /// <summary>
    /// Partial class MainWindow: загрузка сохранённого выбора канала и отображение его пинга.
    /// </summary>
    public partial class MainWindow
    {
        async private void LoadChannelSelection()
        {
            // A missing file, non-numeric content, or an index outside the channel list falls
            // through to the first channel.
            if (File.Exists(FilePath) && int.TryParse(File.ReadAllText(FilePath), out int selectedIndex))
            {
                var channels = Json.games[game_id].proxy;
                if (channels != null && selectedIndex >= 0 && selectedIndex < channels.Count)
                {
                    currentChannelIndex = selectedIndex;
                    string channelName = channels[currentChannelIndex].title;
                    string ip = channels[currentChannelIndex].ip.ToString().Split(':')[0];
                    long ping = await GetIcmpPingAsync(ip, 1000);
                    // A negative result is read as no reply within the 1000 ms timeout, and the
                    // label then drops the milliseconds.
                    text_btn_select_canal.Text = ping >= 0 ? string.Format("Канал: {0} {1} мс", channelName, ping) : "Канал: " + channelName;
                    return;
                }
            }
            currentChannelIndex = 0;
            {
                var channels = Json.games[game_id].proxy;
                if (channels != null && channels.Count > 0)
                {
                    string channelName = channels[0].title;
                    string ip = channels[0].ip.ToString().Split(':')[0];
                    long ping = await GetIcmpPingAsync(ip, 1000);
                    text_btn_select_canal.Text = ping >= 0 ? string.Format("Канал: {0} {1} мс", channelName, ping) : "Канал: " + channelName;
                }
                else
                {
                    // Shown when the game has no channel list or it is empty.
                    text_btn_select_canal.Text = "Канал: —";
                }
            }
        }

        /// <summary>
        /// Moves to the next channel of the game (after the last, the first) and saves its index
        /// for LoadChannelSelection.
        /// </summary>
        private async void btn_select_canal_Click(object sender, RoutedEventArgs e)
        {
            var channels = Json.games[game_id].proxy;
            if (channels == null || channels.Count == 0)
                return;
            // Wraps to the first channel, e.g. with 3 channels index 2 becomes (2 + 1) % 3 = 0.
            currentChannelIndex = (currentChannelIndex + 1) % channels.Count;
            File.WriteAllText(FilePath, currentChannelIndex.ToString());
            await UpdateCurrentChannelPing();
        }

    }
}

/*
 * Sets up the YouTube video tile for the current game: it requests the video's data from the
 * YouTube API, loads a background image from the update server, stores the watch link in Tag and
 * shows the tile, hiding it if any step throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace ValsaNix
{
    public partial class MainWindow : Window
    {
        private async void GenInterface_youtube_video()
        {
            // The rest of the method runs as a continuation after this awaited empty task, on the
            // captured context.
            await Task.Run(() => {
                ;
            });
            try
            {
                // The result is not used, but an exception here skips the remaining steps and
                // hides the tile.
                MainWindow.GetJson("https://www.googleapis.com/youtube/v3/videos?part=snippet&id=" + Json.games[game_id].youtube_video_id + "&key=" + Json.launcher.youtube_api);
                String url = update_server_adress + "games/" + Json.games[game_id].name + "/launcher_resource/" + Json.games[game_id].youtube_video_bg;
                youtube_video.Background = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(url))) { Stretch = Stretch.UniformToFill };
                youtube_video.Tag = "https://www.youtube.com/watch?v=" + Json.games[game_id].youtube_video_id;
                youtube_video.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
                youtube_video.Visibility = Visibility.Hidden;
            }


        }

    }
}

/*
 * Turns one entry of the loaded games list into display strings: the game's text, a background
 * image URL and several color strings. GetBind reads MainWindow.Json and
 * MainWindow.update_server_adress when it is called, so both must be set first.
 */
namespace ValsaNix
{
    class Bind
    {
        public string GameTitle { get; set; }
        public string GameName { get; set; }
        public string GameBg { get; set; }
        public string GameDesc { get; set; }
        public string GameColor { get; set; }
        public string GameColor_opacity { get; set; }
        /// <summary>
        /// Holds the game color with alpha 1A prepended, which is 26/255 or about 10% opacity;
        /// GameColor_opacity uses 66, about 40%.
        /// </summary>
        public string GameColor_opacity_2 { get; set; }
        public string FormColor { get; set; }
        public string FormColor_opacity_1 { get; set; }
        public string FormColor_opacity_2 { get; set; }
        public string FormColor_opacity_3 { get; set; }
        public string BgForm { get; set; }
        /// <summary>
        /// Builds display data for the game at index game_index in MainWindow.Json.games; game_index
        /// must be a valid index into that list.
        /// </summary>
        public static Bind GetBind(int game_index)
        {
            
            var games = MainWindow.Json.games;
            // The URL is joined with no separator added, so this address must end in a slash
            // before "games/" is appended.
            string pre_address = MainWindow.update_server_adress;
            return new Bind
            {
                GameName = games[game_index].name,
                GameBg = pre_address + "games/" + games[game_index].name + "/launcher_resource/" + games[game_index].bg_img,
                GameTitle = games[game_index].title,
                GameDesc = games[game_index].description,
                GameColor = "#" + games[game_index].game_color,
                GameColor_opacity = "#66" + games[game_index].game_color,
                GameColor_opacity_2 = "#1A" + games[game_index].game_color,
                FormColor = "#" + games[game_index].forms_color,
                FormColor_opacity_1 = "#E6" + games[game_index].forms_color, //90%
                FormColor_opacity_2 = "#B3" + games[game_index].forms_color, // 70%
                FormColor_opacity_3 = "#66" + games[game_index].forms_color // 40%
            };
            
        }
    }
}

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
        public string GameColor_opacity_2 { get; set; }
        public string FormColor { get; set; }
        public string FormColor_opacity_1 { get; set; }
        public string FormColor_opacity_2 { get; set; }
        public string FormColor_opacity_3 { get; set; }
        public string BgForm { get; set; }
        /// <summary>
        /// Builds display data for the game at index e in MainWindow.Json.games; e must be a valid
        /// index into that list.
        /// </summary>
        public static Bind GetBind(int e)
        {
            
            var get_games_data = MainWindow.Json.games;
            // The path is appended without a separator, so the server address needs a trailing
            // slash.
            string pre_address = MainWindow.update_server_adress;
            // Colours are "#AARRGGBB", so game_color and forms_color must be six hex digits with
            // no "#". The prefix is alpha: 66 = 102/255 ≈ 40%, 1A = 26/255 ≈ 10%.
            Bind bind = new Bind
            {
                GameName = get_games_data[e].name,
                GameBg = pre_address + "games/" + get_games_data[e].name + "/launcher_resource/" + get_games_data[e].bg_img,
                GameTitle = get_games_data[e].title,
                GameDesc = get_games_data[e].description,
                GameColor = "#" + get_games_data[e].game_color,
                GameColor_opacity = "#66" + get_games_data[e].game_color,
                GameColor_opacity_2 = "#1A" + get_games_data[e].game_color,
                FormColor = "#" + get_games_data[e].forms_color,
                FormColor_opacity_1 = "#E6" + get_games_data[e].forms_color, //90%
                FormColor_opacity_2 = "#B3" + get_games_data[e].forms_color, // 70%
                FormColor_opacity_3 = "#66" + get_games_data[e].forms_color // 40%
            };
            return bind;
            
        }
    }
}

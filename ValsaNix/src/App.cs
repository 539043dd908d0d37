/*
 * Exposes a static, writable array of three name strings app-wide.
 */
using System.Windows;

namespace ValsaNix
{
    public partial class App : Application
    {
        public static string[] Removable =
        {
            "bin",
            "dlc",
            "mods"
        };
    }
}

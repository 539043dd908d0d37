using System;
using System.Diagnostics;
using System.IO;

namespace Updater
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any failure, including missing arguments, ends the updater silently.
            try
            {
                //args[0]: tempFile args[1]: out
                foreach(Process ps in Process.GetProcessesByName(args[1].Replace(".exe", "")))
                {
                    ps.Kill();
                }
                // args[1] is used both as a process name and with ".exe" appended, so it should be
                // given without the extension.
                string f = args[1] + ".exe";
                // Spins until the file is gone, since a killed process may still hold the
                // executable open; if deletion never succeeds, this loop never ends.
                while (File.Exists(f))
                {
                    try
                    {
                        File.Delete(f);

                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    File.Move(args[0], f);
                    Process.Start(f);
                }
                catch(Exception)
                {
                }
            }
            catch (Exception)
            {

            }
        }
    }
}

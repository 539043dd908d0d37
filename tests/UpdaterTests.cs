using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using Xunit;

// Runs Updater.exe under Mono, as it runs here.
[SupportedOSPlatform("linux")]
public class UpdaterTests
{
    // tests/bin/<Configuration>/net10.0/ -> Updater/bin/<Configuration>/net48/Updater.exe
    static readonly string UpdaterExe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
        "Updater", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48", "Updater.exe"));

    /// <summary>
    /// ArgumentList passes each argument as is. A run over 30 s fails the test.
    /// </summary>
    static int RunUpdater(string dir, params string[] args)
    {
        var start = new ProcessStartInfo("mono") { WorkingDirectory = dir };
        start.ArgumentList.Add(UpdaterExe);
        foreach (string arg in args) start.ArgumentList.Add(arg);
        using Process updater = Process.Start(start)!;
        Assert.True(updater.WaitForExit(30000), "Updater.exe did not end");
        return updater.ExitCode;
    }

    [Fact]
    public void Ends_the_program_replaces_its_file_and_starts_the_new_one()
    {
        string dir = Directory.CreateTempSubdirectory("updater").FullName;
        // A name of its own, so that no other process on the machine is ended.
        string name = "upd" + Guid.NewGuid().ToString("N")[..8];
        // Running sleep under that name gives a process that Updater finds by name. "<name>.exe"
        // is the file it must replace.
        File.Copy("/bin/sleep", Path.Combine(dir, name));
        File.WriteAllText(Path.Combine(dir, name + ".exe"), "old build");
        string newFile = Path.Combine(dir, "new.bin");
        // The new build writes started.txt in its working directory, so its start can be seen. It
        // needs the execute bit to run.
        File.WriteAllText(newFile, "#!/bin/sh\necho started > started.txt\n");
        File.SetUnixFileMode(newFile, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        using Process running = Process.Start(Path.Combine(dir, name), "120");

        Assert.Equal(0, RunUpdater(dir, "new.bin", name));

        Assert.True(running.WaitForExit(10000), "the running program was not ended");
        Assert.StartsWith("#!/bin/sh", File.ReadAllText(Path.Combine(dir, name + ".exe")));
        // The new file is moved, not copied.
        Assert.False(File.Exists(newFile));
        string started = Path.Combine(dir, "started.txt");
        // The new program starts on its own, so its file is polled for up to 10 s.
        for (int i = 0; i < 100 && !File.Exists(started); i++) System.Threading.Thread.Sleep(100);
        Assert.True(File.Exists(started), "the new program was not started");
    }

    [Fact]
    public void Ends_quietly_without_arguments()
    {
        // Without arguments, Updater does nothing and exits with 0.
        Assert.Equal(0, RunUpdater(Directory.CreateTempSubdirectory("updater").FullName));
    }
}

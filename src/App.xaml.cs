/*
 * Reads the command-line switches before the main window is created. A self-test switch runs the
 * self-tester and shuts the app down with the tester's return value as the exit code, so no window
 * is created. The tray or minimized switches only set a static flag, which later startup code
 * reads.
 */
using System;
using System.IO;
using System.Windows;

namespace DynamoStudio;

public partial class App : Application
{
    public static bool StartMinimizedTray { get; private set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        for (var i = 0; i < e.Args.Length; i++)
        {
            var arg = e.Args[i];
            if (string.Equals(arg, "--self-test", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--selftest", StringComparison.OrdinalIgnoreCase))
            {
                // Paths count as given only when two more arguments follow and the first of them
                // does not start with "-". For example, "--self-test C:\emu C:\log.txt" gives i=0
                // with length 3, and 0+2<3 holds.
                var hasPathArgs = i + 2 < e.Args.Length && !e.Args[i + 1].StartsWith("-");
                if (hasPathArgs)
                {
                    var code = DynamoStudio.Services.DynamoStudioSelfTester.RunAll(e.Args[i + 1], e.Args[i + 2]);
                    Shutdown(code);
                    return;
                }

                // With no paths, the test runs in a new temp folder named with 8 hex characters.
                // Its log is printed to the console, and the folder is then deleted, ignoring any
                // failure to delete it.
                var temp = Path.Combine(Path.GetTempPath(), "DynamoStudio_SelfTest_" + Guid.NewGuid().ToString("N").Substring(0, 8));
                var log = Path.Combine(temp, "selftest.log");
                Directory.CreateDirectory(temp);
                var code2 = DynamoStudio.Services.DynamoStudioSelfTester.RunAll(Path.Combine(temp, "emu"), log);
                if (File.Exists(log)) Console.WriteLine(File.ReadAllText(log).TrimEnd());
                try { Directory.Delete(temp, true); } catch { }
                Shutdown(code2);
                return;
            }
            if (string.Equals(arg, "--tray", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--minimized", StringComparison.OrdinalIgnoreCase))
                StartMinimizedTray = true;
        }

        // StartupUri creates MainWindow after this returns; its constructor applies the tray option.
        base.OnStartup(e);
    }
}

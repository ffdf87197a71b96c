using System;
using System.IO;
using sellenor.Utilities;

/// <summary>
/// Started by the restart test with a file name: it restarts itself, and the new instance, which
/// gets no arguments, writes that file.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        if (args.Length == 1)
        {
            Environment.SetEnvironmentVariable("RESTART_MARKER", args[0]);
            ApplicationUpdater.RestartApplication();
        }
        else
            File.WriteAllText(Environment.GetEnvironmentVariable("RESTART_MARKER"), "omstartad");
    }
}

// Stand-in for PubgTool, the program that the external updater replaces: it only records that it started.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

static class Program
{
    static void Main()
    {
        string exe = Assembly.GetExecutingAssembly().Location;
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "started.log"),
            "PubgTool " + FileVersionInfo.GetVersionInfo(exe).ProductVersion + " started" + Environment.NewLine);
    }
}

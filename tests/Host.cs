using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Runs the player, as a new process, on input lines, with a data folder of its own unless one is
/// given, and checks that no script threw.
/// </summary>
static class Host
{
    public static string Run(string input, string scene = null, string data = null, bool refusals = false, string build = null)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(Path.Combine(build ?? AppContext.BaseDirectory, "player.dll"));
        if (scene != null)
            start.ArgumentList.Add(scene);
        start.Environment["GAME_DATA_PATH"] = data ?? NewData();
        using Process player = Process.Start(start);
        player.StandardInput.Write(input);
        player.StandardInput.Close();
        var errors = player.StandardError.ReadToEndAsync();
        string output = player.StandardOutput.ReadToEnd();
        player.WaitForExit();
        Assert.Equal(string.Empty, errors.Result);
        if (!refusals)
            Assert.DoesNotContain("Error:", output);
        return output;
    }

    /// <summary>
    /// Input that shows the named objects every step seconds for the given time.
    /// </summary>
    public static string Every(double step, double seconds, params string[] names)
    {
        string lines = string.Empty;
        for (double t = 0; t < seconds; t += step)
            lines += "wait " + step.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n" + string.Concat(names.Select(n => "show " + n + "\n"));
        return lines;
    }

    /// <summary>
    /// A copy of the player whose DemoLevel plays these script lines, written here with their
    /// fields split by spaces, which become tabs in the file.
    /// </summary>
    public static string Level(params string[] lines)
    {
        string player = NewData();
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(player, Path.GetRelativePath(AppContext.BaseDirectory, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        File.WriteAllLines(Path.Combine(player, "Resources", "Levels", "DemoLevel.txt"), lines.Select(l => l.Replace(' ', '\t')));
        return player;
    }

    public static string NewData()
    {
        return Directory.CreateTempSubdirectory("vn").FullName;
    }

    /// <summary>
    /// A data folder whose save already holds these lines: maxLine, then the unlocks.
    /// </summary>
    public static string Saved(params string[] lines)
    {
        string data = NewData();
        File.WriteAllLines(Path.Combine(data, "save.txt"), lines);
        return data;
    }

    /// <summary>
    /// The lines that `show name` printed, in order.
    /// </summary>
    public static string[] Shown(string output, string name)
    {
        return output.Split('\n').Where(l => l.StartsWith(name + ":") || l.Contains("/" + name + ":")).ToArray();
    }
}

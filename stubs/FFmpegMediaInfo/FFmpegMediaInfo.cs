// Stand-in for the FFmpegMediaInfo library (not served), written from its callers
// (MediaLibrary, CyvoLin): reads a media file's duration and streams with ffprobe.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

public class FFmpegMediaInfo
{
    public TimeSpan Duration { get; }

    public List<StreamInfo> Streams { get; } = new List<StreamInfo>();

    public FFmpegMediaInfo(string path)
    {
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("Media file not found", path);
        }

        var startInfo = new ProcessStartInfo("ffprobe")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };
        startInfo.Arguments = "-v error -of flat -show_format -show_streams \"" + path.Replace("\"", "\\\"") + "\"";

        string output;
        string error;
        using (var process = Process.Start(startInfo))
        {
            var errorTask = process.StandardError.ReadToEndAsync();
            output = process.StandardOutput.ReadToEnd();
            error = errorTask.Result;
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException("ffprobe failed for " + path + ": " + error.Trim());
            }
        }

        // Lines look like: format.duration="2.000000", streams.stream.0.pix_fmt="yuv420p"
        foreach (string line in output.Split('\n'))
        {
            int eq = line.IndexOf('=');
            if (eq < 0)
            {
                continue;
            }
            string key = line.Substring(0, eq);
            string value = line.Substring(eq + 1).Trim().Trim('"');

            if (key == "format.duration")
            {
                double seconds;
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    Duration = TimeSpan.FromSeconds(seconds);
                }
            }
            else if (key.StartsWith("streams.stream."))
            {
                string[] parts = key.Split('.');
                int index;
                if (parts.Length != 4 || !int.TryParse(parts[2], out index))
                {
                    continue;
                }
                while (Streams.Count <= index)
                {
                    Streams.Add(new StreamInfo());
                }
                switch (parts[3])
                {
                    case "pix_fmt":
                        Streams[index].PixelFormat = value;
                        break;
                    case "display_aspect_ratio":
                        Streams[index].DisplayAspectRation = value;
                        break;
                }
            }
        }
    }

    public class StreamInfo
    {
        public string PixelFormat { get; internal set; }

        public string DisplayAspectRation { get; internal set; }
    }
}

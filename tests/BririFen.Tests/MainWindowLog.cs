/*
 * Gives tests one static MainWindow whose LogInfo appends each message to Lines under a lock and
 * ignores the color, so that logged text can be checked.
 */
using System.Collections.Generic;

namespace BririFen
{
    /// <summary>MainWindow 日志的最小替身：TargetFile_Process.cs 通过 MainForm1.LogInfo 记日志，这里把日志行记下来</summary>
    public class MainWindow
    {
        public static MainWindow MainForm1 = new MainWindow();
        public readonly List<string> Lines = new List<string>();

        public enum InfoColor
        {
            Green, Red,
        }

        public void LogInfo(string Info, InfoColor Color)
        {
            lock (Lines) Lines.Add(Info);
        }
    }
}

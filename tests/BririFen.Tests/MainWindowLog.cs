using System.Collections.Generic;

// TargetFile_Process.cs 写着 using System.Windows.Forms（其中的类型一个也不用），这里给出空的命名空间让它在 Linux 上编译
namespace System.Windows.Forms
{
}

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

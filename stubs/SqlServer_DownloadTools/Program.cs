// Stand-in for the tool that downloadForm downloads and starts (the real tool can't be had here).
// When run it writes one line with its name and path to standard output and to started.txt
// in its own folder, then ends.
using System;
using System.IO;
using System.Reflection;

namespace SqlServer_DownloadTools
{
    static class Program
    {
        /// <summary>
        /// 输出自己的名字和路径后结束
        /// </summary>
        static void Main()
        {
            string path = Assembly.GetExecutingAssembly().Location;
            string line = "SqlServer_DownloadTools started: " + path;
            Console.WriteLine(line);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(path), "started.txt"), line + "\n");
        }
    }
}

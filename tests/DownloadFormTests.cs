using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SqlServer_Download.Tests
{
    /// <summary>
    /// 下载窗体的测试：下载请求经 http_proxy 到达本测试的 HttpListener
    /// </summary>
    public class DownloadFormTests
    {
        static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly byte[] tool = File.ReadAllBytes(Path.Combine(baseDir, "SqlServer_DownloadTools.exe"));
        static readonly HttpListener listener = new HttpListener();
        static bool notFound;
        static int requests;

        static DownloadFormTests()
        {
            int port = 18765;
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 未带正确用户名和密码时答 401，带上后答 200 和替身工具的字节
        /// </summary>
        static void Serve()
        {
            string auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("<username>:<password>"));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Interlocked.Increment(ref requests);
                HttpListenerResponse response = context.Response;
                if (notFound)
                {
                    response.StatusCode = 404;
                }
                else if (context.Request.Headers["Authorization"] != auth)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"download\"");
                }
                else
                {
                    response.ContentLength64 = tool.Length;
                    response.OutputStream.Write(tool, 0, tool.Length);
                }
                response.Close();
            }
        }

        static string FreshTemp()
        {
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            Environment.SetEnvironmentVariable("Temp", temp);
            return temp;
        }

        /// <summary>
        /// 显示窗体并处理消息，直到 done 成立或有消息框弹出；关掉消息框并返回其标题
        /// </summary>
        static string ShowUntil(Form form, Func<bool> done)
        {
            string caption = null;
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                closer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open != form)
                        {
                            caption = open.Text;
                            open.Close();
                            return;
                        }
                    }
                };
                closer.Start();
                form.Show();
                PumpUntil(() => done() || caption != null);
            }
            return caption;
        }

        static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void DownloadsWithCredentialsAndStartsTheTool()
        {
            string temp = FreshTemp();
            notFound = false;
            using (downloadForm form = new downloadForm())
            {
                Assert.Null(ShowUntil(form, () => File.Exists(Path.Combine(temp, "started.txt"))));
                Assert.Equal(tool, File.ReadAllBytes(Path.Combine(temp, "SqlServer_DownloadTools.exe")));
                Assert.Equal(tool.Length.ToString(), form.Controls["lblTotal"].Text);
                Assert.Equal(tool.Length.ToString(), form.Controls["lblDown"].Text);
                Assert.True(File.Exists(Path.Combine(temp, "started.txt")));
            }
        }

        [Fact]
        public void FailedDownloadShowsErrorBoxAndStartsNothing()
        {
            string temp = FreshTemp();
            notFound = true;
            using (downloadForm form = new downloadForm())
            {
                Assert.Equal("错误", ShowUntil(form, () => false));
            }
            Assert.False(File.Exists(Path.Combine(temp, "started.txt")));
        }

        [Fact]
        public void RefusesAndEndsItselfWhenTheToolAlreadyRuns()
        {
            string temp = FreshTemp();
            int before = requests;
            string sleeper = Path.Combine(temp, "SqlServer_DownloadTools");
            File.Copy("/bin/sleep", sleeper);
            using (Process running = Process.Start(sleeper, "60"))
            using (Process child = Process.Start("mono", "\"" + Path.Combine(baseDir, "SqlServer_Download.exe") + "\""))
            {
                try
                {
                    PumpUntil(() => FindWindow("提示") != null || child.HasExited);
                    Assert.NotNull(FindWindow("提示"));
                    Xdotool("key Return");
                    Assert.True(child.WaitForExit(30000));
                    Assert.NotEqual(0, child.ExitCode);
                    Assert.Equal(before, requests);
                    Assert.False(File.Exists(Path.Combine(temp, "SqlServer_DownloadTools.exe")));
                }
                finally
                {
                    running.Kill();
                    if (!child.HasExited)
                    {
                        child.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// 按窗口名找窗口（Mono 把 UTF-8 字节写进 WM_NAME，xdotool search --name 找不到中文名）
        /// </summary>
        static string FindWindow(string name)
        {
            foreach (string id in Xdotool("search --name .").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Xdotool("getwindowname " + id).Trim() == name)
                {
                    return id;
                }
            }
            return null;
        }

        static string Xdotool(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (Process xdotool = Process.Start(info))
            {
                string output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }
    }
}

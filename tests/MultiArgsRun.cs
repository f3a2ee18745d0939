/*
 * Test helper that runs the built MultiArgs.exe under mono in a new temporary work folder for each
 * instance. Run quotes each argument, waits up to 60 seconds, and keeps standard output and
 * elapsed time. Log returns only the log files written after the latest Run started, so it must be
 * called after Run. Make and Script create input files in the work folder, and Dispose deletes
 * that folder with everything in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

//ログの名前は秒までなので、テストを並行して動かさない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiArgs.Tests
{
    /// <summary>
    /// ビルドしたbin/MultiArgs.exeを新しい作業フォルダでmonoから起動する
    /// </summary>
    public class MultiArgsRun : IDisposable
    {
        /// <summary>
        /// Goes three folders up from the test output folder to the bin folder that holds
        /// MultiArgs.exe and the plugin Log folder.
        /// </summary>
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../bin"));

        /// <summary>
        /// 作業フォルダ
        /// </summary>
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "multiargs-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// MULTIARGS_CHECKHOSTに渡す値(nullなら渡さない)
        /// </summary>
        public string CheckHost;

        /// <summary>
        /// Standard output of the latest Run; the no-argument tests read the plugin list from it.
        /// </summary>
        public string Output;
        /// <summary>
        /// Wall-clock time of the latest Run, including mono startup.
        /// </summary>
        public long Milliseconds;
        /// <summary>
        /// Start time in UTC of the latest Run, compared with log file write times in Log.
        /// </summary>
        private DateTime started;

        /// <summary>
        /// 引数「プラグイン名|機能名|引数…」を渡して終了まで待つ
        /// </summary>
        public void Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so an argument with '|' or spaces reaches
            // MultiArgs.exe as one argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Bin + "/MultiArgs.exe\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            // Relative paths and an empty working directory in the app resolve against this
            // per-test folder.
            psi.WorkingDirectory = Dir;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (CheckHost != null)
            {
                psi.EnvironmentVariables["MULTIARGS_CHECKHOST"] = CheckHost;
            }
            // Taken before the process starts, so log files that the process writes always have a
            // write time at or after it.
            started = DateTime.UtcNow;
            Stopwatch sw = Stopwatch.StartNew();
            using (Process p = Process.Start(psi))
            {
                // Reading standard output while waiting keeps the child from blocking on a full
                // pipe before it exits.
                Task<string> output = p.StandardOutput.ReadToEndAsync();
                //エラーダイアログはクリックを待つので、止まったら打ち切る
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    throw new TimeoutException("MultiArgs.exe did not exit");
                }
                Output = output.Result;
            }
            Milliseconds = sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// 直前の実行でbin/Log/プラグイン名/に書かれたログ
        /// </summary>
        public string Log(string plugin)
        {
            // Logs are kept under bin, not the work folder, so every test writes to the same
            // place.
            string dir = Path.Combine(Bin, "Log", plugin);
            if (!Directory.Exists(dir))
            {
                // An empty result lets Assert.Contains fail with a message instead of throwing
                // here.
                return "";
            }
            // Concatenates the text of every file changed since the latest Run started, so logs
            // from earlier runs are left out.
            return string.Concat(Directory.GetFiles(dir).Where(f => File.GetLastWriteTimeUtc(f) >= started).Select(File.ReadAllText));
        }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>
        /// 作業フォルダにファイルを作る
        /// </summary>
        public string Make(string name, string text)
        {
            File.WriteAllText(PathOf(name), text);
            return PathOf(name);
        }

        /// <summary>
        /// 作業フォルダに実行できるシェルスクリプトを作る
        /// </summary>
        public string Script(string name, string body)
        {
            Make(name, "#!/bin/sh\n" + body + "\n");
            // Waits for chmod to finish so the script can be run as soon as this returns.
            Process.Start("chmod", "+x " + PathOf(name)).WaitForExit();
            return PathOf(name);
        }

        /// <summary>
        /// 条件が満たされるまで最大10秒待つ
        /// </summary>
        public static bool WaitUntil(Func<bool> done)
        {
            // Checks up to 100 times with 100 ms sleeps, then checks once more, so a condition
            // that becomes true during the last sleep still counts.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            return done();
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}

/*
 * Each test runs MultiArgs.exe in its own MultiArgsRun work folder with
 * "plugin|function|arguments" strings. It then checks the listed output, the files left behind, or
 * the plugin log. File paths are absolute paths inside the work folder, so the results can be read
 * back directly.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MultiArgs.Tests
{
    /// <summary>
    /// 本体の起動と、Application・FileOperation・OtherOperationの各機能
    /// </summary>
    public class MultiArgsTests
    {
        [Fact]
        public void NoArgumentsWritesSettingAndListsEveryFunction()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                // The new work folder has no Setting.XML, so this run writes the default setting
                // before listing.
                run.Run();
                Assert.Contains("<ShowErrorMsgBox>true</ShowErrorMsgBox>", File.ReadAllText(run.PathOf("Setting.XML")));
                foreach (string function in new string[] {
                    "Application|RunApp", "Application|RunAppAndWait", "Application|RunURL", "Application|RunMailer",
                    "Application|CloseMainWindow", "Application|KillProcess",
                    "FileOperation|FileMove", "FileOperation|FileCopy", "FileOperation|RenameFile",
                    "FileOperation|DeleteFile", "FileOperation|FileAttributes", "FileOperation|WriteFile",
                    "OtherOperation|Wait", "Network|HTTPDownload", "Network|FTPDownload", "Network|FTPUpload" })
                {
                    // Each listed function line has the form "Plugin|Method : title".
                    Assert.Contains(function + " : ", run.Output);
                }
            }
        }

        [Fact]
        public void DisablePluginLeavesThePluginOut()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                // The setting is written before the run, so the default is not written and Network
                // is disabled.
                run.Make("Setting.XML", "<MultiArgsSetting><ShowErrorMsgBox>true</ShowErrorMsgBox><DisablePlugin><string>Network</string></DisablePlugin></MultiArgsSetting>");
                run.Run();
                Assert.Contains("FileOperation|WriteFile : ", run.Output);
                // No Network line may appear at all, either in the plugin list or in the function
                // list.
                Assert.DoesNotContain("Network", run.Output);
            }
        }

        [Fact]
        public void WriteFileWritesTheText()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                // The text after the path is written as the whole file content, with no newline
                // added.
                run.Run("FileOperation|WriteFile|" + run.PathOf("a.txt") + "|hello");
                Assert.Equal("hello", File.ReadAllText(run.PathOf("a.txt")));
            }
        }

        [Fact]
        public void FileCopyCopiesIntoTheFolder()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string a = run.Make("a.txt", "hello");
                string to = Directory.CreateDirectory(run.PathOf("to")).FullName;
                // The destination is a folder, and the copy keeps the source file name there.
                run.Run("FileOperation|FileCopy|" + a + "|" + to);
                Assert.True(File.Exists(a));
                Assert.Equal("hello", File.ReadAllText(Path.Combine(to, "a.txt")));
            }
        }

        [Fact]
        public void FileMoveMovesIntoTheFolder()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string a = run.Make("a.txt", "hello");
                string to = Directory.CreateDirectory(run.PathOf("to")).FullName;
                run.Run("FileOperation|FileMove|" + a + "|" + to);
                // Unlike FileCopy, the source must be gone after the run.
                Assert.False(File.Exists(a));
                Assert.Equal("hello", File.ReadAllText(Path.Combine(to, "a.txt")));
            }
        }

        [Fact]
        public void RenameFileRenamesInItsFolder()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string a = run.Make("a.txt", "hello");
                // The new name is given without a folder and lands next to the source file.
                run.Run("FileOperation|RenameFile|" + a + "|b.txt");
                Assert.False(File.Exists(a));
                Assert.Equal("hello", File.ReadAllText(run.PathOf("b.txt")));
            }
        }

        [Fact]
        public void DeleteFileDeletes()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string a = run.Make("a.txt", "hello");
                run.Run("FileOperation|DeleteFile|" + a);
                Assert.False(File.Exists(a));
            }
        }

        [Fact]
        public void FileAttributesSetsAndClearsReadOnly()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string a = run.Make("a.txt", "hello");
                // The attribute is passed as "Name:Value", and the second run clears what the
                // first one set.
                run.Run("FileOperation|FileAttributes|" + a + "|ReadOnly:True");
                Assert.True(new FileInfo(a).IsReadOnly);
                run.Run("FileOperation|FileAttributes|" + a + "|ReadOnly:False");
                Assert.False(new FileInfo(a).IsReadOnly);
            }
        }

        [Fact]
        public void FileErrorsAreLogged()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string a = run.Make("a.txt", "a");
                run.Make("b.txt", "b");
                // Three failing calls are run in one process, so each failure must be logged and
                // must not stop the calls after it.
                run.Run("FileOperation|FileCopy|" + run.PathOf("none.txt") + "|" + run.Dir,
                    "FileOperation|FileMove|" + run.PathOf("none.txt") + "|" + run.Dir,
                    "FileOperation|RenameFile|" + a + "|b.txt");
                // Log reads only files written during this run, so these errors come from the
                // calls above.
                string log = run.Log("FileOperation");
                Assert.Contains("コピー元のファイルが存在しません。", log);
                Assert.Contains("移動元のファイルが存在しません。", log);
                Assert.Contains("同名のファイルがすでに存在しています。", log);
                // The rename onto an existing name must leave the existing b.txt untouched.
                Assert.Equal("b", File.ReadAllText(run.PathOf("b.txt")));
            }
        }

        [Fact]
        public void WaitTakesTheTimeGiven()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                run.Run("OtherOperation|Wait|2000");
                // Only a lower bound is checked, because the time also includes mono startup and
                // plugin loading.
                Assert.True(run.Milliseconds >= 2000, run.Milliseconds + " ms");
            }
        }

        [Fact]
        public void RunAppAndWaitWaitsForTheAppInItsFolderWithItsArguments()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string wd = Directory.CreateDirectory(run.PathOf("wd")).FullName;
                // The script sleeps 1 second and then writes its working directory and arguments
                // to out.txt, so the file exists right after Run only if RunAppAndWait really
                // waited.
                string script = run.Script("app.sh", "sleep 1\npwd > out.txt\necho \"$@\" >> out.txt");
                //最初の-Hideはウィンドウの状態、二つ目の窓の指定はアプリケーションへ渡る
                run.Run("Application|RunAppAndWait|" + script + "|" + wd + "|a1|-Hide|-Max");
                // Expected: the wd folder on the first line, then the arguments "a1 -Max", because
                // the first -Hide is taken as the window state.
                Assert.Equal(wd + "\na1 -Max\n", File.ReadAllText(Path.Combine(wd, "out.txt")));

                //作業ディレクトリが空でも、次のフォルダはアプリケーションへの引数のまま
                run.Run("Application|RunAppAndWait|" + script + "||" + wd);
                // With an empty working directory the script runs in the MultiArgs.exe work
                // folder, so out.txt appears there and wd is printed as its argument.
                Assert.Equal(run.Dir + "\n" + wd + "\n", File.ReadAllText(run.PathOf("out.txt")));
            }
        }

        [Fact]
        public void RunAppStartsTheApp()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string script = run.Script("app.sh", "echo \"$@\" > out.txt");
                run.Run("Application|RunApp|" + script + "|" + run.Dir + "|started");
                // RunApp does not wait for the app, so the test polls for the file for up to about
                // 10 seconds.
                Assert.True(MultiArgsRun.WaitUntil(() => File.Exists(run.PathOf("out.txt")) && File.ReadAllText(run.PathOf("out.txt")) == "started\n"));

                //作業ディレクトリが空でも、次のフォルダはアプリケーションへの引数のまま
                string folder = Directory.CreateDirectory(run.PathOf("folder")).FullName;
                run.Run("Application|RunApp|" + script + "||" + folder);
                Assert.True(MultiArgsRun.WaitUntil(() => File.ReadAllText(run.PathOf("out.txt")) == folder + "\n"));
            }
        }

        [Fact]
        public void RunMailerKeepsAnEmptySubjectInItsPlace()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                //monoはURLと同じ名前のプログラムを作業フォルダから探して起動する
                run.Script("mailto:a@b.c?subject=&body=hello", "echo opened > opened.txt");
                run.Run("Application|RunMailer|a@b.c||hello");
                Assert.True(MultiArgsRun.WaitUntil(() => File.Exists(run.PathOf("opened.txt"))));
            }
        }

        [Fact]
        public void KillProcessKillsByPidAndByName()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                string name = run.PathOf("multiargs-kill");
                // A copy of sleep under a unique name means killing by name can hit only this
                // process.
                File.Copy("/bin/sleep", name);
                Process byPid = Process.Start("/bin/sleep", "60");
                Process byName = Process.Start(name, "60");
                // Both kills run in one invocation, one by process id and one by process name.
                run.Run("Application|KillProcess|PID|" + byPid.Id, "Application|KillProcess|Name|multiargs-kill");
                Assert.True(byPid.WaitForExit(5000));
                Assert.True(byName.WaitForExit(5000));
            }
        }

        [Fact]
        public void CloseMainWindowEndsTheProcess()
        {
            using (MultiArgsRun run = new MultiArgsRun())
            {
                // sleep has no window, and the test only checks that the process ends within 5
                // seconds.
                Process process = Process.Start("/bin/sleep", "60");
                run.Run("Application|CloseMainWindow|PID|" + process.Id);
                Assert.True(process.WaitForExit(5000));
            }
        }
    }
}

/*
 * Launches programs, opens URLs and the default mail client, and closes or kills processes, with
 * each action taking one string whose fields are separated by "|". The constructor reflects over
 * the class's own members and registers the action methods by name, with a display name and help
 * text, into one shared MultiArgsLib.Method object that the host reaches through Members. Each
 * action catches every exception and appends its message to that object's Log instead of throwing,
 * and WriteLog forwards to the same object. RunApp and RunAppAndWait share procargs, which sets
 * the window style and builds the argument string.
 */
using System;
using System.IO;

namespace Application
{
    /// <summary>
    /// アプリケーションからアプリケーションを起動させるプラグイン
    /// </summary>
    public class MultiArgsPlugin
    {
        /// <summary>
        /// ログ用にMethodを作る。
        /// </summary>
        MultiArgsLib.Method mt = new MultiArgsLib.Method("Application");

        /// <summary>
        /// このプラグインで定義されている関数を登録しつつ呼び出しを整理する。
        /// </summary>
        public MultiArgsPlugin()
        {
            // DeclaredOnly with public, non-public, instance and static flags lists only members
            // declared here. Only names matched in the switch are registered, so procargs, Info
            // and the constructor are skipped.
            Type t = typeof(Application.MultiArgsPlugin);
            System.Reflection.MemberInfo[] members = t.GetMembers(
                System.Reflection.BindingFlags.DeclaredOnly |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Static);

            foreach (System.Reflection.MemberInfo member in members)
            {
                switch (member.Name)
                {
                    case "RunApp":
                        // The help text documents the field order RunApp expects: file path,
                        // working directory, then arguments and window flags.
                        mt.AddMethod("アプリケーションの起動", member.Name, "指定したアプリケーションを起動します。\n第一引数:起動するアプリケーションのファイルパス\n第二引数:作業ディレクトリ\n第三引数以降はアプリケーションに与える引数\n-Maxで全画面、-Minで最小化、-Normalで通常、-Hideでウィンドウ無しで起動します。\n上記引数を2回以上与えた場合、1回目以降はアプリケーションに与える。");
                        break;
                    case "RunAppAndWait":
                        mt.AddMethod("アプリケーションを起動して終了まで待機", member.Name, "指定したアプリケーションを起動し、終了するまで待機します\n第一引数:起動するアプリケーションのファイルパス\n第二引数:作業ディレクトリ\n第三引数以降はアプリケーションに与える引数\n-Maxで全画面、-Minで最小化、-Normalで通常、-Hideでウィンドウ無しで起動します。\n上記引数を2回以上与えた場合、1回目以降はアプリケーションに与える。");
                        break;
                    case "RunURL":
                        mt.AddMethod("ウェブサイトを表示", member.Name, "既定のブラウザで指定したURLを表示します\n第一引数:URL");
                        break;
                    case "RunMailer":
                        mt.AddMethod("既定のメーラーを起動", member.Name, "既定のメーラーで起動します\n第一引数:アドレス\n第二引数:件名\n第三引数:本文\n第四引数:CC\n第五引数:Bcc");
                        break;
                    case "CloseMainWindow":
                        mt.AddMethod("プロセスに終了を要求する", member.Name, "指定したプロセスに終了を要求します。（通常終了させます。）\n名前で指定した場合、同名の別プロセスが閉じられる可能性があります。\n15秒以上終了しない場合は強制終了します。\n第一引数:プロセスIDで指定する場合PID、プロセス名の場合Nameと指定してください。\n第二引数:プロセスID又はプロセス名");
                        break;
                    case "KillProcess":
                        mt.AddMethod("プロセスを強制終了", member.Name, "指定したプロセスを強制終了させます。\nプロセスの状態によっては使用しているファイルが破損する恐れがあります。\n名前で指定した場合、同名の別プロセスが閉じられる可能性があります。\n第一引数:プロセスIDで指定する場合PID、プロセス名の場合Nameと指定してください。\n第二引数:プロセスID又はプロセス名");
                        break;
                }
            }
        }

        /// <summary>
        /// アプリケーションの説明を返します。
        /// </summary>
        /// <returns></returns>
        public string Info()
        {
            return "アプリケーションの起動などを行います。";
        }

        /// <summary>
        /// 役に立つメソッドを教える。
        /// </summary>
        /// <returns></returns>
        public MultiArgsLib.Method Members()
        {
            // Returns the same object the constructor filled, so Log entries from failed actions
            // build up there between calls.
            return mt;
        }

        /// <summary>
        /// 作ったのはだれだ
        /// </summary>
        /// <returns></returns>
        public string Creator()
        {
            return "山田　太郎\nブログはこちら→http://blog.example/";
        }

        /// <summary>
        /// ログを書く。
        /// </summary>
        public void WriteLog()
        {
            mt.WriteLog();
        }

        /// <summary>
        /// アプリケーションを起動しますよ。
        /// </summary>
        /// <param name="Args"></param>
        public void RunApp(string Args)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo PSInfo = new System.Diagnostics.ProcessStartInfo();
                // None keeps empty fields so positions stay fixed, e.g. "a.exe||-Max" gives
                // ["a.exe","","-Max"]. A string with no "|" gives one element, so param[1] throws
                // and the error is logged.
                string[] param = Args.Split(new string[]{"|"},StringSplitOptions.None);
                // FileName is set only when the path exists as a file; otherwise it stays empty,
                // Start throws and the error is logged.
                if (System.IO.File.Exists(param[0])) { PSInfo.FileName = param[0]; };
                // A directory that does not exist leaves WorkingDirectory at its default.
                if (System.IO.Directory.Exists(param[1])) { PSInfo.WorkingDirectory = param[1]; };
                // Must run after FileName and WorkingDirectory are set, because procargs compares
                // each field with them to keep the path and directory out of the argument string.
                PSInfo.Arguments = procargs(PSInfo, param);
                System.Diagnostics.Process p1 = System.Diagnostics.Process.Start(PSInfo);
                // Close frees this Process object's resources; the started program keeps running.
                p1.Close();
            }
            catch (Exception ex)
            {
                mt.Log.Add("エラーが発生しました。\n" + ex.Message);
            }
        }

        /// <summary>
        /// 終了まで待つアプリケーションだよ
        /// </summary>
        /// <param name="Args"></param>
        public void RunAppAndWait(string Args)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo PSInfo = new System.Diagnostics.ProcessStartInfo();
                string[] param = Args.Split(new string[] { "|" }, StringSplitOptions.None);
                if (System.IO.File.Exists(param[0])) { PSInfo.FileName = param[0]; };
                if (System.IO.Directory.Exists(param[1])) { PSInfo.WorkingDirectory = param[1]; };
                PSInfo.Arguments = procargs(PSInfo, param);
                System.Diagnostics.Process p1 = System.Diagnostics.Process.Start(PSInfo);
                // Blocks the calling thread with no timeout until the program exits.
                p1.WaitForExit();
                p1.Close();
            }
            catch (Exception ex)
            {
                mt.Log.Add("エラーが発生しました。\n" + ex.Message);
            }
        }

        /// <summary>
        /// ウェブサイトを表示するよ!
        /// </summary>
        /// <param name="URL"></param>
        public void RunURL(string URL)
        {
            try
            {
                // The string goes straight to Process.Start, which relies on the shell to open it
                // with its associated handler.
                System.Diagnostics.Process.Start(URL);
            }
            catch (Exception ex)
            {
                mt.Log.Add("エラーが発生しました。\n" + ex.Message);
            }
        }

        /// <summary>
        /// メーラー起動
        /// </summary>
        /// <param name="Args"></param>
        public void RunMailer(string Args)
        {
            try
            {
                string[] param = Args.Split(new string[] { "|" }, StringSplitOptions.None);
                string text = null;
                // Fields are appended by position, e.g. "a@b|Hi|Body" becomes
                // "mailto:a@b?subject=Hi&body=Body"; fields past the fifth are ignored.
                for (int i = 0; param.Length > i; i++)
                {
                    switch (i)
                    {
                        case 0:
                            text = "mailto:" + param[0];
                            break;
                        case 1:
                            text = text + "?subject=" + param[1];
                            break;
                        case 2:
                            text = text + "&body=" + param[2];
                            break;
                        case 3:
                            text = text+ "&cc=" + param[3];
                            break;
                        case 4:
                            text = text + "&bcc=" + param[4];
                            break;
                        default:
                            break;
                    }
                }
                System.Diagnostics.Process.Start(text);
            }
            catch (Exception ex)
            {
                mt.Log.Add("エラーが発生しました。\n" + ex.Message);
            }
        }

        /// <summary>
        /// 指定したアプリケーションのメインウィンドウを閉じます。
        /// </summary>
        /// <param name="Args"></param>
        public void CloseMainWindow(string Args)
        {
            try
            {
                System.Diagnostics.Process process1 = new System.Diagnostics.Process();
                // Unlike RunApp, empty fields are removed, so "PID||1234" gives ["PID","1234"].
                string[] param = Args.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                // If the first field is neither "PID" nor "Name", process1 stays a Process not
                // tied to any running process, and the calls below throw and are logged.
                if (param[0] == "PID")
                {
                    // int.Parse throws on non-numeric text and GetProcessById throws when no such
                    // process exists; both end in the catch.
                    process1 = System.Diagnostics.Process.GetProcessById(int.Parse(param[1]));
                }
                else if (param[0] == "Name")
                {
                    // Takes the first process with that name; an empty result throws
                    // IndexOutOfRangeException, which is logged.
                    process1 = System.Diagnostics.Process.GetProcessesByName(param[1])[0];
                }
                // Asks the process to close its main window; the boolean result is not checked, so
                // the wait below always runs.
                process1.CloseMainWindow();
                // Waits at most 15000 ms (15 seconds), then falls through to Kill if the process
                // is still running.
                process1.WaitForExit(15000);
                if (!process1.HasExited)
                {
                    process1.Kill();
                }
            }
            catch (Exception ex)
            {
                mt.Log.Add("エラーが発生しました。\n" + ex.Message);
            }
        }

        /// <summary>
        /// プロセスを強制終了する。
        /// </summary>
        /// <param name="Args"></param>
        public void KillProcess(string Args)
        {
            try
            {
                System.Diagnostics.Process process1 = new System.Diagnostics.Process();
                string[] param = Args.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                if (param[0]=="PID")
                {
                    process1= System.Diagnostics.Process.GetProcessById(int.Parse(param[1]));
                }
                else if(param[0]=="Name")
                {
                    process1 = System.Diagnostics.Process.GetProcessesByName(param[1])[0];
                }
                // Terminates the process at once, with no close request first.
                process1.Kill();
            }
            catch (Exception ex)
            {
                mt.Log.Add("エラーが発生しました。\n" + ex.Message);
            }
        }

        /// <summary>
        /// Walks every field, path and directory included. The first of -Max, -Min, -Hide or
        /// -Normal sets WindowStyle, and later window flags are passed on as plain arguments. Other
        /// fields are appended unless they equal FileName or WorkingDirectory. Example:
        /// ["C:\a.exe","C:\w","-Min","x","-Max"] with both paths existing gives Minimized and " x
        /// -Max".
        /// </summary>
        private string procargs(System.Diagnostics.ProcessStartInfo psi, string[] args)
        {
            string proc = null;
            bool isWindowStyle = false;
            foreach (string v in args)
            {
                switch (v)
                {
                    case "-Max":
                        if (!isWindowStyle) { psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized; isWindowStyle = true; }
                        else { proc = proc + " " + v; }
                        break;
                    case "-Min":
                        if (!isWindowStyle) { psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized; isWindowStyle = true; }
                        else { proc = proc + " " + v; }
                        break;
                    case "-Hide":
                        if (!isWindowStyle) { psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden; isWindowStyle = true; }
                        else { proc = proc + " " + v; }
                        break;
                    case "-Normal":
                        if (!isWindowStyle) { psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal; isWindowStyle = true; }
                        else { proc = proc + " " + v; }
                        break;
                    default:
                        // When the path did not exist, FileName is empty, so the path field is not
                        // filtered here and is appended as an argument.
                        if (psi.FileName != v && psi.WorkingDirectory != v)
                        {
                            proc = proc + " " + v;
                        }
                        break;
                }
            }
            // Each appended value starts with a space, so the result has a leading space. It is
            // null when nothing was appended.
            return proc;
        }
    }
}

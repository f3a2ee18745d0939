/*
 * Writes a default Setting.XML if none exists, then loads the plugins through Args. With no
 * arguments it prints the plugin folder, each plugin and each function with its description.
 * Otherwise it runs each argument in order as a plugin call and then calls MethodsComplete once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProcArg;

namespace Proc
{
    static class Program
    {
        /// <summary>
        /// 引数「プラグイン名|機能名|引数1|引数2|…」を順に実行する
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //設定ファイルがなければ既定の設定を書き込む
            if (!File.Exists("Setting.XML"))
            {
                // The default setting turns the error message box on and disables no plugin; the
                // no-argument test checks for the ShowErrorMsgBox value written here.
                MultiArgsSetting setting = new MultiArgsSetting();
                setting.ShowErrorMsgBox = true;
                setting.DisablePlugin = new List<string>();
                Settings.WriteSetting(setting);
            }

            //プラグインを読み込む
            Args arg = new Args();

            //引数がなければプラグインと機能の一覧を表示する
            if (args.Length == 0)
            {
                Console.WriteLine(arg.PluginDirectoryPath);
                // DLLFiles, PluginInfos and PluginCreators are read with the same index, so entry
                // i of each list belongs to the same plugin.
                for (int i = 0; arg.DLLFiles.Count > i; i++)
                {
                    Console.WriteLine(arg.DLLFiles[i] + " : " + arg.PluginInfos[i] + " (" + arg.PluginCreators[i].Replace("\n", " ") + ")");
                }
                for (int i = 0; arg.MethodNames.Count > i; i++)
                {
                    Console.WriteLine(arg.DLLNames[i] + "|" + arg.MethodNames[i] + " : " + arg.MethodTitles[i]);
                    // Indents every line of a multi-line description by four spaces so it stays
                    // under its "Plugin|Method : title" line.
                    Console.WriteLine("    " + arg.MethodDescriptions[i].Replace("\n", "\n    "));
                }
            }

            //引数を順に実行する
            foreach (string program in args)
            {
                // Only the first '|' is used, so "FileOperation|WriteFile|a.txt|hello" becomes the
                // plugin "FileOperation" and "WriteFile|a.txt|hello", which keeps the function
                // name and its own arguments together.
                int sep = program.IndexOf('|');
                arg.DoArgMethod(program.Substring(0, sep), program.Substring(sep + 1), true);
            }

            //各プラグインのログを書き込む
            arg.MethodsComplete();
        }
    }
}

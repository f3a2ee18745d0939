/*
 * Finds plugin DLLs in the Plugins folder next to the executable. It creates each DLL's
 * MultiArgsPlugin class by reflection and exposes the plugins' method names, titles and
 * descriptions. The constructor does all the loading, so the lists are filled before any other
 * member can be used. Instances, their types and their assembly names sit in three private lists
 * at matching indexes. DoMethod, DoArgMethod and MethodsComplete scan those lists and call plugin
 * methods by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using MultiArgsLib;
using ProcArg;

namespace Proc
{
    public class Args
    {

        #region プラグインロード

        /// <summary>
        /// Stays null until loading reaches the assignment, which does not happen when reading the
        /// settings throws.
        /// </summary>
        private string plugdir = null;
        /// <summary>
        /// An exception outside the per-plugin try is swallowed by the outer catch and ends the
        /// scan, so no later plugins are loaded. Examples are a missing Setting.XML, a missing
        /// Plugins folder, or an assembly that LoadFrom rejects.
        /// </summary>
        private void PluginCreateInstance()
        {
            try
            {
                ProcArg.MultiArgsSetting setting = Settings.LoadSetting();
                plugdir = Application.StartupPath + "\\Plugins";
                foreach (string plug in Directory.GetFiles(plugdir, "*.dll"))
                {
                    string plugname = Path.GetFileName(plug);
                    // DisablePlugin entries are compared with the file name without its extension,
                    // so an entry Foo skips Foo.dll.
                    if (setting.DisablePlugin.Contains(Path.GetFileNameWithoutExtension(plugname)))
                    {
                        continue;
                    }
                    // The MultiArgsLib DLL is always skipped, even when it is not listed as
                    // disabled.
                    if (Path.GetFileNameWithoutExtension(plugname) == "MultiArgsLib")
                    {
                        continue;
                    }
                    Assembly asm = Assembly.LoadFrom(plugdir + "/" + plugname);
                    // The class must be MultiArgsPlugin inside a namespace equal to the file name,
                    // e.g. Foo.dll needs Foo.MultiArgsPlugin. A DLL without that class gets null
                    // here and is passed over without a message.
                    Type type = asm.GetType(Path.GetFileNameWithoutExtension(plugname) + ".MultiArgsPlugin");
                    try
                    {
                        if (type != null)
                        {
                            object obj = Activator.CreateInstance(type);
                            Asms.Add(Path.GetFileNameWithoutExtension(plug));
                            objs.Add(obj);
                            types.Add(type);
                            // An empty type array matches only parameterless overloads. If Info,
                            // Members or Creator is absent, GetMethod returns null and Invoke
                            // throws the NullReferenceException caught below; by then Asms, objs
                            // and types have already been appended.
                            MethodInfo methodinfoInfo = type.GetMethod("Info", new Type[0]);
                            object obj_methodinfoInfo = methodinfoInfo.Invoke(obj, null);
                            MethodInfo methodinfoMembers = type.GetMethod("Members", new Type[0]);
                            object obj_methodinfoMembers = methodinfoMembers.Invoke(obj, null);
                            MethodInfo methodinfoCreator = type.GetMethod("Creator", new Type[0]);
                            object obj_methodinfoCreator = methodinfoCreator.Invoke(obj, null);

                            Method mems = (Method)obj_methodinfoMembers;
                            MethodNames.AddRange(mems.GetMethods);
                            MethodTitles.AddRange(mems.GetTitles);
                            MethodDescriptions.AddRange(mems.GetDescriptions);
                            // One DLL name is added per method so DLLNames stays index-aligned
                            // with MethodNames; a plugin exposing three methods adds its name
                            // three times.
                            for (int i = 1; i <= mems.GetMethods.Length; i++)
                            {
                                DLLNames.Add(Path.GetFileNameWithoutExtension(plugname));
                            }
                            // DLLFiles, PluginInfos and PluginCreators get one entry per plugin
                            // rather than per method.
                            DLLFiles.Add(Path.GetFileNameWithoutExtension(plugname));
                            PluginInfos.Add(obj_methodinfoInfo.ToString());
                            PluginCreators.Add(obj_methodinfoCreator.ToString());
                        }
                    }
                    catch (NullReferenceException)
                    {
                        if (setting.ShowErrorMsgBox)
                        {
                            MessageBox.Show("\"" + Path.GetFileNameWithoutExtension(plugname) + "\"の読み込みに失敗しました。\n必要なメソッドが存在しません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    catch (Exception e)
                    {
                        if (setting.ShowErrorMsgBox)
                        {
                            MessageBox.Show("\"" + Path.GetFileNameWithoutExtension(plugname) + "\"の読み込みに失敗しました。\n" + e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string PluginDirectoryPath
        {
            get { return plugdir; }
        }
        #endregion
        public List<string> MethodNames = new List<string>();
        public List<string> MethodTitles = new List<string>();
        public List<string> MethodDescriptions = new List<string>();
        public List<string> DLLNames = new List<string>();//MethodNames.Countと合わせてMethodの詳細にどのDLLから取ってきたかが分かるように
        public List<string> DLLFiles = new List<string>();
        public List<string> PluginInfos = new List<string>();
        public List<string> PluginCreators = new List<string>();
        /// <summary>
        /// objs, types and Asms are parallel: index i holds one plugin instance, its type and its
        /// assembly name.
        /// </summary>
        private List<object> objs = new List<object>();
        private List<Type> types = new List<Type>();
        //Assembly Names
        private List<string> Asms = new List<string>();
        public Args()
        {
            PluginCreateInstance();
        }

        /// <summary>
        /// Calls the named parameterless method on every loaded plugin whose assembly name matches;
        /// no match does nothing. A missing method makes GetMethod return null, so a
        /// NullReferenceException reaches the caller.
        /// </summary>
        public void DoMethod(string AssemblyName, string MethodName)
        {
            for (int i = 0; objs.Count > i; i++)
            {
                if (AssemblyName == Asms[i])
                {
                    MethodInfo method = types[i].GetMethod(MethodName, new Type[0]);
                    method.Invoke(objs[i], new object[0]);
                }
            }
        }

        /// <summary>
        /// Splits Program at each |, takes the first piece as the method name and rejoins the rest
        /// as a single string argument. For example, Open|a|b calls Open with a|b, and Open alone
        /// calls it with an empty string.
        /// </summary>
        public void DoArgMethod(string AssemblyName, string Program, bool ShowDialog)
        {
            string[] instSplit = Program.Split(new string[] { "|" }, StringSplitOptions.None);
            string[] paramSplit = new string[instSplit.Length - 1];
            Array.Copy(instSplit, 1, paramSplit, 0, instSplit.Length - 1);
            DoMethodFromString(AssemblyName, instSplit[0], new object[] { string.Join("|", paramSplit) }, ShowDialog);
        }


        /// <summary>
        /// Only an overload taking exactly one string is looked up. On failure with ShowDialog set,
        /// a message box is shown and the details go to the console; otherwise the exception is
        /// rethrown.
        /// </summary>
        private void DoMethodFromString(string AssemblyName, string MethodName, object[] Parameter, bool ShowDialog)
        {
            try
            {
                for (int i = 0; objs.Count > i; i++)
                {
                    if (AssemblyName == Asms[i])
                    {
                        Type[] params_type_arr = { typeof(string) };
                        MethodInfo method = types[i].GetMethod(MethodName, params_type_arr);
                        method.Invoke(objs[i], Parameter);
                    }
                }
            }
            catch (Exception e)
            {
                if (ShowDialog)
                {
                    MessageBox.Show("エラーが発生しました。\n引数が正しくない可能性があります", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Console.WriteLine(e.Message + "----" + e.StackTrace);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Calls each loaded plugin's parameterless WriteLog in load order. A plugin lacking it
        /// makes GetMethod return null, and the loop stops with a NullReferenceException.
        /// </summary>
        public void MethodsComplete()
        {
            for (int i = 0; objs.Count > i; i++)
            {
                MethodInfo method = types[i].GetMethod("WriteLog", new Type[0]);
                method.Invoke(objs[i], null);
            }
        }
    }
}

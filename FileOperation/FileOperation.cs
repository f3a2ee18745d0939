/*
 * Exposes file operations (move, copy, rename, delete, attribute change and write) as a plugin
 * whose public operation methods each take one string of arguments separated by |. At construction
 * it reflects over its own declared members and registers a display name and help text for each of
 * the six operation methods with a shared MultiArgsLib.Method object, which Members() hands out.
 * Inside each operation, errors and missing paths are caught or checked and appended as messages
 * to that object's Log list instead of being rethrown. WriteLog() writes that log out, and the
 * finalizer calls it too.
 */
using System;
using System.Collections.Generic;

using System.IO;
namespace FileOperation
{
    /// <summary>
    /// The single MultiArgsLib.Method instance is created by the field initializer before the
    /// constructor body runs. So it already exists when the constructor registers methods, and it
    /// is the same object returned by Members and used for every log entry.
    /// </summary>
    public class MultiArgsPlugin
    {


        //Methodクラスのインスタンスを作成し、コンストラクタにこのファイルのあるフォルダ名を渡す

        MultiArgsLib.Method mt = new MultiArgsLib.Method("FileOperation");


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MultiArgsPlugin()
        {
            //自分自身のClassTypeを取得

            Type cls = typeof(MultiArgsPlugin);


            //自分自身にあるメソッド情報をすべて取得

            System.Reflection.MemberInfo[] mems = cls.GetMembers(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);

            // GetMembers returns members in no guaranteed order, so registration order follows
            // whatever the runtime yields. Fields, constructors and the metadata methods also pass
            // through here but match no case and are skipped.
            foreach (System.Reflection.MemberInfo mem in mems)
            {


                //メソッドをMethodListに追加していく

                switch (mem.Name)
                {
                    // The case labels must equal the method names exactly. Renaming an operation
                    // method without updating its label leaves it unregistered, with no error.
                    case "FileMove":

                        // AddMethod receives a display label, the real member name taken from
                        // reflection, and help text whose lines are separated by \n. The "first
                        // argument / second argument" the help describes are passed joined by | in
                        // one string.
                        mt.AddMethod("ファイルを移動", mem.Name, "指定したファイルを移動します。\n第一引数:移動元のファイル\n第二引数:移動先のフォルダ");

                        break;

                    case "FileCopy":

                        mt.AddMethod("ファイルをコピー", mem.Name, "指定したファイルをコピーします。\n第一引数:コピー元のファイル\n第二引数:コピー先のフォルダ");

                        break;

                    case "RenameFile":

                        mt.AddMethod("ファイルをリネーム", mem.Name, "指定したファイルをリネームします。\n第一引数:リネーム元のファイル\n第二引数:拡張子を含むリネームする名前");

                        break;

                    case "DeleteFile":

                        mt.AddMethod("ファイルを削除", mem.Name, "指定したファイルを削除します。\n第一引数:削除するファイル");

                        break;

                    case "FileAttributes":

                        // This help text documents the Name:Value pair format that FileAttributes
                        // parses, such as ReadOnly:True, one pair per |-separated piece after the
                        // file path.
                        mt.AddMethod("ファイルの属性を変更", mem.Name, "指定したファイルの属性を変更します。\n第一引数:属性を変更するファイル\n以降:変更する属性名と有効か無効かの値をコロン(:)で挟む\n\n変更する属性名\nReadOnly---読み取り専用\nHidden---隠しファイル\nSystem---システムファイル\nTemporary---一時ファイル\nArchive---アーカイブ状態\n\n有効か無効かの値\nTrue---有効\nFalse---無効\n\n例)ReadOnly:True　読み取り専用属性を有効にする");

                        break;

                    case "WriteFile":

                        mt.AddMethod("ファイルに書き込み", mem.Name, "指定したファイルに書き込みます。。\n存在しない場合は作成されます。\n第一引数:書き込むファイル\n第二引数:書き込む内容");

                        break;

                }
            }

        }
       /// <summary>
       /// プラグインの説明を返します
       /// </summary>
       /// <returns></returns>
        public string Info()
        {

            return "ファイル操作を行います。";

        }

        
       /// <summary>
       /// クラスのメソッドを取得するメソッドです
       /// 基本的にこのままでよいです
       /// </summary>
       /// <returns></returns>
        public MultiArgsLib.Method Members()
        {


            //メソッド情報を返す

            return mt;


        }

        
       /// <summary>
       /// プラグイン作者を返します
       /// </summary>
       /// <returns></returns>
        public string Creator()
        {

            // Returns a fixed two-line credit string, with the lines joined by \n.
            return "山田　太郎\nブログはこちら→http://blog.example/";

        }

        
       /// <summary>
       /// プラグインからエラー出力したものをファイルに吐き出します
       /// ログに出力するには List<string>のLog.Add()を使用してください
       /// </summary>
        public void WriteLog()
        {


            //ログファイルを吐き出します

            mt.WriteLog();

        }

        /// <summary>
        /// ファイルを移動します
        /// 第一引数は移動元のファイル、第二引数は移動先のフォルダを一引数に渡してください
        /// </summary>
        /// <param name="Args"></param>
        public void FileMove(string Args)
        {


            //引数を分割して格納する配列を作成

            string[] s = Args.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);


            //ファイルの存在確認

            //存在していなかったら

            try
            {
                // Split uses RemoveEmptyEntries, so "a.txt||D:\dst" still yields two items. An
                // empty Args, or one with a single piece, makes s[0] or s[1] throw
                // IndexOutOfRangeException, which the outer catch logs.
                if (!File.Exists(s[0]))
                {


                    //ログに出力

                    mt.Log.Add("移動元のファイルが存在しません。");

                }
                else
                {


                    //移動先のフォルダの存在確認

                    //存在していなかったら

                    if (!Directory.Exists(s[1]))
                    {


                        //ログに記録

                        mt.Log.Add("移動先のフォルダが存在しません。");

                    }
                    else
                    {
                        //ファイルを移動

                        try
                        {

                            // The target is the folder plus "/" plus the source's file name: s =
                            // {"C:\in\a.txt", "D:\out"} gives "D:\out/a.txt", and Windows accepts
                            // the mixed separator. File.Move throws if a file of that name already
                            // exists there. This inner catch logs the message together with the
                            // stack trace, which the other handlers do not include.
                            File.Move(s[0], s[1] + "/" + Path.GetFileName(s[0]));

                        }
                        catch (Exception e)
                        {
                            //最重要情報　　絶対にする

                            //ログに出力

                            mt.Log.Add(e.Message + ":" + e.StackTrace);

                        }
                    }

                }
            }
            //読み込み専用ファイルだった場合や、パスに記号が含まれていたり、フォルダを開いていたりしても「IOException」が出ます。
            catch (Exception e)
            {
                //情報不足を防ぐため、ログに出力
                mt.Log.Add("エラーが発生しました。\n" + e.Message);

            }
        }
        
       /// <summary>
       /// ファイルをコピーします
       /// 第一引数はコピー元のファイル、第二引数はコピー先のフォルダを一引数に渡してください
       /// </summary>
       /// <param name="Args"></param>
        public void FileCopy(string Args)
        {


            //引数を分割して格納する配列を作成

            string[] s = Args.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);


            //ファイルの存在確認

            //存在していなかったら

            try
            {
                // Same checks as FileMove. A missing destination folder is only logged and never
                // created.
                if (!File.Exists(s[0]))
                {


                    //ログに出力

                    mt.Log.Add("コピー元のファイルが存在しません。");

                }
                else
                {


                    //移動先のフォルダの存在確認

                    //存在していなかったら

                    if (!Directory.Exists(s[1]))
                    {


                        //ログに記録

                        mt.Log.Add("コピー先のフォルダが存在しません。");

                    }
                    else
                    {
                        //ファイルをコピー

                        try
                        {

                            // The third argument true makes Copy overwrite a file of the same name
                            // already in the destination folder instead of throwing.
                            File.Copy(s[0], s[1] + "/" + Path.GetFileName(s[0]), true);

                        }
                        catch (Exception e)
                        {


                            //ログに出力

                            mt.Log.Add("エラーが発生しました。\n" + e.Message);

                        }
                    }

                }
            }
            //読み込み専用ファイルだった場合や、パスに記号が含まれていたり、フォルダを開いていたりしても「IOException」が出ます。
            catch (Exception e)
            {
                //情報不足を防ぐため、ログに出力
                mt.Log.Add("エラーが発生しました。\n" + e.Message);

            }
        }
        
       /// <summary>
       /// ファイルをリネームします
       /// 第一引数はリネームするファイル、第二引数は拡張子を含む変更する名前を一引数に渡してください
       /// </summary>
        public void RenameFile(string Args)
        {


            //引数を分割して格納する配列を作成

            string[] s = Args.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);


            //ファイルの存在確認

            //存在していなかったら

            try
            {
                // s[1] is treated as a bare file name, placed in the source file's own directory.
                if (!File.Exists(s[0]))
                {


                    //ログに出力

                    mt.Log.Add("ファイルが存在しません。");

                }
                else
                {


                    //変更後のファイルが存在しているかどうかを確認

                    //存在していたら

                    if (File.Exists(Path.GetDirectoryName(s[0]) + "\\" + s[1]))
                    {


                        //ログに記録

                        mt.Log.Add("同名のファイルがすでに存在しています。");

                    }
                    else
                    {
                        //ファイルをリネーム

                        try
                        {

                            // Example: s = {"C:\work\old.txt", "new.log"} moves the file to
                            // "C:\work\new.log". The existence check above gives a name clash its
                            // own log message. A file created between that check and this move
                            // still makes File.Move throw into the inner catch.
                            File.Move(s[0], Path.GetDirectoryName(s[0]) + "\\" + s[1]);

                        }
                        catch (Exception e)
                        {


                            //ログに出力

                            mt.Log.Add("エラーが発生しました。\n" + e.Message);

                        }
                    }

                }
            }
            //読み込み専用ファイルだった場合や、パスに記号が含まれていたり、フォルダを開いていたりしても「IOException」が出ます。
            catch (Exception e)
            {
                //情報不足を防ぐため、ログに出力
                mt.Log.Add("エラーが発生しました。\n" + e.Message);

            }
        }

        /// <summary>
        /// ファイルを削除します
        /// 第一引数は削除するファイルのパスを渡してください
        /// </summary>
        /// <param name="Args"></param>
        public void DeleteFile(string Args)
        {


            //引数を分割して格納する配列を作成

            string[] s = Args.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);


            // File.Delete does not throw when the file is absent, so deleting a missing path adds
            // nothing to the log. The Split runs before this try, so only the indexing of s[0] and
            // the delete itself are guarded.
            try
            {
                //ファイルを削除

                File.Delete(s[0]);

            }
            catch (Exception e)
            {
                //ログに記録

                mt.Log.Add("エラーが発生しました。\n" + e.Message);

            }

        }

        /// <summary>
        /// ファイルの属性を変更します
        /// 変更する属性名は
        /// ReadOnly---読み取り専用
        /// Hidden---隠しファイル
        /// System---システムファイル
        /// Temporary---一時ファイル
        /// Archive---アーカイブ状態
        /// です
        /// 変更する属性値はTrueかFalseです
        /// その二つを「:」で挟んで引数に渡してください。
        /// </summary>
        /// <param name="Args"></param>
        public void FileAttributes(string Args)
        {
            // Splitting, parsing and every attribute change sit inside this one try. A malformed
            // pair therefore stops the loop midway, and changes already applied to the file by
            // earlier pairs stay in place.
            try
            {
                //引数を分割して格納するlistを作成

                List<string> l = new List<string>();

                //分けたものをlistに格納していく

                l.AddRange(Args.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries));


                //属性取得する準備

                FileInfo fi = new FileInfo(l[0]);


                //ファイルの存在確認

                if (!File.Exists(l[0]))
                {
                    //存在していなければログを記録

                    mt.Log.Add("ファイルが存在しません。");


                    //これ以上メソッドを続行できないので強制終了

                    return;
                }


                //listからファイルのパスを消しておく

                l.RemoveAt(0);

                //属性を変更していく

                foreach (string s in l)
                {


                    //一つ一つ属性名と属性値に分ける

                    string[] str = s.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);


                    //属性によって処理を変える
                    
                    switch (str[0])
                    {
                        // Every assignment to fi.Attributes writes to the file at once: |= turns
                        // one flag on, and &= ~ turns it off while keeping the others.
                        // Convert.ToBoolean accepts "True" or "false" in any letter case and
                        // throws FormatException for other text. A piece without a colon leaves
                        // str with one element, so str[1] throws.
                        case "ReadOnly":
                            
                        //読み取り専用属性を有効にするか無効にするか
                            
                        if (Convert.ToBoolean(str[1]))
                            {


                                //有効にする

                                fi.Attributes |= System.IO.FileAttributes.ReadOnly;


                            }
                            else
                            {


                                //無効にする

                                fi.Attributes &= ~System.IO.FileAttributes.ReadOnly;


                            }

                            break;



                        // Names are matched case-sensitively, and an unrecognised name matches no
                        // case, so it is ignored without a log entry. Pairs apply in the order
                        // given: "C:\a.txt|Hidden:True|ReadOnly:False" sets Hidden, then clears
                        // ReadOnly.
                        case "Hidden":
                           

                            if (Convert.ToBoolean(str[1]))
                            {


                                //有効にする

                                fi.Attributes |= System.IO.FileAttributes.Hidden;


                            }
                            else
                            {


                                //無効にする

                                fi.Attributes &= ~System.IO.FileAttributes.Hidden;


                            }
                            break;


                        // Because RemoveEmptyEntries also applies to the colon split, a piece like
                        // ":True" yields str = {"True"}. That value reaches the switch as the name
                        // and matches nothing.
                        case "System":
                          

                            if (Convert.ToBoolean(str[1]))
                            {


                                //有効にする

                                fi.Attributes |= System.IO.FileAttributes.System;


                            }
                            else
                            {


                                //無効にする

                                fi.Attributes &= ~System.IO.FileAttributes.System;


                            }

                            break;


                        case "Temporary":
                           

                            if (Convert.ToBoolean(str[1]))
                            {


                                //有効にする

                                fi.Attributes |= System.IO.FileAttributes.Temporary;


                            }
                            else
                            {


                                //無効にする

                                fi.Attributes &= ~System.IO.FileAttributes.Temporary;


                            }

                            break;


                        case "Archive":
                           

                            // Clearing Archive removes only that flag. Any other flag set by an
                            // earlier pair in the same call is kept, because each step reads the
                            // current attributes before changing them.
                            if (Convert.ToBoolean(str[1]))
                            {


                                //有効にする

                                fi.Attributes |= System.IO.FileAttributes.Archive;


                            }
                            else
                            {


                                //無効にする

                                fi.Attributes &= ~System.IO.FileAttributes.Archive;


                            }
                            break;



                    }

                }
            

            }
            catch (Exception e)
            {
                //最重要情報　　絶対にする


                //ログに出力

                mt.Log.Add("エラーが発生しました。\n" + e.Message);


            }
        }

        /// <summary>
        /// ファイルに書き込みます
        /// </summary>
        /// <param name="Args"></param>
        public void WriteFile(string Args)
        {
            // A StreamWriter opened with only a path creates the file or truncates an existing
            // one, and writes UTF-8 without a byte order mark, so s[1] replaces the whole content.
            // Since | separates arguments and empty pieces are dropped, text containing | is cut
            // at the first one, and text with leading | characters shifts to s[0]'s side. A file
            // path without content makes s[1] throw before anything is written, but the file has
            // already been created or emptied by then.
            try
            {


                //引数を分割して格納する配列を作成

                string[] s = Args.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);


                //ファイルに書き込みます

                StreamWriter sw = new StreamWriter(s[0]);


                    //UTF-8で書き込む

                    sw.Write(s[1]);


                    //書き込んだら速やかに閉じる

                    sw.Close();


            }
            catch (Exception e)
            {


                //情報不足を防ぐため、ログに出力

                mt.Log.Add("エラーが発生しました。\n" + e.Message);


            }

        }






        //デストラクタ

        ~MultiArgsPlugin()
        {

            //ログファイルを吐き出します

            mt.WriteLog();

        }


    }
}

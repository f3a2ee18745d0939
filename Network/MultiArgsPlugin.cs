/*
 * Exposes network file transfers as actions for a MultiArgs host. The constructor reflects over
 * this class's own declared members and registers help text for HTTPDownload, FTPDownload and
 * FTPUpload in the shared mt object, which Members hands to the host. Each action receives one
 * string whose positional parts are separated by '|' and split by SplitArg. Each action first
 * tests connectivity through CheckNetwork, then transfers. Both the no-network case and any
 * exception are recorded in mt.Log instead of being thrown, and that log is flushed by WriteLog or
 * by the finalizer.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;

namespace Network
{
    public class MultiArgsPlugin
    {
        /// <summary>
        /// MultiArgs提出用メソッドライブラリ
        /// </summary>
        private MultiArgsLib.Method mt = new MultiArgsLib.Method("Network");

        #region <基本動作>
        /// <summary>
        /// 基本動作
        /// </summary>
        public MultiArgsPlugin()
        {
            //コンポーネントのメソッド一覧を取得
            Type ty = typeof(Network.MultiArgsPlugin);

            //メソッドの一覧を取得
            System.Reflection.MemberInfo[] members = ty.GetMembers(System.Reflection.BindingFlags.DeclaredOnly
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Static
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Public);

            //members変数化のメソッドを1つずつ取り出し
            foreach (System.Reflection.MemberInfo member in members)
            {
                //メソッドに対する説明を書き込み
                switch (member.Name)
                {
                    // Only members whose names match these cases are registered, and member.Name
                    // is passed as the registered name, so renaming an action method silently
                    // drops its description; every other declared member falls through the switch.
                    case "HTTPDownload":
                        // The help text lists arguments in the same positional order that SplitArg
                        // produces, so the text and the arg indexes below must change together.
                        mt.AddMethod("HTTPサーバーからファイルをダウンロード", member.Name,
                        "指定したURLからファイルをダウンロードします。" + '\n' +
                        "第一引数:ダウンロードするファイルのURL" + '\n' +
                        "第二引数:ダウンロードするファイルの保存場所" + '\n' +
                        "第三引数:ユーザーネーム（オプション）" + '\n' +
                        "第四引数:パスワード（オプション）");
                        break;
                    case "FTPDownload":
                        mt.AddMethod("FTPサーバーからファイルをダウンロード", member.Name,
                        "指定したURLからファイルをダウンロードします。" + '\n' +
                        "第一引数:ダウンロードするファイルのURL" + '\n' +
                        "第二引数:ダウンロードするファイルの保存場所" + '\n' +
                        "第三引数:ユーザーネーム" + '\n' +
                        "第四引数:パスワード" + '\n' +
                        "第五引数:転送モード" + '\n' +
                        "第六引数:Passiveモード" + "\n\n" +
                        "転送モード" + '\n' +
                        "Binary---バイナリモード（テキストファイル以外）" + '\n' +
                        "Ascii---アスキーモード（テキストファイル向け）" + '\n' +
                        "転送モードの記載が正しくない場合はアスキーモードで転送されます。" + "\n\n" +
                        "Passiveモード" + '\n' +
                        "True---有効" + '\n' +
                        "False---無効");
                        break;
                    case "FTPUpload":
                        mt.AddMethod("FTPサーバーへファイルをアップロード", member.Name,
                        "指定したURLへファイルをアップロードします。" + '\n' +
                        "同名のファイルが存在する場合指定された上書き方法を利用します。。" + '\n' +
                        "第一引数:アップロード先のURL" + '\n' +
                        "第二引数:アップロードするファイルのパス" + '\n' +
                        "第三引数:ユーザーネーム" + '\n' +
                        "第四引数:パスワード" + '\n' +
                        "第五引数:転送モード" + '\n' +
                        "第六引数:Passiveモード" + '\n' +
                        "第七引数:上書き方法" + "\n\n" +
                        "転送モード" + '\n' +
                        "Binary---バイナリモード（テキストファイル以外）" + '\n' +
                        "Ascii---アスキーモード（テキストファイル向け）" + '\n' +
                        "転送モードの記載が正しくない場合はアスキーモードで転送されます。" + "\n\n" +
                        "Passiveモード" + '\n' +
                        "True---有効" + '\n' +
                        "False---無効" + "\n\n" +
                        "上書き方法" + '\n' +
                        "Unique---同名のファイルが存在する場合、サーバーが自動でユニークな名前を付けます。" + '\n' +
                        "Append---同名のファイルが存在する場合、追加書き込みします。" + '\n' +
                        "OverWrite---同名のファイルが存在する場合、上書きします。" + '\n' +
                        "上書き方法の記載が正しくない場合は上書きされます。"
                        );
                        break;
                }
            }
        }

        /// <summary>
        /// コンポーネントの説明
        /// </summary>
        /// <returns>string</returns>
        public string Info()
        {
            return "ネットワークを利用する動作を追加します。";
        }

        /// <summary>
        /// メソッド一覧
        /// </summary>
        /// <returns>Methodクラス</returns>
        public MultiArgsLib.Method Members()
        {
            // Returns the same instance the constructor filled, so the host sees the registered
            // entries and the same Log that the actions append to.
            return mt;
        }

        /// <summary>
        /// コンポーネントの作者名
        /// </summary>
        /// <returns>string</returns>
        public string Creator()
        {
            return "山田\u3000太郎" + '\n' + "ブログはこちら→http://blog.example/";
        }

        /// <summary>
        /// plugin.logにログを残す（デストラクタを利用した場合開放の保証はない）
        /// </summary>
        public void WriteLog()
        {
            //ログ書き込み
            mt.WriteLog();
        }
        #endregion

        #region <機能>

        #region <HTTPダウンロード>
        /// <summary>
        /// Expects "URL|savePath" with an optional "|user|password"; parts beyond the fourth are
        /// ignored.
        /// </summary>
        public void HTTPDownload(string Args)
        {
            try
            {
                // Reading CheckNetwork sends a live HTTP HEAD request, so every action costs one
                // extra round trip before the transfer begins.
                if (!CheckNetwork)
                {
                    mt.Log.Add("ネットワークに接続できません。");
                    return;
                }

                // For "URL|PATH", arg[0] is the URL and arg[1] the save path. With fewer than two
                // parts, arg[1] throws IndexOutOfRangeException, which the catch below logs.
                string[] arg = SplitArg(Args);
                WebClient wc = new WebClient();
                // With three parts, the user name is sent with an empty password. With four or
                // more parts, the fourth part replaces it as the password.
                if (2 < arg.Length)
                {
                    wc.Credentials = new NetworkCredential(arg[2], "");
                    if (3 < arg.Length)
                    {
                        wc.Credentials = new NetworkCredential(arg[2], arg[3]);
                    }
                }

                // Blocks until the whole file has been written to arg[1].
                wc.DownloadFile(arg[0], arg[1]);

                wc.Dispose();
            }
            catch (Exception ex)
            {
                // The caller never receives an exception from this method, so the log is the only
                // record of a failed download.
                mt.Log.Add("エラーが発生しました。" + '\n' + ex.Message);
            }
        }
        #endregion

        #region <FTPダウンロード>
        /// <summary>
        /// Needs six parts: URL|localPath|user|password|mode|passive. Missing parts cause an
        /// IndexOutOfRangeException, which is logged by the catch.
        /// </summary>
        public void FTPDownload(string Args)
        {
            try
            {
                if (!CheckNetwork)
                {
                    mt.Log.Add("ネットワークに接続できません。");
                    return;
                }

                string[] arg = SplitArg(Args);

                // FTPリクエストを作成
                System.Net.FtpWebRequest ftpReq =
                    (System.Net.FtpWebRequest)System.Net.WebRequest.Create(
                        new System.Uri(arg[0]));
                // Unlike HTTPDownload, credentials are mandatory here: arg[3] must exist even if
                // it is empty, as in "URL|PATH|user||Binary|True".
                ftpReq.Credentials = new System.Net.NetworkCredential(
                    arg[2], arg[3]);
                //メソッドにRETRを設定
                ftpReq.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                //KeepAliveをfalse（ログイン状態にしない）にする
                ftpReq.KeepAlive = false;

                //転送タイプをアスキーモードにする
                //デフォルト
                bool Usebinary = false;
                //バイナリ
                if (arg[4] == "Binary")
                {
                    Usebinary = true;
                }
                //アスキー
                else if (arg[4] == "Ascii")
                {
                    Usebinary = false;
                }
                // The mode comparison is case-sensitive, so "binary" or any unknown text keeps the
                // false default and transfers in ASCII. The next line's Convert.ToBoolean accepts
                // "True"/"False" in any case and throws FormatException for other text, which ends
                // up in the log.
                ftpReq.UseBinary = Usebinary;
                //Passiveモードを設定
                ftpReq.UsePassive = Convert.ToBoolean(arg[5]);

                //サーバーからのレスポンスを取得
                System.Net.FtpWebResponse ftpRes =
                    (System.Net.FtpWebResponse)ftpReq.GetResponse();
                //Streamを取得
                System.IO.Stream resStrm = ftpRes.GetResponseStream();


                // 保存先のファイルを開く
                System.IO.FileStream fileStrm = new System.IO.FileStream(
                    arg[1],
                    System.IO.FileMode.Create,
                    System.IO.FileAccess.Write);

                // バッファ
                byte[] buf = new byte[1024];
                // Copies in chunks of up to 1024 bytes and writes only readSize bytes of each. For
                // example, a 2500-byte file reads 1024, 1024 and 452, then 0, which ends the loop.
                int readSize;

                // バッファを利用して、ファイルのダウンロードを行う
                while (true)
                {
                    // レスポンスのストリームからバッファへ読み込む
                    readSize = resStrm.Read(buf, 0, buf.Length);

                    // 読み込むデータがなくなれば終了
                    if (readSize == 0) break;

                    // filestreamに入力
                    fileStrm.Write(buf, 0, readSize);
                }

                // FileStreamを閉じる
                fileStrm.Close();

                // ネットワークストリームを閉じる
                resStrm.Close();


                // サーバーからのレスポンスを表示する
                System.Console.WriteLine("{0}: {1}",
                    ftpRes.StatusCode,
                    ftpRes.StatusDescription);

                // FtpWebResponseを閉じる
                ftpRes.Close();

            }
            catch (Exception ex)
            {
                mt.Log.Add("エラーが発生しました。" + '\n' + ex.Message);
            }
        }
        #endregion

        #region <FTPアップロード>
        /// <summary>
        /// Wraps uploadfile in the connectivity check and the catch, so every exception raised
        /// inside uploadfile, including a bad argument count, is logged here.
        /// </summary>
        public void FTPUpload(string Args)
        {
            try
            {
                if (!CheckNetwork)
                {
                    mt.Log.Add("ネットワークに接続できません。");
                    return;
                }

                uploadfile(Args);
            }
            catch (Exception ex)
            {
                mt.Log.Add("エラーが発生しました。" + '\n' + ex.Message);
            }
        }

        /// <summary>
        /// ファイルをアップロードするメソッド
        /// </summary>
        /// <param name="Args">引数</param>
        private void uploadfile(string Args)
        {
            // Needs seven parts: URL|localPath|user|password|mode|passive|overwrite.
            string[] arg = SplitArg(Args);

            // FTPリクエストを作成
            System.Net.FtpWebRequest ftpReq =
                (System.Net.FtpWebRequest)System.Net.WebRequest.Create(
                    new System.Uri(arg[0]));
            ftpReq.Credentials = new System.Net.NetworkCredential(
                arg[2], arg[3]);

            //デフォルトメソッドにSTORを設定
            string method = "STOR";
            //メソッドにSTORを設定
            //WebRequestMethods.Ftp.UploadFile/STOR
            //もともと同じファイルが存在した場合上書きされます
            //メソッドにSTOUを設定
            //  WebRequestMethods.Ftp.UploadFileWithUniqueName/STOU
            //  もともと同じファイルが存在した場合自動的にユニークな名前を付けてくれます
            //メソッドにAPPEを設定
            //  WebRequestMethods.Ftp.AppendFile/APPE
            //  もともと同じファイルが存在した場合そのファイルの末尾にコンテンツを追加します。
            //指定なしのデフォルトは上書きします。
            switch (arg[6])
            {
                // The match is exact and case-sensitive, so "OverWrite" has no case of its own
                // and, like any misspelt value, keeps STOR.
                case "Unique":
                    method = "STOU";
                    break;
                case "Append":
                    method = "APPE";
                    break;
            }
            // Sets the raw FTP command string, which equals the values of the matching
            // WebRequestMethods.Ftp constants.
            ftpReq.Method = method;

            //KeepAliveをfalse（ログイン状態にしない）にする
            ftpReq.KeepAlive = false;

            //デフォルトUseBinaryをfalseにする
            bool Usebinary = false;
            //バイナリ
            if (arg[4] == "Binary")
            {
                Usebinary = true;
            }
            //アスキー
            else if (arg[4] == "Ascii")
            {
                Usebinary = false;
            }
            // The same case-sensitive rule as in FTPDownload applies: only the exact text "Binary"
            // selects binary mode.
            ftpReq.UseBinary = Usebinary;

            //Passiveモードを設定
            ftpReq.UsePassive = Convert.ToBoolean(arg[5]);

            //Streamを取得
            System.IO.Stream reqStrm = ftpReq.GetRequestStream();

            // アップロードするファイルを開く
            System.IO.FileStream fileStrm = new System.IO.FileStream(
                arg[1],
                System.IO.FileMode.Open,
                System.IO.FileAccess.Read);

            // バッファ
            byte[] buf = new byte[1024];
            // The request stream is closed before GetResponse because an FtpWebRequest upload
            // completes only when that stream is closed. The response then carries the server's
            // final status.
            int readSize;

            // バッファを利用して、ファイルのアップロードを行う
            while (true)
            {
                // ファイルのストリームからバッファへ読み込む
                readSize = fileStrm.Read(buf, 0, buf.Length);

                // 読み込むデータがなくなれば終了
                if (readSize == 0) break;

                // サーバーへの入力ストリームに書き込む
                reqStrm.Write(buf, 0, readSize);
            }

            // FileStreamを閉じる
            fileStrm.Close();

            // ネットワークストリームを閉じる
            reqStrm.Close();

            // サーバーからのレスポンスを取得
            System.Net.FtpWebResponse ftpRes =
                (System.Net.FtpWebResponse)ftpReq.GetResponse();

            // サーバーからのレスポンスを表示する
            System.Console.WriteLine("{0}: {1}",
                ftpRes.StatusCode,
                ftpRes.StatusDescription);

            // FtpWebResponseを閉じる
            ftpRes.Close();

        }
        #endregion

        #region <ネットワークに接続できるかどうか>
        /// <summary>
        /// ネットワークに接続できるかどうか
        /// </summary>
        /// <returns>可能→true</returns>
        private bool CheckNetwork
        {
            // GetIsNetworkAvailable only reports that some interface is up. If none is up, the
            // result is false without any request; otherwise a real HTTP request decides the
            // answer.
            get
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                    return IsInternetConnected();
                else return false;
            }
        }
        private bool IsInternetConnected()
        {
            // The MULTIARGS_CHECKHOST environment variable overrides the fixed default host and
            // must hold an absolute URL. An invalid value makes Create throw inside the try, which
            // yields false.
            string host = Environment.GetEnvironmentVariable("MULTIARGS_CHECKHOST") ?? "http://www.yahoo.com";
            HttpWebRequest hwr = null;
            HttpWebResponse hresp = null;

            try
            {
                hwr = (HttpWebRequest)WebRequest.Create(host);
                hwr.Method = "HEAD";
                // GetResponse throws WebException for error statuses such as 404, so any failure,
                // including a timeout or DNS error, counts as not connected.
                hresp = (HttpWebResponse)hwr.GetResponse();
                Console.WriteLine(hresp.StatusCode);
                return true;

            }
            catch
            {
                return false;
            }
            finally
            {
                // The finally block also runs after return true, so the response is closed on the
                // success path as well.
                if (hresp != null)
                    hresp.Close();
            }
        }

        #endregion

        #region <引数と分ける>
        /// <summary>
        /// 引数のとり方が複数あるので、引数を分けます
        /// </summary>
        /// <param name="Args">引数</param>
        /// <returns></returns>
        string[] SplitArg(string Args)
        {
            // StringSplitOptions.None keeps empty parts, so "a||c" yields three elements with an
            // empty middle. There is no escaping, so a '|' inside a password splits it. A null
            // Args throws, and every caller catches and logs that.
            return Args.Split(new string[] { "|" }, StringSplitOptions.None);
        }

        #endregion
        #endregion

        /// <summary>
        /// デストラクタ（ログを書き込む）
        /// </summary>
        ~MultiArgsPlugin()
        {
            // Runs on the finalizer thread whenever the garbage collector chooses, so a direct
            // WriteLog call is the way to get the log written at a known point.
            mt.WriteLog();
        }
    }
}

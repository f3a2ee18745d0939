/*
 * LocalServers starts an HttpListener that serves the Www folder and a pyftpdlib FTP server rooted
 * at the Ftp folder, each on its own loopback port. NetworkTests shares one LocalServers per class
 * through IClassFixture. Each run points MULTIARGS_CHECKHOST at the HTTP root, which answers "/"
 * with an empty response. Tests then compare downloaded files, server-side files and the Network
 * log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace MultiArgs.Tests
{
    /// <summary>
    /// 127.0.0.1のHTTPサーバー(MULTIARGS_CHECKHOSTの接続確認先を兼ねる)とFTPサーバー(pyftpdlib)
    /// </summary>
    public class LocalServers : IDisposable
    {
        /// <summary>
        /// Files placed here are served over HTTP under the same relative path.
        /// </summary>
        public readonly string Www = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "multiargs-www-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Root folder of the FTP server, where uploads land.
        /// </summary>
        public readonly string Ftp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "multiargs-ftp-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly string Http = "http://127.0.0.1:" + FreePort() + "/";
        public readonly string FtpUrl = "ftp://127.0.0.1:" + FreePort() + "/";
        private HttpListener http = new HttpListener();
        private Process ftpd;

        public LocalServers()
        {
            // The prefix must be added before Start, so the listener accepts requests on this
            // address and port.
            http.Prefixes.Add(Http);
            http.Start();
            // Runs as a background thread so that a blocked GetContext does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            // -w allows uploads, -u and -P set the login the tests pass as user and pass, and -d
            // sets the served folder.
            ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + new Uri(FtpUrl).Port + " -w -u user -P pass -d " + Ftp);
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            ftpd = Process.Start(psi);
            // Standard error is redirected and read asynchronously, so pyftpdlib is never blocked
            // by a full pipe.
            ftpd.BeginErrorReadLine();
            // The constructor returns only after the FTP port accepts a TCP connection, which it
            // checks for up to about 10 seconds.
            Assert.True(MultiArgsRun.WaitUntil(() =>
            {
                try
                {
                    new TcpClient("127.0.0.1", new Uri(FtpUrl).Port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }), "pyftpdlib did not start");
        }

        /// <summary>
        /// Wwwのファイルを返す。「/」は接続確認なので空で返す
        /// </summary>
        private void Serve()
        {
            //Dispose()で止めるとGetContext()が例外を投げて終わる
            try
            {
                while (http.IsListening)
                {
                    HttpListenerContext c = http.GetContext();
                    // The request path is mapped under Www, so "/f.txt" is served from Www/f.txt.
                    string file = Path.Combine(Www, c.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file))
                    {
                        byte[] body = File.ReadAllBytes(file);
                        c.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else if (c.Request.Url.AbsolutePath != "/")
                    {
                        c.Response.StatusCode = 404;
                    }
                    // Closing the response sends it, and it is closed on every branch.
                    c.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, and the listener is then stopped
            // so another server can bind to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // The FTP process is killed and the listener closed before the folders are deleted,
            // which also ends Serve through the GetContext exception.
            ftpd.Kill();
            http.Close();
            Directory.Delete(Www, true);
            Directory.Delete(Ftp, true);
        }
    }

    /// <summary>
    /// Networkプラグインの各機能
    /// </summary>
    public class NetworkTests : IClassFixture<LocalServers>
    {
        private LocalServers servers;

        public NetworkTests(LocalServers servers)
        {
            this.servers = servers;
        }

        private MultiArgsRun NewRun()
        {
            MultiArgsRun run = new MultiArgsRun();
            // Sets the check host to the local HTTP server so that the network check passes
            // without outside access.
            run.CheckHost = servers.Http;
            return run;
        }

        [Fact]
        public void HTTPDownloadSavesTheFile()
        {
            File.WriteAllText(Path.Combine(servers.Www, "f.txt"), "hello");
            using (MultiArgsRun run = NewRun())
            {
                run.Run("Network|HTTPDownload|" + servers.Http + "f.txt|" + run.PathOf("f.txt"));
                Assert.Equal("hello", File.ReadAllText(run.PathOf("f.txt")));
            }
        }

        [Fact]
        public void FTPDownloadSavesTheFile()
        {
            File.WriteAllText(Path.Combine(servers.Ftp, "d.txt"), "served");
            using (MultiArgsRun run = NewRun())
            {
                // Arguments after the URL: local path, user, password, transfer mode, then the
                // Passive flag.
                run.Run("Network|FTPDownload|" + servers.FtpUrl + "d.txt|" + run.PathOf("d.txt") + "|user|pass|Binary|True");
                Assert.Equal("served", File.ReadAllText(run.PathOf("d.txt")));

                //転送モードが空ならアスキーモード、次のPassiveモードはその位置のまま
                run.Run("Network|FTPDownload|" + servers.FtpUrl + "d.txt|" + run.PathOf("e.txt") + "|user|pass||True");
                Assert.Equal("served", File.ReadAllText(run.PathOf("e.txt")));
            }
        }

        [Fact]
        public void FTPUploadOverWritesAppendsOrLeavesAUniqueFile()
        {
            File.WriteAllText(Path.Combine(servers.Ftp, "o.txt"), "old");
            File.WriteAllText(Path.Combine(servers.Ftp, "a.txt"), "base");
            string sub = Directory.CreateDirectory(Path.Combine(servers.Ftp, "sub")).FullName;
            using (MultiArgsRun run = NewRun())
            {
                string up = run.Make("u.txt", "new");
                // One invocation with three modes: OverWrite replaces o.txt, Append adds to a.txt,
                // and Unique uploads into the sub/ folder.
                run.Run("Network|FTPUpload|" + servers.FtpUrl + "o.txt|" + up + "|user|pass|Binary|True|OverWrite",
                    "Network|FTPUpload|" + servers.FtpUrl + "a.txt|" + up + "|user|pass|Binary|True|Append",
                    "Network|FTPUpload|" + servers.FtpUrl + "sub/|" + up + "|user|pass|Binary|True|Unique");
                Assert.Equal("new", File.ReadAllText(Path.Combine(servers.Ftp, "o.txt")));
                Assert.Equal("basenew", File.ReadAllText(Path.Combine(servers.Ftp, "a.txt")));
                // Assert.Single fails unless exactly one file was created, whatever name the
                // server chose for it.
                Assert.Equal("new", File.ReadAllText(Assert.Single(Directory.GetFiles(sub))));
            }
        }

        [Fact]
        public void NetworkErrorsAreLogged()
        {
            File.WriteAllText(Path.Combine(servers.Www, "e.txt"), "hello");
            using (MultiArgsRun run = NewRun())
            {
                // Nothing listens on this fresh port, so the network check fails.
                run.CheckHost = "http://127.0.0.1:" + LocalServers.FreePort() + "/";
                run.Run("Network|HTTPDownload|" + servers.Http + "e.txt|" + run.PathOf("e.txt"));
                Assert.Contains("ネットワークに接続できません。", run.Log("Network"));
                // A failed check must stop the download before any file is created.
                Assert.False(File.Exists(run.PathOf("e.txt")));

                run.CheckHost = servers.Http;
                // The check passes here, but the server answers 404, so a general error is logged
                // instead of the connection error.
                run.Run("Network|HTTPDownload|" + servers.Http + "missing.txt|" + run.PathOf("m.txt"));
                // Log reads only files written during the second run, so the connection error
                // above cannot satisfy this check.
                Assert.Contains("エラーが発生しました。", run.Log("Network"));
            }
        }
    }
}

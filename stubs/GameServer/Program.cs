// Stand-in for the launcher's servers and its sign-in service; they are not rebuilt. An HttpListener
// on http://localhost:<port>/ (first argument, 8080 by default) answers the addresses the launcher
// asks for: the files in data/ ({server} stands for its own address), the game stand-in zipped on
// request, and sign-in, registration, real-name binding and third-party sign-in against accounts
// kept in memory for the run.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class Program
    {
        private class Account
        {
            public string uid;
            public string uname;
            public string pwd;
            public string openid = "";
            public string fcm = "0";
            public string token;
            public string sessionid;
            public DateTime regTime = DateTime.UtcNow;
        }

        private static readonly List<Account> _accounts = new List<Account>();
        private static string _server;
        private static string _data;

        public static void Main(string[] args)
        {
            _server = string.Format("http://localhost:{0}/", args.Length > 0 ? args[0] : "8080");
            _data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(_server);
            listener.Start();
            Console.WriteLine("Serving {0}", _server);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate (object state)
                {
                    try
                    {
                        Handle(context);
                        context.Response.Close();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        context.Response.Abort();
                    }
                });
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
            Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.Url.PathAndQuery, body);
            lock (_accounts)
            {
                switch (path)
                {
                    case "v1/reg":
                        Reply(context, Register(form));
                        return;
                    case "v1/login":
                        Reply(context, Login(form));
                        return;
                    case "v1/bind_name":
                        Reply(context, BindName(form));
                        return;
                    case "v1/login_verify":
                        Reply(context, PlaceAccount());
                        return;
                    case "v1/regtime":
                        Reply(context, RegTime(form));
                        return;
                    case "client/thirdLogin/qq":
                    case "client/thirdLogin/weixin":
                        ThirdLogin(context, path.Substring(path.LastIndexOf('/') + 1));
                        return;
                }
            }
            if (path == "v1/name_verify")
            {
                Reply(context, "<html><body>登录成功</body></html>", "text/html; charset=utf-8");
            }
            else if (path == "clientip")
            {
                Reply(context, request.RemoteEndPoint.Address.ToString(), "text/plain");
            }
            else if (path == "mac")
            {
                Reply(context, "", "text/plain");
            }
            else if (path.EndsWith(".zip"))
            {
                Reply(context, GameZip(), "application/zip");
            }
            else
            {
                ServeFile(context, path);
            }
        }

        private static JObject Status(int status, string msg)
        {
            return new JObject { { "status", status }, { "msg", msg } };
        }

        private static JObject Ok(JObject data)
        {
            return new JObject { { "status", 0 }, { "data", data } };
        }

        private static Account Add(string uname, string pwd)
        {
            Account account = new Account { uid = (10001 + _accounts.Count).ToString(), uname = uname, pwd = pwd };
            _accounts.Add(account);
            return NewSession(account);
        }

        private static Account NewSession(Account account)
        {
            account.token = Guid.NewGuid().ToString("N");
            account.sessionid = Guid.NewGuid().ToString("N");
            return account;
        }

        private static bool HasRealName(NameValueCollection form)
        {
            return form["truename"] != null && form["truename"].Length > 0 && form["id_card"] != null && form["id_card"].Length > 0;
        }

        private static JObject Register(NameValueCollection form)
        {
            string uname = form["uname"];
            if (uname == null || uname.Length < 1 || form["pwd"] == null || form["pwd"].Length < 1)
            {
                return Status(1, "账号和密码不能为空");
            }
            if (_accounts.Find(a => a.uname == uname) != null)
            {
                return Status(1, "账号已存在");
            }
            Account account = Add(uname, form["pwd"]);
            if (HasRealName(form))
            {
                account.fcm = "1";
            }
            return Ok(new JObject
            {
                { "token", account.token }, { "uid", account.uid }, { "uname", account.uname },
                { "sessionid", account.sessionid }, { "fcm", account.fcm }, { "openid", account.openid }, { "is_adult", account.fcm }
            });
        }

        private static JObject Login(NameValueCollection form)
        {
            Account account = _accounts.Find(a => a.uname == form["uname"] && a.pwd != null && a.pwd == form["pwd"]);
            if (account == null)
            {
                return Status(1, "账号或密码错误");
            }
            NewSession(account);
            return Ok(new JObject
            {
                { "token", account.token }, { "uid", account.uid }, { "username", account.uname },
                { "sessionid", account.sessionid }, { "fcm", account.fcm }, { "openid", account.openid },
                { "nowtime", Seconds(DateTime.UtcNow) }, { "reg_time", Seconds(account.regTime) },
                { "is_adult", account.fcm }, { "age", "" }, { "bind_phone", "0" }
            });
        }

        private static JObject BindName(NameValueCollection form)
        {
            Account account = _accounts.Find(a => a.uid == form["userid"] && a.sessionid == form["sessionid"]);
            if (account == null)
            {
                return Status(1, "请重新登录");
            }
            if (!HasRealName(form))
            {
                return Status(1, "请输入真实姓名和身份证号码");
            }
            account.fcm = "1";
            return Ok(new JObject { { "fcm", account.fcm } });
        }

        private static JObject PlaceAccount()
        {
            Account account = Add("guest" + (10001 + _accounts.Count), Guid.NewGuid().ToString("N").Substring(0, 10));
            return Ok(new JObject { { "username", account.uname }, { "password", account.pwd } });
        }

        private static JObject RegTime(NameValueCollection form)
        {
            Account account = _accounts.Find(a => a.uid == form["uid"]);
            if (account == null)
            {
                return Status(1, "没有这个用户");
            }
            return Ok(new JObject { { "reg_time", (int)(DateTime.UtcNow - account.regTime).TotalSeconds } });
        }

        /// <summary>
        /// The QQ or WeChat page signs in one account per kind and sends the browser back to prevUrl
        /// with the result in the query.
        /// </summary>
        private static void ThirdLogin(HttpListenerContext context, string kind)
        {
            string prevUrl = context.Request.QueryString["prevUrl"];
            if (prevUrl == null || prevUrl.Length < 1)
            {
                context.Response.StatusCode = 400;
                Reply(context, "prevUrl is missing", "text/plain");
                return;
            }
            Account account = _accounts.Find(a => a.uname == kind + "_user") ?? Add(kind + "_user", null);
            if (account.openid.Length < 1)
            {
                account.openid = Guid.NewGuid().ToString("N");
            }
            NewSession(account);
            context.Response.Redirect(string.Format("{0}{1}code=200&id={2}&openid={3}&username={4}&token={5}&sessionid={6}&fcm={7}",
                prevUrl, prevUrl.IndexOf('?') < 0 ? "?" : "&", account.uid, account.openid, account.uname, account.token, account.sessionid, account.fcm));
        }

        /// <summary>
        /// The game stand-in under each gameName of the mod lists, with the folder the launcher writes its config to.
        /// </summary>
        private static byte[] GameZip()
        {
            byte[] game = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Game.exe"));
            MemoryStream stream = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                HashSet<string> names = new HashSet<string>();
                foreach (string file in Directory.GetFiles(Path.Combine(_data, "modlist")))
                {
                    foreach (JToken mod in JObject.Parse(File.ReadAllText(file))["modData"])
                    {
                        if (names.Add((string)mod["gameName"]))
                        {
                            using (Stream entry = zip.CreateEntry(mod["gameName"] + ".exe").Open())
                            {
                                entry.Write(game, 0, game.Length);
                            }
                        }
                    }
                }
                using (StreamWriter entry = new StreamWriter(zip.CreateEntry("mod_launcher/stab/readme.txt").Open()))
                {
                    entry.Write("The launcher writes launcher_env.json here.");
                }
            }
            return stream.ToArray();
        }

        private static void ServeFile(HttpListenerContext context, string path)
        {
            string file = Path.Combine(_data, path);
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            string extension = Path.GetExtension(file);
            if (extension == ".png")
            {
                Reply(context, File.ReadAllBytes(file), "image/png");
                return;
            }
            Reply(context, File.ReadAllText(file).Replace("{server}", _server), extension == ".html" ? "text/html; charset=utf-8" : "application/json; charset=utf-8");
        }

        private static string Seconds(DateTime time)
        {
            return ((long)(time - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }

        private static void Reply(HttpListenerContext context, JObject json)
        {
            Reply(context, json.ToString(), "application/json; charset=utf-8");
        }

        private static void Reply(HttpListenerContext context, string text, string contentType)
        {
            Reply(context, Encoding.UTF8.GetBytes(text), contentType);
        }

        private static void Reply(HttpListenerContext context, byte[] bytes, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}

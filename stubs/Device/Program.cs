// 転送アプリを動かしているスマートフォンの役を演じるスタンドイン。
// スマートフォンがなくても MelleVio を試せるように、指定したフォルダの画像・動画・音楽を
// 端末プロトコル（UDP の合言葉応答と HTTP）で公開する。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Device
{
    /// <summary>
    /// スマートフォン役のスタンドイン
    /// </summary>
    class Program
    {
        // 種類ごとの拡張子（MelleVio の拡張子設定と同じ）
        static readonly Dictionary<string, string[]> _Kinds = new Dictionary<string, string[]>
        {
            { "image", new[] { "jpg", "jpeg", "png", "bmp", "tiff", "gif" } },
            { "movie", new[] { "mp4", "mov" } },
            { "sound", new[] { "3ga", "aac", "m4a", "mp3", "wav", "wma" } },
        };

        // 動画・音楽のサムネイルに返す無地の PNG（1x1 の薄い灰色）
        static readonly byte[] _BlankPng =
        {
            0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
            0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x00, 0x00, 0x00, 0x00, 0x3A, 0x7E, 0x9B,
            0x55, 0x00, 0x00, 0x00, 0x0A, 0x49, 0x44, 0x41, 0x54, 0x78, 0xDA, 0x63, 0xB8, 0x0B, 0x00, 0x00,
            0xDF, 0x00, 0xDE, 0x84, 0xF1, 0x0A, 0x3B, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE,
            0x42, 0x60, 0x82,
        };

        static string _Folder;
        static string _Password;

        /// <summary>
        /// 引数: フォルダ 合言葉 HTTPポート [UDPポート] [応答アドレス]
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("使い方: Device.exe <フォルダ> <合言葉> <HTTPポート> [UDPポート(51000)] [応答アドレス(127.0.0.1)]");
                return 1;
            }
            _Folder = Path.GetFullPath(args[0]);
            _Password = args[1];
            int httpPort = int.Parse(args[2]);
            int udpPort = args.Length > 3 ? int.Parse(args[3]) : 51000;
            string url = String.Format("http://{0}:{1}", args.Length > 4 ? args[4] : "127.0.0.1", httpPort);

            var listener = new HttpListener();
            listener.Prefixes.Add(String.Format("http://*:{0}/", httpPort));
            listener.Start();
            new Thread(() => AnswerUdp(udpPort, url)) { IsBackground = true }.Start();
            Console.WriteLine("{0} を公開中 合言葉: {1} URL: {2} (UDP {3})", _Folder, _Password, url, udpPort);

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        /// <summary>
        /// 合言葉が一致した UDP にだけ、送り主へ URL を返す
        /// </summary>
        static void AnswerUdp(int port, string url)
        {
            var answer = Encoding.UTF8.GetBytes(url);
            using (var udp = new UdpClient(port))
            {
                while (true)
                {
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    bool match = Encoding.UTF8.GetString(udp.Receive(ref sender)) == _Password;
                    Console.WriteLine("UDP {0} {1}", sender, match ? "応答" : "無視");
                    if (match)
                    {
                        udp.Send(answer, answer.Length, sender);
                    }
                }
            }
        }

        /// <summary>
        /// HTTP 要求を一つ処理して応答する
        /// </summary>
        static void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            byte[] body;
            int status;
            try
            {
                status = Answer(request, out body);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                status = 500;
                body = new byte[0];
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.RawUrl, status);
        }

        /// <summary>
        /// 要求の内容に応じた状態コードと本文を作る
        /// </summary>
        static int Answer(HttpListenerRequest request, out byte[] body)
        {
            body = new byte[0];
            // 日本語のファイル名も正しく読めるよう、クエリは UTF-8 で自前で解読する
            string raw = request.RawUrl;
            var query = HttpUtility.ParseQueryString(raw.Substring(raw.IndexOf('?') + 1), Encoding.UTF8);
            if (query["password"] != _Password)
            {
                return 403;
            }
            string action = request.Url.AbsolutePath == "/" ? query["action"] : null;
            string path = FindFile(query["id"]);
            switch (action)
            {
                case "pinger":
                    body = Encoding.UTF8.GetBytes("OK");
                    return 200;
                case "list":
                    string kind = query["kind"] ?? "";
                    if (!_Kinds.ContainsKey(kind))
                    {
                        return 400;
                    }
                    body = Encoding.UTF8.GetBytes(ListXml(kind));
                    return 200;
                case "thumbnail":
                case "download":
                    if (path == null)
                    {
                        return 404;
                    }
                    body = action == "thumbnail" && GetKind(path) != "image" ? _BlankPng : File.ReadAllBytes(path);
                    return 200;
                case "upload":
                    if (request.HttpMethod != "POST")
                    {
                        return 400;
                    }
                    using (var file = File.Create(Path.Combine(_Folder, Path.GetFileName(query["name"]))))
                    {
                        request.InputStream.CopyTo(file);
                    }
                    body = Encoding.UTF8.GetBytes("OK");
                    return 200;
                default:
                    return 400;
            }
        }

        /// <summary>
        /// 指定した種類のファイルの一覧を XML にする（ID もファイル名）
        /// </summary>
        static string ListXml(string kind)
        {
            var files = new DirectoryInfo(_Folder).GetFiles().Where(f => GetKind(f.Name) == kind).OrderBy(f => f.Name);
            return new XElement("contents", files.Select(f => new XElement("content",
                new XElement("id", f.Name),
                new XElement("date", f.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)),
                new XElement("name", f.Name)))).ToString();
        }

        /// <summary>
        /// ID のファイルのパス（フォルダにない、または対象外の種類なら null）
        /// </summary>
        static string FindFile(string id)
        {
            string path = Path.Combine(_Folder, Path.GetFileName(id ?? ""));
            return File.Exists(path) && GetKind(path) != null ? path : null;
        }

        /// <summary>
        /// 拡張子から種類（image/movie/sound）を返す。対象外なら null
        /// </summary>
        static string GetKind(string path)
        {
            string ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            return _Kinds.Keys.FirstOrDefault(k => _Kinds[k].Contains(ext));
        }
    }
}

/*
 * Singleton that talks to the currently selected connection over HTTP. It fetches the content list
 * for a kind as XML, caches each item's thumbnail as a file, and streams single downloads and
 * uploads while reporting progress in percent. Every request is built by CreateRequest from the
 * current connection's URL and pass phrase. Lists are fetched on a worker thread and stored into
 * ContentItems on the UI thread before the callback runs; ShowThumbnails then reads
 * CurrentContent. The running transfers are kept in fields so the Abort methods can cancel them
 * from another thread, and the transfer methods tell a cancel from a failure by checking whether
 * their request is still stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using MelleVio.Controls;
using MelleVio.DataItem;

namespace MelleVio.Classes
{
    /// <summary>
    /// 接続先のコンテンツ（一覧・サムネイル・転送）管理クラス
    /// </summary>
    public class ContentManager : INotifyPropertyChanged
    {
        /// <summary>
        /// コンテンツの種類（Image = 1 は DefaultContent の既定値と対応）
        /// </summary>
        public enum ContentKind
        {
            /// <summary>
            /// CurrentKind holds this value after construction and after InitContent, until a list
            /// has been fetched.
            /// </summary>
            None,
            Image,
            Movie,
            Sound
        }

        //サムネイルを読み込む幅（スライダーの最大値）
        private const int THUMBNAIL_DECODE_WIDTH = 300;

        //EXIFの向き情報のタグ
        private const int EXIF_ORIENTATION = 0x0112;

        /// <summary>
        /// Created on first access through the Content property.
        /// </summary>
        private static ContentManager _Instance;

        /// <summary>
        /// GetContentList replaces the whole list for its kind on each call, and writes it on the
        /// UI thread through the dispatcher.
        /// </summary>
        private Dictionary<ContentKind, List<ContentItem>> _ContentItems = new Dictionary<ContentKind, List<ContentItem>>();
        /// <summary>
        /// Starts at 100; the width and height converters size each thumbnail from this value.
        /// </summary>
        private int _ThumbnailSize = 100;
        private bool _SelectMode;
        private bool _Uploading;

        //実行中の転送（中止されるとnullになる）
        private HttpWebRequest _DownloadRequest;
        private HttpWebRequest _UploadRequest;

        /// <summary>
        /// The download folder defaults to the user's Pictures folder, and CurrentContent stays
        /// empty until a list arrives.
        /// </summary>
        private ContentManager()
        {
            CurrentKind = ContentKind.None;
            DownloadFilePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        }

        /// <summary>
        /// シングルトンクラスインスタンス
        /// </summary>
        public static ContentManager Content
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ContentManager();
                }
                return _Instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// 種類の表示名
        /// </summary>
        public static string GetContentKindString(ContentKind kind)
        {
            switch (kind)
            {
                case ContentKind.Image:
                    return Properties.Resources.画像;
                case ContentKind.Movie:
                    return Properties.Resources.動画;
                case ContentKind.Sound:
                    return Properties.Resources.音楽;
                default:
                    return "";
            }
        }

        /// <summary>
        /// 表示中の種類
        /// </summary>
        public ContentKind CurrentKind { get; private set; }

        /// <summary>
        /// 取得済みの種類ごとの一覧
        /// </summary>
        public Dictionary<ContentKind, List<ContentItem>> ContentItems
        {
            get { return _ContentItems; }
        }

        /// <summary>
        /// 表示中の種類の一覧（なければ空）
        /// </summary>
        public List<ContentItem> CurrentContent
        {
            get
            {
                List<ContentItem> list;
                // When nothing has been fetched for the current kind, a new empty list is
                // returned, so items added to it are not stored anywhere.
                if (_ContentItems.TryGetValue(CurrentKind, out list))
                {
                    return list;
                }
                return new List<ContentItem>();
            }
        }

        /// <summary>
        /// サムネイルの大きさ
        /// </summary>
        public int ThumbnailSize
        {
            get { return _ThumbnailSize; }
            set
            {
                _ThumbnailSize = value;
                OnPropertyChanged("ThumbnailSize");
            }
        }

        /// <summary>
        /// 一括選択モード
        /// </summary>
        public bool SelectMode
        {
            get { return _SelectMode; }
            set
            {
                _SelectMode = value;
                OnPropertyChanged("SelectMode");
                // CheckBoxVisibility is computed from _SelectMode, so its change is raised here
                // along with SelectMode.
                OnPropertyChanged("CheckBoxVisibility");
            }
        }

        /// <summary>
        /// チェックボックスの表示（一括選択モードのときだけ表示）
        /// </summary>
        public Visibility CheckBoxVisibility
        {
            // Hidden rather than Collapsed keeps the checkbox's space in the layout, so thumbnails
            // do not move when select mode is toggled.
            get { return _SelectMode ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// アップロード中
        /// </summary>
        public bool Uploading
        {
            get { return _Uploading; }
            set
            {
                _Uploading = value;
                OnPropertyChanged("Uploading");
            }
        }

        /// <summary>
        /// ダウンロードできるもの（選択中のもの）がある
        /// </summary>
        public bool Downloadable
        {
            // Computed on every read and never announced through PropertyChanged, so a binding
            // sees a new value only when it is refreshed for some other reason.
            get { return CurrentContent.Any(x => x.Selected); }
        }

        /// <summary>
        /// ダウンロード先フォルダ
        /// </summary>
        public string DownloadFilePath { get; set; }

        /// <summary>
        /// キャッシュフォルダ（なければ作る）
        /// </summary>
        public string TempFolderPath
        {
            get
            {
                string path = Path.Combine(App.LocalUserAppDataPath, "Cache");
                // CreateDirectory does nothing when the folder already exists, so every read of
                // this property can call it.
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// 表示をクリアする
        /// </summary>
        public void InitContent()
        {
            // Raises no notification, so views have to redraw themselves after this call.
            _ContentItems.Clear();
            CurrentKind = ContentKind.None;
        }

        /// <summary>
        /// 一覧とサムネイルを別スレッドで取得し、終わったらUIスレッドでcallbackを呼ぶ
        /// </summary>
        public void GetContentList(ContentKind kind, Action callback)
        {
            // The worker fetches the list first and then downloads each item's thumbnail into the
            // cache before adding the item. A single failed thumbnail request therefore discards
            // the whole list and reports a failure.
            Thread th = new Thread(() =>
            {
                List<ContentItem> items = new List<ContentItem>();
                bool failed = false;
                try
                {
                    string folder = TempFolderPath;
                    XElement root;
                    // The enum name in lower case becomes the kind query value; for example,
                    // ContentKind.Movie is sent as "movie".
                    using (WebResponse res = CreateRequest("list", "kind", kind.ToString().ToLowerInvariant()).GetResponse())
                    using (Stream st = res.GetResponseStream())
                    {
                        root = XElement.Load(st);
                    }
                    foreach (XElement content in root.Elements("content"))
                    {
                        // Sound entries become SoundItem, which also reads the name element; other
                        // kinds use the base ContentItem with the kind passed in.
                        ContentItem item = kind == ContentKind.Sound ? new SoundItem(content) : new ContentItem(content, kind);
                        // ダウンロードしたファイルと重ならない名前にする
                        item.CacheFile = Path.Combine(folder, Path.GetFileName(item.FileId) + ".thumb");
                        // For example, a FileId of "DCIM/a.jpg" gives the cache file "a.jpg.thumb"
                        // in the Cache folder, and the raw thumbnail bytes are copied there to be
                        // decoded later by ShowThumbnails.
                        using (WebResponse res = CreateRequest("thumbnail", "id", item.FileId).GetResponse())
                        using (Stream st = res.GetResponseStream())
                        using (FileStream fs = File.Create(item.CacheFile))
                        {
                            st.CopyTo(fs);
                        }
                        items.Add(item);
                    }
                }
                catch
                {
                    // Partial results are dropped so that a half-fetched list is never shown; the
                    // empty list is still stored for the kind.
                    items.Clear();
                    failed = true;
                }
                // Invoke blocks the worker until the UI thread has stored the list and run the
                // callback.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _ContentItems[kind] = items;
                    CurrentKind = kind;
                    // The callback runs before the error box, so the view is redrawn with the
                    // empty list before the message appears.
                    callback();
                    if (failed)
                    {
                        MessageBox.Show(string.Format("{0}のリストを取得できませんでした。接続先の状態を確認してください。", GetContentKindString(kind)),
                            "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// 表示中の種類のサムネイルをパネルに並べる（各ページ共通）
        /// </summary>
        public void ShowThumbnails(Panel panel)
        {
            foreach (ContentItem item in CurrentContent)
            {
                ThumbnailRenderer renderer = new ThumbnailRenderer(this, item);
                BitmapImage thumbnail = null;
                try
                {
                    // Decoding at a width of 300 keeps the memory used by each thumbnail bounded,
                    // whatever the size of the cached image.
                    thumbnail = LoadBitmap(item.CacheFile, THUMBNAIL_DECODE_WIDTH);
                }
                catch
                {
                    // キャッシュがない・画像として読めない場合はサムネイルなし
                }
                // 設定するたびにチェックボックスが追加されるので1回だけ
                renderer.Thumbnail = thumbnail;
                panel.Children.Add(renderer);
            }
        }

        /// <summary>
        /// 画像ファイルをロックせずに読み込む（decodeWidthが0なら元の大きさ）
        /// </summary>
        public static BitmapImage LoadBitmap(string path, int decodeWidth)
        {
            BitmapImage img = new BitmapImage();
            using (FileStream fs = File.OpenRead(path))
            {
                img.BeginInit();
                // OnLoad makes EndInit read the whole image, which lets the file stream be
                // disposed right afterwards and leaves the file unlocked.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.DecodePixelWidth = decodeWidth;
                img.StreamSource = fs;
                img.EndInit();
            }
            return img;
        }

        /// <summary>
        /// 1件をフォルダにダウンロードする（保存したパス、中止されたらnull。失敗は例外）
        /// </summary>
        /// <param name="progress">進捗（0～100）</param>
        public string Download(ContentItem item, string folder, Action<int> progress)
        {
            // The request is stored before any network use so that AbortDownload, called from
            // another thread, can take it and abort it.
            HttpWebRequest req = CreateRequest("download", "id", item.FileId);
            _DownloadRequest = req;
            // Saves under the last segment of FileId, so "DCIM/a.jpg" goes to folder\a.jpg;
            // File.Create replaces an existing file of that name.
            string path = Path.Combine(folder, Path.GetFileName(item.FileId));
            try
            {
                using (WebResponse res = req.GetResponse())
                using (Stream src = res.GetResponseStream())
                {
                    try
                    {
                        using (FileStream dst = File.Create(path))
                        {
                            Transfer(src, dst, res.ContentLength, progress);
                        }
                    }
                    catch
                    {
                        //途中までのファイルは残さない
                        File.Delete(path);
                        throw;
                    }
                }
            }
            catch (Exception) when (_DownloadRequest != req)
            {
                // After an abort the field no longer holds this request, so the exception counts
                // as a cancel and null is returned; any other exception reaches the caller.
                return null;
            }

            // The orientation fix runs only for .jpg or .jpeg names while the OptimizeOrientation
            // setting is on, and it rewrites the saved file in place.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (Properties.Settings.Default.OptimizeOrientation && (ext == ".jpg" || ext == ".jpeg"))
            {
                Upright(path);
            }
            return path;
        }

        /// <summary>
        /// 実行中のダウンロードを中止する
        /// </summary>
        public void AbortDownload()
        {
            // Exchange takes and clears the field in one atomic step, so each stored request is
            // aborted at most once and a second call finds null.
            Interlocked.Exchange(ref _DownloadRequest, null)?.Abort();
        }

        /// <summary>
        /// ファイルを1件アップロードする（中止されたら何もせず戻る。失敗は例外）
        /// </summary>
        /// <param name="progress">進捗（0～100）</param>
        public void Upload(string file, Action<int> progress)
        {
            // Only the file name goes into the query; the request body carries the raw file bytes.
            HttpWebRequest req = CreateRequest("upload", "name", Path.GetFileName(file));
            req.Method = "POST";
            //送った分だけ進捗を出すためバッファしない
            req.AllowWriteStreamBuffering = false;
            // Stored before the request stream opens so that AbortUpload can abort while the bytes
            // are being written.
            _UploadRequest = req;
            // An exception raised after AbortUpload has taken this request is swallowed, so a
            // cancelled upload returns normally; other exceptions propagate.
            try
            {
                using (FileStream src = File.OpenRead(file))
                {
                    // With write buffering off, ContentLength has to be set before
                    // GetRequestStream is called.
                    req.ContentLength = src.Length;
                    using (Stream dst = req.GetRequestStream())
                    {
                        Transfer(src, dst, src.Length, progress);
                    }
                }
                using (WebResponse res = req.GetResponse())
                using (StreamReader reader = new StreamReader(res.GetResponseStream()))
                {
                    // The server has to answer with exactly the text "OK"; any other body, even
                    // one with a trailing newline, is treated as a failure.
                    if (reader.ReadToEnd() != "OK")
                    {
                        throw new WebException("アップロードが受け付けられませんでした。");
                    }
                }
            }
            catch (Exception) when (_UploadRequest != req)
            {
                //中止された
            }
        }

        /// <summary>
        /// 実行中のアップロードを中止する
        /// </summary>
        public void AbortUpload()
        {
            Interlocked.Exchange(ref _UploadRequest, null)?.Abort();
        }

        /// <summary>
        /// 現在の接続先へのリクエストを作る
        /// </summary>
        private static HttpWebRequest CreateRequest(string action, string name, string value)
        {
            // Reads the current connection on each call, so every request goes to whichever
            // destination is selected at that moment.
            Connection con = ConnectionManager.Connection.CurrentConnection;
            // For example, action "thumbnail", id "a b.jpg" and pass phrase "x" give
            // {Url}/?action=thumbnail&id=a%20b.jpg&password=x.
            return (HttpWebRequest)WebRequest.Create(string.Format("{0}/?action={1}&{2}={3}&password={4}",
                con.Url, action, name, Uri.EscapeDataString(value), Uri.EscapeDataString(con.Password)));
        }

        /// <summary>
        /// ストリームを写し、進捗（0～100）が変わるたびに知らせる
        /// </summary>
        private static void Transfer(Stream src, Stream dst, long length, Action<int> progress)
        {
            // Uses a 64 KB buffer and reports progress only when the whole percent changes, so a
            // large file causes about one callback per percent rather than one per buffer.
            byte[] buffer = new byte[65536];
            long done = 0;
            int percent = 0;
            int read;
            while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
            {
                dst.Write(buffer, 0, read);
                done += read;
                // Multiplying before dividing keeps the precision, and long arithmetic avoids
                // overflow; for example, done 150000 of length 600000 gives 25.
                int now = (int)(done * 100 / length);
                if (now != percent)
                {
                    percent = now;
                    progress(percent);
                }
            }
        }

        /// <summary>
        /// JPEGをEXIFの向き情報に合わせて正立させる
        /// </summary>
        private static void Upright(string path)
        {
            // The file is read into memory so that no handle is open on it when Save overwrites
            // the same path. The memory stream stays open as long as the Image is in use, as
            // FromStream requires.
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
            {
                if (!img.PropertyIdList.Contains(EXIF_ORIENTATION))
                {
                    return;
                }
                System.Drawing.RotateFlipType type;
                // The first byte of the property value is taken as the orientation; value 1 and
                // any unlisted value leave the file untouched.
                switch (img.GetPropertyItem(EXIF_ORIENTATION).Value[0])
                {
                    case 2: type = System.Drawing.RotateFlipType.RotateNoneFlipX; break;
                    case 3: type = System.Drawing.RotateFlipType.Rotate180FlipNone; break;
                    case 4: type = System.Drawing.RotateFlipType.Rotate180FlipX; break;
                    case 5: type = System.Drawing.RotateFlipType.Rotate90FlipX; break;
                    case 6: type = System.Drawing.RotateFlipType.Rotate90FlipNone; break;
                    case 7: type = System.Drawing.RotateFlipType.Rotate270FlipX; break;
                    case 8: type = System.Drawing.RotateFlipType.Rotate270FlipNone; break;
                    default: return;
                }
                img.RotateFlip(type);
                //向き情報は正立済みとして外す
                img.RemovePropertyItem(EXIF_ORIENTATION);

                //再圧縮で画質が落ちないように品質を指定する
                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(x => x.FormatID == ImageFormat.Jpeg.Guid);
                using (EncoderParameters param = new EncoderParameters(1))
                {
                    param.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
                    img.Save(path, codec, param);
                }
            }
        }
    }
}

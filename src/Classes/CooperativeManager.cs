/*
 * Coordinates a handoff with a calling program through a setting.ini in a target folder.
 * SetTargetDir must be called first: it enables the manager, opens the ini and writes Cancel and
 * source 0 as the default result. A Send method then runs the downloader dialog into a tmp
 * subfolder, writes the chosen button to the ini and closes the main window. For images it first
 * copies the files next to the ini and lists them under Selected. The movie route instead launches
 * an external program found through the registry, drops the downloaded file onto its window, waits
 * for it to exit and reads that program's choice back from the same ini.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using CSCommon;
using System.Diagnostics;
using System.Security.Cryptography;
using MelleVio.License;
using System.Threading;

namespace MelleVio.Classes
{
    /// <summary>
    /// 連携処理管理クラス
    /// </summary>
    public class CooperativeManager
    {
        /// <summary>
        /// These members are written to the ini's ClickedButton key through ToInt and compared with
        /// what the external program writes back, so both sides must agree on their numbers.
        /// </summary>
        private enum ClickButton
        {
            OK,
            Cancel,
            Image,
            BackgroundImage,
            MultiImage,
            Movie
        }

        //設定ファイルのパス
        private const string INI_FILE_NAME = "setting.ini";

        /// <summary>
        /// Created on the first read of Target and shared for the life of the process.
        /// </summary>
        private static CooperativeManager _Instance;

        /// <summary>
        /// Stays null until SetTargetDir finds an existing folder, so every ini access here depends
        /// on that call having succeeded.
        /// </summary>
        private IniFile _Ini = null;
        private string _TargetDir = "";

        private CooperativeManager()
        {
            Available = false;
        }

        /// <summary>
        /// シングルトンクラスインスタンス
        /// </summary>
        public static CooperativeManager Target
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new CooperativeManager();
                }

                return CooperativeManager._Instance;
            }
        }

        /// <summary>
        /// 利用可能なフラグ
        /// </summary>
        /// <remarks>
        /// true・・・連携可能
        /// false・・・連携不可
        /// </remarks>
        public bool Available
        {
            get; set;
        }

        /// <summary>
        /// CaptMovieの場所を取得する
        /// </summary>
        private string GetCaptMoviePath()
        {
            // Returned unchanged when neither registry key yields AppPath. SendMovie then sees
            // File.Exists("") as false and shows the info dialog.
            string filePath = "";
            //まずは64bitレジストリ
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(
                    @"Software\MELVOFEN,Inc.\CaptMovie", false);
            // The native registry view is tried first, and the Wow6432Node path is used only when
            // that key is absent.
            if (rk == null)
            {
                //ないので32bitレジストリを見に行く
                rk = Registry.LocalMachine.OpenSubKey(
                        @"Software\Wow6432Node\MELVOFEN,Inc.\CaptMovie", false);
            }
            using (rk)
            {
                filePath = Common.ReadStringDef(rk, "AppPath", filePath);
            }

            return filePath;
        }

        /// <summary>
        /// サーバから画像をダウンロードする
        /// </summary>
        private bool? DoDownloadImage()
        {
            //ダウンロードするフォルダをつくる
            string folder = System.IO.Path.Combine(_TargetDir, "tmp");
            // The folder is removed recursively so that files left from an earlier run are not
            // copied along with the new ones.
            if (Directory.Exists(folder))
            {
                //すでに存在する場合はいったん削除
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);

            //ContentManager経由でダウンローダにつたえる
            ContentManager.Content.DownloadFilePath = folder;

            //ダウンロードウィンドウ生成
            DlgDownloader dlg = new DlgDownloader();
            // When the dialog returns false or null, nothing is copied, the Selected keys are
            // untouched and that value is returned.
            bool? res = dlg.ShowDialog();
            if (res == true)
            {
                //DLしたファイルをターゲットフォルダに配置しファイル名を記録

                //いま通信エラーで終了しているわけではないのでダウンロードしたファイル数だけループさせていい
                var fs = Directory.GetFiles(folder);

                // The keys under Selected are the indexes 0, 1, 2 and so on. A file whose copy
                // fails leaves its number unwritten and makes the result false.
                for (int i = 0; i < fs.Length; i++)
                {
                    try
                    {
                        var path = System.IO.Path.Combine(_TargetDir, System.IO.Path.GetFileName(fs[i]));
                        // Files are copied by bare name into the target folder, and a file of the
                        // same name already there is overwritten.
                        File.Copy(fs[i], path, true);
                        //設定ファイルに入れていく
                        _Ini["Selected", i.ToString()] = path;
                    }
                    catch
                    {
                        //コピーできないファイルがあれば成功にしない
                        res = false;
                    }
                }
            }
            try
            {
                // The tmp folder is removed whatever the outcome, and a failure to remove it is
                // ignored.
                Directory.Delete(folder, true);
            }
            catch
            { }

            // Callers act only on true. A partial copy therefore keeps ClickedButton at its
            // previous value, even though some Selected keys may already have been written.
            return res;
        }

        /// <summary>
        /// サーバから動画をダウンロード
        /// </summary>
        /// <returns>ダウンロードしたファイル名</returns>
        private string DoDownloadMovie()
        {
            // Stays empty when the dialog is not confirmed or no file arrives. SendMovie treats
            // that as nothing to send, because File.Exists is false for it.
            string ret = "";

            //ダウンロードするフォルダをつくる
            string folder = System.IO.Path.Combine(_TargetDir, "tmp");
            if (Directory.Exists(folder))
            {
                //すでに存在する場合はいったん削除
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);

            //ContentManager経由でダウンローダにつたえる
            ContentManager.Content.DownloadFilePath = folder;

            //ダウンロードウィンドウ生成
            DlgDownloader dlg = new DlgDownloader();
            bool? res = dlg.ShowDialog();
            if (res == true)
            {
                //いま通信エラーで終了しているわけではないのでダウンロードしたファイル数だけループさせていい
                var fs = Directory.GetFiles(folder);

                if (fs.Length > 0)
                {
                    // Only the first file is used. Unlike DoDownloadImage, this method leaves the
                    // tmp folder in place, so the returned path still exists when SendMovie drops
                    // it.
                    ret = fs[0];
                }
            }

            return ret;
        }

        /// <summary>
        /// Excelのフォルダをターゲットにする
        /// </summary>
        /// <param name="strDir">ターゲットフォルダ</param>
        public void SetTargetDir(string strDir)
        {
            // For a missing folder only Available turns false, and the previous _TargetDir and
            // _Ini are left as they were.
            if (System.IO.Directory.Exists(strDir))
            {
                Available = true;
                _TargetDir = strDir;
                _Ini = new IniFile(System.IO.Path.Combine(_TargetDir, INI_FILE_NAME));
                //起動元Appをとりあえずキャンセルにしておく
                _Ini["Setting", "SourceApp"] = "0";
                // Cancel is written up front, so the caller reads Cancel if the window closes
                // without any Send method succeeding.
                _Ini["Setting", "ClickedButton"] = ClickButton.Cancel.ToInt().ToString();
            }
            else
            {
                Available = false;
            }
        }
        #region 動作

        /// <summary>
        /// 停止ボタンを押して終了
        /// </summary>
        public void SendCancel()
        {
            _Ini["Setting", "ClickedButton"] = ClickButton.Cancel.ToInt().ToString();

            // Cancel is recorded before the close, so the value is in the file by the time the
            // window is gone.
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// 通常画像連携
        /// </summary>
        public void SendImage()
        {
            // Without a valid target folder there is no ini to write to, so the call does nothing.
            if (!Available)
            {
                return;
            }

            bool? bRet = DoDownloadImage();

            // On false or null the window stays open and ClickedButton keeps whatever it last
            // held, which is Cancel after SetTargetDir, so the user can try again.
            if (bRet == true)
            {
                _Ini["Setting", "ClickedButton"] = ClickButton.Image.ToInt().ToString();

                Application.Current.MainWindow.Close();
            }


        }

        /// <summary>
        /// 背景画像連携
        /// </summary>
        public void SendBackgroundImage()
        {
            if (!Available)
            {
                return;
            }

            bool? bRet = DoDownloadImage();

            if (bRet == true)
            {
                _Ini["Setting", "ClickedButton"] = ClickButton.BackgroundImage.ToInt().ToString();

                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// 連続画像連携
        /// </summary>
        public void SendMultiImage()
        {
            if (!Available)
            {
                return;
            }

            bool? bRet = DoDownloadImage();

            if (bRet == true)
            {
                _Ini["Setting", "ClickedButton"] = ClickButton.MultiImage.ToInt().ToString();

                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// 動画連携
        /// </summary>
        public void SendMovie()
        {
            // The folder is checked again because it may have been removed since SetTargetDir ran.
            if (!Available || !Directory.Exists(_TargetDir))
            {
                //ディレクトリがなくなっていたらどうしようもない
                return;
            }

            //とりあえずCaptMovieのパスが得られるか調査
            string captPath = GetCaptMoviePath();

            if (!File.Exists(captPath))
            {
                //なかったら代わりにインフォ出す
                var dlg = new DlgCaptMovieInfo();
                dlg.ShowDialog();
                return;
            }

            //CaptMovieがあったからサーバからダウンロードする
            string download = DoDownloadMovie();

            if (File.Exists(download))
            {
                //ほんとに取れてたらCaptMovieにキックをいれる
                _Ini["Setting", "ButtonMode"] = "1";
                //Home的な起動をする
                App.Current.MainWindow.ShowInTaskbar = false;
                // The window is hidden from the taskbar and minimized while the external program
                // runs.
                App.Current.MainWindow.WindowState = WindowState.Minimized;
                // The target folder is passed in quotes so that a path with spaces stays a single
                // argument. The launched program reports back through the setting.ini in that
                // folder.
                using (Process p = System.Diagnostics.Process.Start(captPath, "\"" + _TargetDir + "\""))
                {
                    //起動が終わって同期処理出来るようになるまで
                    while (!p.HasExited && p.MainWindowHandle == IntPtr.Zero)
                    {
                        // Refresh is needed because Process caches MainWindowHandle. The loop
                        // polls roughly every millisecond until a window exists or the process has
                        // ended.
                        System.Threading.Thread.Sleep(1);
                        p.Refresh();
                    }

                    // If the process ended before it showed a window, there is nothing to drop
                    // onto.
                    if (!p.HasExited)
                    {
                        // Posts a file drop of the downloaded path to the program's main window.
                        DropToCaptMovie.DropFile(p.MainWindowHandle, download);
                    }
                    // Blocks the calling UI thread until the external program exits, so this
                    // window does not respond in the meantime.
                    p.WaitForExit();
                }
                // CaptMovieから選択の結果を取る
                int clicked = _Ini["Setting", "ClickedButton"].ToIntDef(-1);
                if (clicked == ClickButton.Cancel.ToInt())
                {
                    // CaptMovie側が取りやめた場合
                    App.Current.MainWindow.ShowInTaskbar = true;
                    // When the external program cancels, the window is restored so the user can
                    // pick again.
                    App.Current.MainWindow.WindowState = WindowState.Normal;
                }
                else
                {
                    // Overwrites the 0 written by SetTargetDir, marking that the result came
                    // through the external program.
                    _Ini["Setting", "SourceApp"] = "1";
                    App.Current.MainWindow.Close();
                }
            }
        }

        #endregion
    }
}

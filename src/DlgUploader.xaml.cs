/*
 * Modeless window that uploads files picked in a file dialog or dropped onto it. DoUpload keeps
 * the files whose extensions appear in the settings and warns about the rest. It then disables
 * further input and uploads the kept files in order on a worker thread, with 100 progress steps
 * per file. The first failure stops the run and is reported by file name. Closing the window sets
 * a flag and aborts the running upload, after which the worker only clears the shared Uploading
 * flag.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using MelleVio.Classes;

namespace MelleVio
{
    /// <summary>
    /// ファイルを接続先へアップロードするウィンドウ（モードレス）
    /// </summary>
    public partial class DlgUploader : Window
    {
        //閉じられた
        private volatile bool _Closed;

        public DlgUploader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 対応する拡張子のファイルを順にアップロードする（対応しないものは知らせて除く）
        /// </summary>
        public void DoUpload(string[] files)
        {
            Properties.Settings settings = Properties.Settings.Default;
            // Joining the three settings and splitting on commas lets each setting hold its own
            // comma-separated list; for example, "jpg,png", "mp4" and "mp3" become four
            // extensions.
            string[] exts = string.Join(",", settings.ImageExtension, settings.MovieExtension, settings.SoundExtension).ToLowerInvariant().Split(',');
            // Compares the extension without its dot and in lower case, so "Photo.JPG" matches
            // "jpg".
            string[] targets = files.Where(x => exts.Contains(Path.GetExtension(x).TrimStart('.').ToLowerInvariant())).ToArray();
            // Except is a set operation, so a path given twice is listed only once among the
            // skipped files.
            string[] skipped = files.Except(targets).ToArray();
            if (skipped.Length > 0)
            {
                MessageBox.Show(this, "次のファイルは対応していない形式のため、アップロードしません。\n\n" + string.Join("\n", skipped.Select(Path.GetFileName)),
                    "アップロード", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // When no file remains, the window keeps its current state and no thread starts.
            if (targets.Length == 0)
            {
                return;
            }

            //アップロード中は次のファイルを受け付けない
            ContentManager.Content.Uploading = true;
            // Disabling the button blocks the file dialog and clearing AllowDrop blocks drops, so
            // DoUpload is not entered again while the worker runs.
            BtnSelectFile.IsEnabled = false;
            AllowDrop = false;
            TxtMessage.Text = "アップロードしています...";
            PrgProgress.Maximum = targets.Length * 100;
            PrgProgress.Value = 0;

            Thread th = new Thread(() =>
            {
                string failed = null;
                for (int i = 0; i < targets.Length && !_Closed; i++)
                {
                    // Copied in each iteration so that the progress lambda offsets this file's
                    // percent by the files already sent.
                    int done = i * 100;
                    try
                    {
                        // Upload returns normally when it is aborted, so a cancelled file is not
                        // counted as failed and the loop ends through _Closed.
                        ContentManager.Content.Upload(targets[i], p => Dispatcher.Invoke(() => PrgProgress.Value = done + p));
                    }
                    catch
                    {
                        // Only the first failing file is kept, and the files after it are not
                        // attempted.
                        failed = targets[i];
                        break;
                    }
                }
                Dispatcher.Invoke(() =>
                {
                    // Cleared before the closed check so that the shared flag is reset even after
                    // the window has gone.
                    ContentManager.Content.Uploading = false;
                    if (_Closed)
                    {
                        return;
                    }
                    BtnSelectFile.IsEnabled = true;
                    AllowDrop = true;
                    if (failed != null)
                    {
                        TxtMessage.Text = "アップロードに失敗しました。";
                        MessageBox.Show(this, Path.GetFileName(failed) + " のアップロードに失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        TxtMessage.Text = "アップロードが完了しました。";
                    }
                });
            });
            th.IsBackground = true;
            th.Start();
        }

        private void BtnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = true;
            // ShowDialog returns bool?, and comparing it with true treats false and null the same
            // way.
            if (dlg.ShowDialog(this) == true)
            {
                DoUpload(dlg.FileNames);
            }
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // The as cast gives null for drops that carry no file paths, such as dragged text, and
            // those drops are ignored.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null)
            {
                DoUpload(files);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //実行中のアップロードを止める
            _Closed = true;
            // Aborting makes the running Upload return normally, and the loop then stops on the
            // flag set just above.
            ContentManager.Content.AbortUpload();
        }
    }
}

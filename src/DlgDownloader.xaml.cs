/*
 * Modal dialog that downloads the selected items of the current kind one after another on a worker
 * thread, with a progress bar of 100 steps per item. Closing the window sets a flag and aborts the
 * running download. The worker then stops before the next item and skips its result handling.
 * Otherwise the dialog closes with true on success, or with false after an error message.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using MelleVio.Classes;
using MelleVio.DataItem;

namespace MelleVio
{
    /// <summary>
    /// 選択中のコンテンツを DownloadFilePath にダウンロードするダイアログ
    /// </summary>
    public partial class DlgDownloader : Window
    {
        //閉じられた（キャンセルまたは完了）
        private volatile bool _Closed;

        public DlgDownloader()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<ContentItem> items = ContentManager.Content.CurrentContent.Where(x => x.Selected).ToList();
            string folder = ContentManager.Content.DownloadFilePath;
            // For example, three items give a maximum of 300, and the second item at 40 percent
            // shows 140.
            PrgProgress.Maximum = items.Count * 100;

            Thread th = new Thread(() =>
            {
                bool failed = false;
                try
                {
                    for (int i = 0; i < items.Count && !_Closed; i++)
                    {
                        // done is copied in each iteration so that the progress lambda adds this
                        // item's offset.
                        int done = i * 100;
                        // Download returns null when it is aborted, and the loop then ends through
                        // _Closed rather than through that return value.
                        ContentManager.Content.Download(items[i], folder, p => Dispatcher.Invoke(() => PrgProgress.Value = done + p));
                    }
                }
                catch
                {
                    failed = true;
                }
                Dispatcher.Invoke(() =>
                {
                    if (_Closed)
                    {
                        // The window is already closing, and setting DialogResult at this point is
                        // not allowed.
                        return;
                    }
                    if (failed)
                    {
                        MessageBox.Show(this, "ダウンロードに失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    DialogResult = !failed;
                });
            });
            th.IsBackground = true;
            th.Start();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The flag is set before the abort so that the worker, woken by the aborted request,
            // already sees it and skips the result handling.
            _Closed = true;
            ContentManager.Content.AbortDownload();
        }
    }
}

/*
 * Image list page. ContentManager fills PnlContent with thumbnails, and a double click on a
 * thumbnail opens a viewer for that image. The download runs on a background thread while the
 * viewer is shown modally. Progress updates and the loaded bitmap reach the viewer through its
 * Dispatcher.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelleVio.Classes;
using MelleVio.Controls;
using MelleVio.DataItem;

namespace MelleVio
{
    /// <summary>
    /// 画像の一覧ページ
    /// </summary>
    public partial class PageImage : Page
    {
        public PageImage()
        {
            InitializeComponent();
            ContentManager.Content.ShowThumbnails(PnlContent);
            // Every child of PnlContent is cast to ThumbnailRenderer, so ShowThumbnails must add
            // only that type.
            foreach (ThumbnailRenderer renderer in PnlContent.Children)
            {
                renderer.MouseLeftButtonDown += Renderer_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// ダブルクリックで画像をダウンロードしてビューアに表示する
        /// </summary>
        private void Renderer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the second click of a double click opens the viewer; single clicks and the
            // third click of a triple click are ignored.
            if (e.ClickCount != 2)
            {
                return;
            }
            ContentItem item = ((ThumbnailRenderer)sender).Item;
            ImageViewer viewer = new ImageViewer();
            viewer.Owner = Window.GetWindow(this);

            // ビューアを閉じるとダウンロードは中止される（ImageViewer.Window_Closing）
            Thread th = new Thread(() =>
            {
                try
                {
                    string path = ContentManager.Content.Download(item, ContentManager.Content.TempFolderPath,
                        p => viewer.Dispatcher.Invoke(() => viewer.PrgProgress.Value = p));
                    // A null path leaves the viewer without an image and shows no error.
                    if (path != null)
                    {
                        viewer.Dispatcher.Invoke(() => viewer.ImgImage.Source = ContentManager.LoadBitmap(path, 0));
                    }
                }
                catch
                {
                    viewer.Dispatcher.Invoke(() => MessageBox.Show("画像を表示できませんでした。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error));
                }
            });
            // The thread runs in the background so that a download still in progress does not keep
            // the process alive at exit.
            th.IsBackground = true;
            th.Start();
            // ShowDialog blocks this handler until the viewer closes, while the thread keeps
            // filling the viewer in.
            viewer.ShowDialog();
        }
    }
}

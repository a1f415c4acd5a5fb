/*
 * Code-behind for an image viewer window: it hides its progress bar once full, stops
 * ContentManager's download on close, and opens a help file on F1.
 */
using Microsoft.Win32;
using MelleVio.Classes;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace MelleVio
{
    ///<remarks>イメージビューアで表示される画面のC#ファイル</remarks>
    public partial class ImageViewer : Window
    {
        public ImageViewer()
        {
            InitializeComponent();
        }

        private void PrgProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Runs on every change; once Value reaches Maximum the bar is hidden, and nothing here
            // shows it again.
            if ((sender as ProgressBar).Value >= (sender as ProgressBar).Maximum)
            {
                (sender as ProgressBar).Visibility = System.Windows.Visibility.Hidden;
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing the window cancels the ContentManager download.
            ContentManager.Content.AbortDownload();
        }

        //ヘルプファイル表示
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // The help file sits beside the executable with its extension changed, so App.exe
                // maps to App.chm.
                string helpFilePath = System.IO.Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, "chm");
                System.Windows.Forms.Help.ShowHelp(null, helpFilePath);
            }
        }
    }
}

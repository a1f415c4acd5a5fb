/*
 * Runs when the application starts. If another process with the same process name is already
 * running, it brings that process's main window forward and shuts this instance down. Otherwise it
 * hands a single command-line folder to the cooperation manager. It also performs a one-time
 * settings upgrade, which tries to carry an older connection list over to the current data folder.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using MelleVio.License;
using MelleVio.Classes;
using MelleVio.Properties;

namespace MelleVio
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        [DllImport("User32.dll")]
        private static extern int ShowWindow(System.IntPtr hWnd, int nCmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(System.IntPtr hWnd);
        private const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// Built once when the type loads, as the local application data folder followed by two
        /// fixed subfolder names.
        /// </summary>
        public static readonly string LocalUserAppDataPath
            = string.Format("{0}\\{1}\\{2}"
                , System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                , "MelvoFen", "MelleVio");

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // すでに起動している場合は、ウィンドウをアクティブにする
            Process current = Process.GetCurrentProcess();
            // Matching is by process name only, so any other process with the same name counts as
            // the running instance, and the first one found gets the focus.
            Process[] ps = Process.GetProcessesByName(current.ProcessName);
            foreach (Process p in ps)
            {
                if (p.Id != current.Id)
                {
                    // ウィンドウを表示
                    ShowWindow(p.MainWindowHandle, SW_SHOWNORMAL);
                    // 起動済みのアプリを最前面に表示
                    SetForegroundWindow(p.MainWindowHandle);
                    // 現在のアプリケーション終了
                    Shutdown();
                    // Returning here skips the target folder and settings upgrade, so the instance
                    // that shuts down changes nothing.
                    return;
                }
            }

            //コマンドラインにあるターゲットフォルダを取得
            if (e.Args.Length == 1)
            {
                // Quotes are stripped from the argument. With zero or several arguments nothing is
                // set, and the manager stays unavailable.
                CooperativeManager.Target.SetTargetDir(e.Args[0].Replace("\"", ""));
            }

            // IsUpgrade is itself a stored setting, so this block runs until true has been saved.
            // Upgrade pulls the values kept by a previous version's settings.
            if (!MelleVio.Properties.Settings.Default.IsUpgrade)
            {
                //バージョンアップ
                MelleVio.Properties.Settings.Default.Upgrade();
                // The flag is set before the copy so that a failed copy still counts as done once
                // Save runs.
                MelleVio.Properties.Settings.Default.IsUpgrade = true;

                // Version1.1.0.0以前のサーバリスト引き継ぎ処理
                try
                {
                    string path = System.IO.Path.Combine(LocalUserAppDataPath, "1.0.0.0000");

                    string filename = "connection.xml";

                    // File.Copy does not overwrite, so it throws when the destination already
                    // exists or the old file is missing. The empty catch lets startup go on either
                    // way.
                    System.IO.File.Copy(System.IO.Path.Combine(path, filename)
                        , System.IO.Path.Combine(LocalUserAppDataPath, filename));
                }
                catch { }

                MelleVio.Properties.Settings.Default.Save();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }
    }
}

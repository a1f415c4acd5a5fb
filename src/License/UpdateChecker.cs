// 更新確認（登録番号の確認を兼ねる）のプロトコル
//   要求: HTTP GET {UpdateURL}?regno={登録番号}&version={版番号 1.1.0.0000}
//         （値はURLエスケープ。UpdateURLに?があれば&でつなぐ）
//   応答: 本文の1行目（UTF-8）
//         最新の版番号（例 1.2.0.0000）: 登録番号を認める
//         INVALID: 登録番号を認めない
//   URLなし、通信エラー、それ以外の応答はエラーで、登録番号を認めたことにはならない。
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace MelleVio.License
{
    /// <summary>
    /// サーバに更新と登録番号を問い合わせる
    /// </summary>
    public static class UpdateChecker
    {
        /// <summary>
        /// The values index kMessages by position, so a new value needs a matching message at the
        /// same place in that array.
        /// </summary>
        public enum UpdateResult { Latest, NewVersion, Invalid, Error }

        /// <summary>
        /// このプログラムの版番号
        /// </summary>
        public const string CurrentVersion = VersionStrings.PRODUCT_MAJOR_RELEASE + "." +
                                             VersionStrings.PRODUCT_MINOR_RELEASE + "." +
                                             VersionStrings.PRODUCT_MAINTENANCE_RELEASE + "." +
                                             VersionStrings.PRODUCT_BUILD;

        /// <summary>
        /// 結果ごとのメッセージ（UpdateResultの順、{0}はサーバの版番号）
        /// </summary>
        private static readonly string[] kMessages =
        {
            "お使いのバージョンは最新です。",
            "新しいバージョン {0} が公開されています。",
            "登録番号が正しくありません。",
            "サーバに問い合わせできませんでした。"
        };

        /// <summary>
        /// 問い合わせる（showResultなら結果を表示する）
        /// </summary>
        public static UpdateResult UpdateCheck(bool showResult)
        {
            // An empty UpdateURL skips the request and leaves answer empty, so the result is
            // Error.
            string url = Settings.PerMachine.UpdateURL;
            string answer = "";
            if (url != "")
            {
                // Network and HTTP failures are swallowed and leave answer empty, which the
                // parsing below turns into Error.
                Common.IgnoreError(() =>
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.Encoding = Encoding.UTF8;
                            // A URL without '?' gets "?regno=…" appended. A URL that already has a
                            // query gets "&regno=…", so the existing parameters are kept.
                            answer = client.DownloadString(url + (url.Contains("?") ? "&" : "?") +
                                "regno=" + Uri.EscapeDataString(Settings.PerMachine.RegistrationNo) +
                                "&version=" + Uri.EscapeDataString(CurrentVersion));
                        }
                    });
            }

            // Only the first line counts. Trim also drops the CR left by CRLF line endings.
            string line = answer.Split('\n')[0].Trim();
            Version latest;
            UpdateResult result = UpdateResult.Error;
            if (line == "INVALID")
                result = UpdateResult.Invalid;
            else if (Version.TryParse(line, out latest))
                result = latest > new Version(CurrentVersion) ? UpdateResult.NewVersion : UpdateResult.Latest;

            if (result == UpdateResult.NewVersion)
                Settings.PerMachine.LastFoundUpdate = line;
            // Only real answers, including INVALID, update the check time; a failed request does
            // not count as a check.
            if (result != UpdateResult.Error)
                Settings.PerMachine.LastUpdateCheck = DateTime.Now;

            if (showResult)
                MessageBox.Show(string.Format(kMessages[(int)result], line), VersionStrings.PRODUCT_PRODUCT_TITLE);
            return result;
        }
    }
}

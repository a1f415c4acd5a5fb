/*
 * Shared license helpers: registry reads with defaults, trial-state checks and the layout of the
 * fixed-size dialogs. Trial state comes from Settings.PerMachine: no registration number means
 * trial mode. The trial length is measured from a start time kept in PrevID as DateTime ticks.
 * GetRemain writes PrevID when it is empty, so the first call to IsExpired or GetRemainDayStr
 * starts the trial clock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MelleVio.License
{
    /// <summary>
    /// ライセンス周りの共通処理
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// お試し期間の日数
        /// </summary>
        private const int kTrialDays = 30;

        /// <summary>
        /// 処理を実行し、例外は無視する
        /// </summary>
        public static void IgnoreError(Action action)
        {
            try
            {
                // Every exception from the action is swallowed, so callers must detect failure
                // from the state the action leaves behind, as UpdateChecker does with its
                // still-empty answer string.
                action();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// レジストリの文字列を読む（キーや値がなければ既定値）
        /// </summary>
        public static string ReadStringDef(RegistryKey key, string name, string def)
        {
            // A null key is treated like a missing value and gives def.
            object val = key == null ? null : key.GetValue(name);
            return val == null ? def : val.ToString();
        }

        /// <summary>
        /// SetValue(name, DateTime) で書いた日時を読む（DateTime.ToString() の文字列で保存されている）
        /// </summary>
        public static DateTime ReadDateTimeDef(RegistryKey key, string name, DateTime def)
        {
            DateTime ret;
            // An empty or unparsable string yields def. TryParse uses the current culture, so a
            // value written under a different culture's date format may also fall back to def.
            return DateTime.TryParse(ReadStringDef(key, name, ""), out ret) ? ret : def;
        }

        /// <summary>
        /// お試し版か（登録番号が保存されていない）
        /// </summary>
        public static bool IsTrialMode()
        {
            return string.IsNullOrEmpty(Settings.PerMachine.RegistrationNo);
        }

        /// <summary>
        /// お試し版で、お試し期間が終わっているか
        /// </summary>
        public static bool IsExpired()
        {
            // Because of the short-circuit, GetRemain is not called for a registered copy, so
            // PrevID is left untouched and a registered copy never counts as expired.
            return IsTrialMode() && GetRemain() <= TimeSpan.Zero;
        }

        /// <summary>
        /// お試し期間の残り日数の文字列
        /// </summary>
        public static string GetRemainDayStr()
        {
            // Partial days round up and negative spans clamp to 0. For example, 29.2 days left
            // shows 30, and an ended trial shows 0.
            return string.Format("残り{0}日", Math.Max(0, (int)Math.Ceiling(GetRemain().TotalDays)));
        }

        /// <summary>
        /// 大きさ固定のダイアログにする（ライセンス周り・バージョン情報・ペアリング失敗の画面で共通）
        /// </summary>
        internal static void SetupDialog(Form form, string title, int width, int height)
        {
            form.Text = title;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ClientSize = new Size(width, height);
        }

        /// <summary>
        /// お試し期間の残り（開始はPrevID、空なら今を開始として記録する）
        /// </summary>
        private static TimeSpan GetRemain()
        {
            string prevID = Settings.PerMachine.PrevID;
            if (string.IsNullOrEmpty(prevID))
            {
                // Ticks are stored as a decimal string, which long.TryParse below must be able to
                // read back.
                prevID = DateTime.Now.Ticks.ToString();
                Settings.PerMachine.PrevID = prevID;
            }

            // 読めない値や未来の開始（時計の巻き戻し）は残りなしとする
            long start;
            long now = DateTime.Now.Ticks;
            if (!long.TryParse(prevID, out start) || start < 0 || start > now)
                return TimeSpan.Zero;

            // Example: a start exactly 10 days ago gives 30 - 10 = 20 days left. After 30 days the
            // span becomes negative, which IsExpired treats as expired.
            return new TimeSpan(start + TimeSpan.FromDays(kTrialDays).Ticks - now);
        }
    }
}

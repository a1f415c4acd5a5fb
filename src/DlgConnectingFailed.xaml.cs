/*
 * Modal dialog that names the connection that failed and lets the user retry.
 */
using System.Windows;
using MelleVio.Classes;

namespace MelleVio
{
    /// <summary>
    /// 接続先に接続できなかったことを伝え、再接続するかを選ばせるダイアログ
    /// </summary>
    public partial class DlgConnectingFailed : Window
    {
        public enum Result { RETRY_CONNECT, CANCEL }

        /// <summary>
        /// Stays CANCEL unless the retry button is clicked, so closing the window any other way
        /// reports a cancel.
        /// </summary>
        private Result _ResultAction = Result.CANCEL;

        public DlgConnectingFailed(Connection connection)
        {
            InitializeComponent();
            TxtMessage.Text = string.Format("「{0}」に接続できませんでした。\nスマートフォンのアプリが起動していて、同じネットワークにつながっているかを確認してください。", connection.Name);
        }

        /// <summary>
        /// 選ばれた操作（再接続ボタン以外で閉じたときは CANCEL）
        /// </summary>
        public Result ResultAction
        {
            get { return _ResultAction; }
        }

        private void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            _ResultAction = Result.RETRY_CONNECT;
            // Setting DialogResult closes a window that was shown with ShowDialog.
            DialogResult = true;
        }
    }
}

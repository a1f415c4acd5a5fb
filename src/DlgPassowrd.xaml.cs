/*
 * Dialog for the pass phrase of a new connection; the text box is prefilled from
 * ConnectionManager.Connection.DefaultPassword, and OK closes it with true.
 */
using System.Windows;
using MelleVio.Classes;

namespace MelleVio
{
    /// <summary>
    /// 新規追加の合言葉を入力するダイアログ
    /// </summary>
    public partial class DlgPassowrd : Window
    {
        public DlgPassowrd()
        {
            InitializeComponent();
            // 再試行のときは前回の合言葉を初期値にする
            TxtPassword.Text = ConnectionManager.Connection.DefaultPassword;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

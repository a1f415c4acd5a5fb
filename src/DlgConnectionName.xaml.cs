/*
 * Dialog for the name of a newly added connection; OK closes it and reports true only when a name
 * was typed.
 */
using System.Windows;

namespace MelleVio
{
    /// <summary>
    /// 新規追加したデバイスの接続先の名前を入力するダイアログ
    /// </summary>
    public partial class DlgConnectionName : Window
    {
        public DlgConnectionName()
        {
            InitializeComponent();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // 空欄のときは呼び出し側が既定の名前を付ける
            DialogResult = TxtConnectionName.Text != "";
        }
    }
}

/*
 * Dialog that edits a connection's name, URL and passphrase. The constructor fills the text boxes
 * only for a connection that is not manual; for a manual one they start empty. On OK, an existing
 * connection is changed in place and is not saved here. Callers read Result and TargetConnection
 * after ShowDialog returns.
 */
using System.Windows;
using MelleVio.Classes;

namespace MelleVio
{
    /// <summary>
    /// 接続先の名前・URL・合言葉を編集するダイアログ。
    /// 手動接続のときは新しい接続先を追加して保存し、TargetConnection で返す
    /// </summary>
    public partial class EditConnection : Window
    {
        public enum ProcResult { OK, CANCEL }

        private Connection _TargetConnection;
        /// <summary>
        /// Stays CANCEL unless OK passes the URL check, so closing the window any other way reports
        /// CANCEL.
        /// </summary>
        private ProcResult _Result = ProcResult.CANCEL;

        public EditConnection(Connection connection)
        {
            InitializeComponent();
            _TargetConnection = connection;
            if (!connection.IsManual)
            {
                TxtName.Text = connection.Name;
                TxtUrl.Text = connection.Url;
                TxtPassword.Text = connection.Password;
            }
        }

        public ProcResult Result
        {
            get { return _Result; }
        }

        public Connection TargetConnection
        {
            get { return _TargetConnection; }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty URL is rejected; whitespace or a malformed address passes.
            if (TxtUrl.Text == "")
            {
                MessageBox.Show("URLを入力してください。", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The manual connection passed in is never modified; after OK, TargetConnection points
            // at the newly created object instead.
            bool isNew = _TargetConnection.IsManual;
            if (isNew)
            {
                _TargetConnection = new Connection();
            }
            _TargetConnection.Url = TxtUrl.Text.TrimEnd('/');
            // 名前が空欄のときはURLを名前にする
            _TargetConnection.Name = TxtName.Text == "" ? _TargetConnection.Url : TxtName.Text;
            _TargetConnection.Password = TxtPassword.Text;
            if (isNew)
            {
                ConnectionManager.Connection.AddNew(_TargetConnection);
                ConnectionManager.Connection.Save();
            }
            _Result = ProcResult.OK;
            DialogResult = true;
        }
    }
}

/*
 * Options window that edits the connection list and two user settings. Deletions act only on the
 * local _Connections list until OK is pressed. Edits through EditConnection, however, change the
 * shared Connection objects at once. That is why _Backup keeps their old values and Window_Closing
 * copies them back unless OK has saved. OK removes deleted connections, clears the current
 * connection when it has changed, and saves both the connection list and Properties.Settings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MelleVio.Classes;

namespace MelleVio
{
    /// <summary>
    /// オプション画面（接続先の編集・削除、接続時に表示する内容、画像の向きの補正）。
    /// DialogResult は現在の接続先のURL・合言葉が変わったか削除されたときだけ true
    /// </summary>
    public partial class Settings : Window
    {
        // 表示中の接続先（削除はOKで反映する）
        private ObservableCollection<Connection> _Connections;
        // 開いた時点の各接続先の名前・URL・合言葉（キャンセル時に戻す）
        private Dictionary<Connection, Connection> _Backup;
        /// <summary>
        /// Read once, before the constructor body runs; changes to the current connection made
        /// elsewhere while this window is open are not seen.
        /// </summary>
        private Connection _Current = ConnectionManager.Connection.CurrentConnection;
        private bool _Saved;

        public Settings()
        {
            InitializeComponent();
            // Only connections with IsExist are listed, so the others are never edited, backed up
            // or removed here.
            _Connections = new ObservableCollection<Connection>(ConnectionManager.Connection.Connections.Where(x => x.IsExist));
            // Each backup is a separate Connection keyed by the original object. Only Name, Url
            // and Password are copied, so no other field is restored on cancel.
            _Backup = _Connections.ToDictionary(x => x, x => new Connection { Name = x.Name, Url = x.Url, Password = x.Password });
            LstConnection.ItemsSource = _Connections;
            CmbDefaultContent.SelectedIndex = Properties.Settings.Default.DefaultContent;
            ChkOptimizeOrientation.IsChecked = Properties.Settings.Default.OptimizeOrientation;
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (LstConnection.SelectedItem == null)
            {
                return;
            }
            // The edit dialog's result is not checked. A cancelled edit leaves the object
            // unchanged, and an accepted edit is still undone by Window_Closing if this window is
            // cancelled.
            EditConnection dlg = new EditConnection((Connection)LstConnection.SelectedItem);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the cast gives null and Remove finds nothing, so the click
            // does nothing.
            _Connections.Remove((Connection)LstConnection.SelectedItem);
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // A connection counts as deleted when it has a backup but is no longer in the
            // displayed list.
            foreach (Connection c in _Backup.Keys.Where(x => !_Connections.Contains(x)))
            {
                ConnectionManager.Connection.RemoveConnection(c);
            }
            // Renaming the current connection alone leaves changed false, while changing its URL
            // or passphrase, or deleting it, makes changed true. With no current connection,
            // changed is false.
            bool changed = _Current != null
                && (!_Connections.Contains(_Current) || _Current.Url != _Backup[_Current].Url || _Current.Password != _Backup[_Current].Password);
            if (changed)
            {
                // 選び直したときに新しい設定で接続し直すよう、現在の接続先を外す
                ConnectionManager.Connection.CurrentConnection = null;
            }
            ConnectionManager.Connection.Save();

            // 項目の順は ContentKind の値の順
            Properties.Settings.Default.DefaultContent = CmbDefaultContent.SelectedIndex;
            // An indeterminate checkbox state is saved as off.
            Properties.Settings.Default.OptimizeOrientation = ChkOptimizeOrientation.IsChecked ?? false;
            Properties.Settings.Default.Save();

            _Saved = true;
            // The settings above are saved either way; true tells the caller only that the current
            // connection has to be chosen again.
            DialogResult = changed;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // OK以外で閉じたときは編集した名前・URL・合言葉を元に戻す
            if (_Saved)
            {
                return;
            }
            // Connections deleted in the list are restored as well, because they are still keys in
            // _Backup.
            foreach (KeyValuePair<Connection, Connection> pair in _Backup)
            {
                pair.Key.Name = pair.Value.Name;
                pair.Key.Url = pair.Value.Url;
                pair.Key.Password = pair.Value.Password;
            }
        }
    }
}

/*
 * Main window of a client that connects to a chosen remote endpoint, lists its image, movie or
 * sound content in a frame, and lets the user select, download, upload (by button or file drop)
 * or, in cooperative mode, send selected items. The constructor binds the controls to the shared
 * singletons ConnectionManager.Connection and ContentManager.Content, and a 10 ms dispatcher timer
 * polls them to refresh the status label, the cooperative send buttons and the connect button.
 * StartConnection hands ConnectionManager three callbacks (success, connection failure, pairing
 * failure); retries go through _Timer, which restarts the attempt 100 ms later. SelectContent
 * shows a waiting overlay, asks ContentManager for the list, then loads or reloads the matching
 * page. On close, the uploader is closed, cached temp files are deleted on a worker thread, and
 * connections and settings are saved.
 */
using System;
using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using System.Windows.Shapes;
    using MelleVio.Classes;
    using System.Threading;
	using System.Windows.Threading;

namespace MelleVio
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
		/// <summary>
		/// Navigation service of the content frame, taken in the constructor. SelectContent uses it
		/// to load or refresh a page once a content list arrives.
		/// </summary>
		private NavigationService _Navi;
        /// <summary>
        /// The single open upload dialog. While it is non-null, DoUpload returns at once; the
        /// dialog's Closing handler clears it again.
        /// </summary>
        private DlgUploader _DlgUploader;
		/// <summary>
		/// One-shot retry timer, configured in the constructor but only started by the failure
		/// callbacks. Its Tag carries the connection to retry, or null for a pairing retry, which
		/// reopens the add-new flow instead.
		/// </summary>
		private DispatcherTimer _Timer = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();
            
            //Cooperativeの対応による、調整を追加
            InitDisplayControl();
                        
            // Polling timer (TimeSpan days, hours, minutes, seconds, milliseconds = 10 ms) that
            // drives _DispTimer_Tick. It is kept in no field and runs for the life of the window.
            DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
			timer.Tick += new EventHandler(_DispTimer_Tick);
            timer.Start();

			//接続先リストのバインド
            this.DataContext = ConnectionManager.Connection;
            // Item lists and bindings below read properties of the two singletons; bindings
            // without an explicit Source resolve against the window's DataContext, the connection
            // singleton.
            System.Windows.Data.Binding bind = new Binding("Connections");
			bind.Source = ConnectionManager.Connection;
            CmbConnection.SetBinding(ComboBox.ItemsSourceProperty, bind);
            CmbConnection.DisplayMemberPath = "Name";

            //アップロード中はいリストを変更できない
            System.Windows.Data.Binding bindUp = new Binding("Uploading");
            // Ties the combo's enabled state to ContentManager's Uploading flag through
            // NotConverter, as a one-way binding.
            bindUp.Source = ContentManager.Content;
            bindUp.Mode = BindingMode.OneWay;
            bindUp.Converter = new NotConverter();
            CmbConnection.SetBinding(ComboBox.IsEnabledProperty,bindUp);

            //新規作成リストのバインド
            System.Windows.Data.Binding bind2 = new Binding("AddNewActions");
            bind2.Source = ConnectionManager.Connection;
            CmbAddNew.SetBinding(ComboBox.ItemsSourceProperty, bind2);
            CmbAddNew.DisplayMemberPath = "Name";

			//サイズ変更スライダーのバインド
            System.Windows.Data.Binding bind3 = new Binding("ThumbnailSize");
            bind3.Source = ContentManager.Content;
            // Slider.Value binds two-way by default, so moving the slider, or the plus and minus
            // borders, writes ThumbnailSize back to ContentManager.
            SldSize.SetBinding(Slider.ValueProperty, bind3);
            
            //一括選択ボタンとContentManagerのバインド
			System.Windows.Data.Binding bind5 = new Binding("SelectMode");
			bind5.Source = ContentManager.Content;
			// IsChecked also binds two-way by default, so the toggle and ContentManager.SelectMode
			// stay in step; "select all" in the menu sets SelectMode and so checks this button.
			BtnSelect.SetBinding(ToggleButton.IsCheckedProperty, bind5);

            //接続コンテキストメニューアイテムのバインド（新規追加を除く）
			System.Windows.Data.Binding bind6 = new Binding("Connections");
            // No Source here, so "Connections" resolves through the inherited DataContext. The
            // converter filters the list before it fills both connect and remove submenus; one
            // Binding object serves both items.
            bind6.Converter = new ConnectionListWithOutNewConverter();
            MenuConnect.SetBinding(MenuItem.ItemsSourceProperty, bind6);
            MenuConnect.DisplayMemberPath = "Name";
            MenuRemoveConnect.SetBinding(MenuItem.ItemsSourceProperty, bind6);
            MenuRemoveConnect.DisplayMemberPath = "Name";
            
            //ActiveがFalseなら非アクティブにするもの
            System.Windows.Data.Binding bind4 = new Binding("Available");
            // bind4 also has no Source and reads Available from the connection singleton. Whenever
            // Available is false (InitDisp, ShowWaitingDialog), every control bound here is
            // disabled together.
            bind4.Mode = BindingMode.OneWay;
			BtnImage.SetBinding(RadioButton.IsEnabledProperty, bind4);
			BtnMovie.SetBinding(RadioButton.IsEnabledProperty, bind4);
            BtnSound.SetBinding(RadioButton.IsEnabledProperty , bind4);
			BtnSelect.SetBinding(ToggleButton.IsEnabledProperty, bind4);
            BtnUpload.SetBinding(Button.IsEnabledProperty, bind4);
            SldSize.SetBinding(Slider.IsEnabledProperty, bind4);
			BtnDownload.SetBinding(Button.IsEnabledProperty, bind4);
            MenuEdit.SetBinding(MenuItem.IsEnabledProperty, bind4);
            MenuDisplay.SetBinding(MenuItem.IsEnabledProperty, bind4);
			MenuDownload.SetBinding(MenuItem.IsEnabledProperty, bind4);
            MenuUpload.SetBinding(MenuItem.IsEnabledProperty, bind4);
            // The context menu gets its own DataContext on the next line, so this Source-less
            // binding resolves "VisibilityByAvailabble" against the connection singleton.
            FrmImageListContainer.ContextMenu.SetBinding(System.Windows.UIElement.VisibilityProperty, new Binding("VisibilityByAvailabble"));

            FrmImageListContainer.ContextMenu.DataContext = ConnectionManager.Connection;
            
			// An empty registration-site resource string hides the matching menu item.
			if (Properties.Resources.ユーザー登録サイトへ == "")
			{
				MenuUserRegHP.Visibility = Visibility.Collapsed;
			}
            //初期状態で接続ダイアログは非表示
            HideConnectionDialog();
			// The frame starts on a blank page; a content page only replaces it after
			// SelectContent has fetched a list.
			_Navi = FrmImageListContainer.NavigationService;
            _Navi.Navigate(new Uri("PageBlank.xaml", UriKind.Relative));
            //初期状態・自動再開接続状態の反映

			BtnConnection.IsChecked = ConnectionManager.Connection.CurrentConnection == null;
			// Selecting the current connection raises SelectionChanged, but the handler sees it
			// equals CurrentConnection and returns without reconnecting.
			CmbConnection.SelectedItem = ConnectionManager.Connection.CurrentConnection;

			// 100 ms delay before a retry; the handler stops the timer on its first tick, so each
			// Start gives exactly one retry.
			_Timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _Timer.Tick += new EventHandler(_Timer_Tick);
        }

       
        //キャッシュファイル削除
        private void ClearCacheFiles()
        {
            // Deletion runs on a new thread, which is a foreground thread by default, so the
            // process does not end before the loop finishes. A file that cannot be deleted is
            // skipped and the loop continues.
            Thread th = new Thread(()=>{
                string[] files = System.IO.Directory.GetFiles(ContentManager.Content.TempFolderPath);
                foreach(string file in files){
                    try { System.IO.File.Delete(file); } catch { }
                }
            });
			th.Start();
        }

        /// <summary>
        /// Runs every 10 ms, so its work is kept to reading state and setting labels and enabled
        /// flags.
        /// </summary>
        private void _DispTimer_Tick(object sender, EventArgs e)
        {
            
            ContentManager.ContentKind kind = ContentManager.Content.CurrentKind;
            
            if (kind == ContentManager.ContentKind.None)
            {
                // No kind selected gives an empty label; a kind not yet in ContentItems leaves the
                // label as it was.
                LblContentStatus.Content = "";
            }
            else if(ContentManager.Content.ContentItems.ContainsKey(kind))
            {
                // Example: images with 3 of 10 items selected give the kind string, the selection
                // label, "3／10" and the unit label.
                LblContentStatus.Content = string.Format("{0}：{1} {2}／{3} {4}",
                    ContentManager.GetContentKindString(kind),
                    Properties.Resources.選択,
                    ContentManager.Content.CurrentContent.Where(x => x.Selected).Count(),
                    ContentManager.Content.CurrentContent.Count(),
                    Properties.Resources.点
                    );
            }

            //協調動作中の場合はコンテンツに応じて送信不可能な送信ボタンを非表示にする。
            if (CooperativeManager.Target.Available)
            {
                // All four cooperative buttons are disabled first and only the ones that match the
                // current kind and selection are turned back on.
                BtnCoImage.IsEnabled = false;
                BtnCoMultiImage.IsEnabled = false;
                BtnCoBackgroundImage.IsEnabled = false;
                BtnCoMovie.IsEnabled = false;
                if (ContentManager.Content.ContentItems.ContainsKey(kind))
                {
                    if (ContentManager.Content.CurrentKind == ContentManager.ContentKind.Image)
                    {
                        if (ContentManager.Content.CurrentContent.Where( x => x.Selected).Count() > 0)
                        {
                            BtnCoImage.IsEnabled = true;
                            BtnCoBackgroundImage.IsEnabled = true;
                        }
                        // Multi-image needs at least two selected images: 1 selected enables Image
                        // and Background only, 2 or more also enable MultiImage.
                        if (ContentManager.Content.CurrentContent.Where( x => x.Selected).Count() > 1)
                        {
                            BtnCoMultiImage.IsEnabled = true;
                        }
                    }
                    else if (ContentManager.Content.CurrentKind == ContentManager.ContentKind.Movie)
                    {
                        if (ContentManager.Content.CurrentContent.Where( x => x.Selected).Any())
                        {
                            BtnCoMovie.IsEnabled = true;
                        }
                    }
                }
            }

			// The button label follows its checked state on each tick, and the button is hidden
			// while no connection is selected in the combo.
			if (BtnConnection.IsChecked ?? false)
            {
				BtnConnection.Content = Properties.Resources.切断;
            }
            else
            {
				BtnConnection.Content = Properties.Resources.接続;
            }
            
            if (CmbConnection.SelectedIndex < 0)
            {
				BtnConnection.Visibility = Visibility.Hidden;
            }
            else
            {
				BtnConnection.Visibility = Visibility.Visible;
            }
		}

        /// <summary>
        /// Resets the window to an unconnected look: Available false disables every control bound
        /// to it, the content is reinitialised, the kind buttons are unchecked and the frame is
        /// emptied.
        /// </summary>
        private void InitDisp()
        {
            ConnectionManager.Connection.Available = false;
            ContentManager.Content.InitContent();
            BtnImage.IsChecked = false;
            BtnMovie.IsChecked = false;
            BtnSound.IsChecked = false;
            FrmImageListContainer.Source = null;
        }

		/// <summary>
		/// The toggle has already flipped its IsChecked when Click runs. Checked means connect to
		/// the selected entry; the button is hidden while nothing is selected, so SelectedItem is
		/// set when it can be clicked.
		/// </summary>
		private void BtnConnection_Click(object sender, RoutedEventArgs e)
        {
            if (BtnConnection.IsChecked ?? false)
            {
                StartConnection((Connection)CmbConnection.SelectedItem);
            }
            else
            {
                // Unchecking aborts the connection and then resets the display.
                ConnectionManager.Connection.AbortConnection();
                InitDisp();
			}
		}

        private void cmbConnection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores a cleared selection and a reselection of the current connection, which
            // EndProcess produces after each successful connect.
            if (e.AddedItems.Count <= 0 || e.AddedItems[0].Equals(ConnectionManager.Connection.CurrentConnection))
            {
                return;
            }
            Connection connection = (Connection)e.AddedItems[0];
            // An edit entry opens the settings dialog and then restores the previous selection, so
            // that entry never stays selected; restoring the current connection returns early at
            // the check above.
            if (connection.IsEdit)
            {
                DoSetting();
                if (e.RemovedItems.Count > 0)
                {
                    CmbConnection.SelectedItem = e.RemovedItems[0];
                }
                else
                {
                    CmbConnection.SelectedIndex = -1;
                }
                return;
            }
			
            // A null IsChecked is treated as checked, so a selection change then starts a
            // connection.
            if (BtnConnection.IsChecked ?? true)
            {
                StartConnection(connection);
            }
        }


		private void CmbAddNew_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The label acts as a placeholder over the combo and is shown only while nothing is
            // selected.
            if (CmbAddNew.SelectedIndex > -1)
            {
                LblAddNew.Visibility = Visibility.Hidden;
            }
            else
            {
                LblAddNew.Visibility = Visibility.Visible;
            }
            // Resetting SelectedIndex to -1 raises this event again with no added items, which
            // stops here.
            if (e.AddedItems.Count <= 0)
            {
                return;
            }
            Connection connection = (Connection)e.AddedItems[0];
            // Manual entry: edit a connection, then select it in CmbConnection with the toggle
            // checked, which starts the connection through cmbConnection_SelectionChanged.
            if(connection.IsManual)
            {
				EditConnection dlgChange = new EditConnection(connection);
				dlgChange.Owner = this;
				dlgChange.ShowDialog();
				// Cancelling clears the add-new selection so the same entry can be chosen again.
				if (dlgChange.Result == EditConnection.ProcResult.CANCEL)
                {
                    CmbAddNew.SelectedIndex = -1;
                    return;
                }
				BtnConnection.IsChecked = true;
                CmbConnection.SelectedItem = dlgChange.TargetConnection;
            }
            else if(connection.IsPairing)
            {
                // Pairing entry: ask for a password, store it on the entry and connect with it;
                // cancelling clears the selection.
                DlgPassowrd dlg = new DlgPassowrd();
                dlg.Owner = this;
                dlg.ShowDialog();
                if (dlg.DialogResult ?? false)
                {
                    connection.Password = dlg.TxtPassword.Text;
					StartConnection(connection);
                }
                else
                {
                    CmbAddNew.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Order matters: the display is reset and both combos are disabled before the connecting
        /// overlay appears, and only EndProcess turns them back on.
        /// </summary>
        private void StartConnection(Connection con)
        {
            InitDisp();
			CmbAddNew.IsEnabled = false;
            CmbConnection.IsEnabled = false;
            ShowConnectionDialog(con);
			// Shared cleanup for every finished attempt: hides the overlay, records the given
			// connection (possibly null) as current, selects it, re-enables the combos and clears
			// the add-new selection.
			System.Action<Connection> EndProcess = delegate(Connection connection)
			{
				HideConnectionDialog();
				ConnectionManager.Connection.CurrentConnection = connection;
				CmbConnection.SelectedItem = connection;
				CmbConnection.IsEnabled = true;
				CmbAddNew.SelectedIndex = -1;
				CmbAddNew.IsEnabled = true;
			};
			// Exactly one of the three callbacks handles each attempt; the retry paths skip
			// EndProcess, so the overlay stays up and the combos stay disabled until the timer
			// starts the next attempt.
			ConnectionManager.Connection.StartConnection(con, this,
				delegate(Connection connection) 
			    {//成功時
                    EndProcess(connection);
                    // A null connection on success ends with no current connection and no content
                    // loaded.
                    if (connection == null)
                    {
                        return;
                    }
				    BtnConnection.IsChecked = true;
                    // The stored default-content setting is an int compared with the ContentKind
                    // values; any other value leaves the blank page in place.
                    switch (Properties.Settings.Default.DefaultContent)
                    {
                        default:
                        {
                            break;
                        }
                        case (int)ContentManager.ContentKind.Image:
                        {
						    BtnImage.IsChecked = true;
						    SelectContent(ContentManager.ContentKind.Image);
                            break;
                        }
                        case (int)ContentManager.ContentKind.Movie:
                        {
                            BtnMovie.IsChecked = true;
					        SelectContent(ContentManager.ContentKind.Movie);
                            break;
                        }
                        case (int)ContentManager.ContentKind.Sound:
                        {
                            BtnSound.IsChecked = true;
					        SelectContent(ContentManager.ContentKind.Sound);
                            break;
                        }
                    }
			    },
                delegate(Connection connection) 
			    {//接続失敗時
                    // A failure without a connection ends the attempt with the original entry and
                    // unchecks the toggle.
                    if (connection == null)
                    {
					    EndProcess(con);
					    BtnConnection.IsChecked = false;
                        return;
                    }

                    DlgConnectingFailed dlg = new DlgConnectingFailed(connection);
				    dlg.Owner = this;
                    dlg.ShowDialog();
    				
				    // Retry keeps the password as the default for the next attempt and queues the
				    // same connection on _Timer.
				    if (dlg.ResultAction == DlgConnectingFailed.Result.RETRY_CONNECT)
				    {
                        //初期値としてのパスワードを保存しておく
                        ConnectionManager.Connection.DefaultPassword = connection.Password;
					    _Timer.Tag = connection;
                        _Timer.Start();
                    }
                    else
                    {
					    EndProcess(con);
					    BtnConnection.IsChecked = false;
                    }
			    },
                delegate(Connection connection)
                {//ペアリング失敗時
				    // This dialog is a Windows Forms dialog, so its result is a Forms
				    // DialogResult.
				    DlgPairingFailed dlg = new DlgPairingFailed(connection.Password);
				    System.Windows.Forms.DialogResult result = dlg.ShowDialog();

                    // Retry queues a null Tag, so _Timer_Tick reopens the add-new flow instead of
                    // reconnecting directly.
                    if (result == System.Windows.Forms.DialogResult.Retry)
                    {
                        //初期値としてのパスワードを保存しておく
                        ConnectionManager.Connection.DefaultPassword = connection.Password;
						_Timer.Tag = null;
                        _Timer.Start();
                    }
                    else if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            // The help file is the executable's path with a .chm extension; OK
                            // opens it at the manual-connection topic, and any failure shows an
                            // error box.
                            string chmPath = System.IO.Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, "chm");
                            System.Windows.Forms.Help.ShowHelp(null, chmPath, MelleVio.Properties.Resources.ヘルプ手動接続ページ);
                        }
                        catch
                        {
                            MessageBox.Show("MelleVio.chmが開けません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    // Every pairing failure ends with EndProcess(null), which clears the current
                    // connection and both combo selections, so a later SelectedIndex = 0 raises a
                    // real change.
                    EndProcess(null);
                });
        }
        
        /// <summary>
        /// Handles a single retry queued by a failure callback.
        /// </summary>
        private void _Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot; otherwise it would retry every 100 ms.
            _Timer.Stop();
            // Null Tag: select the first add-new entry, the one the new-connection menu item
            // picks, which runs CmbAddNew_SelectionChanged again.
            if(_Timer.Tag == null)
            {//新規
                CmbAddNew.SelectedIndex = 0;
            }
            else
            {
                StartConnection((Connection)_Timer.Tag);
            }
        }

        /// <summary>
        /// The uploader is closed before the cache is cleared and the connection list and user
        /// settings are saved.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_DlgUploader != null)
            {
                _DlgUploader.Close();
            }

            ClearCacheFiles();

			ConnectionManager.Connection.Save();
			Properties.Settings.Default.Save();
        }

        private void BtnImage_Click(object sender, RoutedEventArgs e)
        {
            SelectContent(ContentManager.ContentKind.Image);
        }

        private void BtnMovie_Click(object sender, RoutedEventArgs e)
        {
            SelectContent(ContentManager.ContentKind.Movie);
        }

        private void BtnSound_Click(object sender, RoutedEventArgs e)
        {
            SelectContent(ContentManager.ContentKind.Sound);
        }

        /// <summary>
        /// Loads the list for a kind and shows the matching page; a kind without a page (e.g. None)
        /// returns before anything changes.
        /// </summary>
        void SelectContent(ContentManager.ContentKind kind)
        {
            string page = string.Empty;
            
            switch (kind)
            {
                case ContentManager.ContentKind.Image:
                    {
                        page = "PageImage.xaml";
                        break;
                    }
                case ContentManager.ContentKind.Movie:
                    {
                        page = "PageMovie.xaml";
                        break;
                    }
                case ContentManager.ContentKind.Sound:
                    {
                        page = "PageSound.xaml";
                        break;
                    }
                default:
                {
                    return;
                }
            }
            //弾かれた後はすぐにダイアログを表示する
			FrmImageListContainer.Source = null;
            // Clearing the frame and showing the overlay (which sets Available false) happen
            // before the request, so no old page or control is usable while the list loads.
            ShowWaitingDialog(kind);
			ContentManager.Content.GetContentList(kind, () => 
			{
                // If the page is already shown, Refresh reloads it so it reads the new list;
                // otherwise it navigates to it. The overlay is hidden only after this.
                if (_Navi.CurrentSource == new Uri(page, UriKind.Relative))
                {
                    _Navi.Refresh();
                }
                else
                {
				    _Navi.Navigate(new Uri(page, UriKind.Relative));
				}
				HideWaitingDialog();
			});
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
			DoDownload();
		}

		/// <summary>
		/// Static because it uses only ContentManager state and new dialogs.
		/// </summary>
		private static void DoDownload()
		{
			// Returns without a dialog when ContentManager reports nothing downloadable.
			if (!ContentManager.Content.Downloadable)
			{
				return;
			}
			// The folder dialog starts at the last download path and stores the new one only on
			// OK, before the modal downloader dialog opens.
			using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
			{
				dlg.Description = MelleVio.Properties.Resources.保存先のフォルダを選択してください;
				dlg.SelectedPath = ContentManager.Content.DownloadFilePath;
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					ContentManager.Content.DownloadFilePath = dlg.SelectedPath;
					DlgDownloader dlgDown = new DlgDownloader();
					dlgDown.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Opens the modeless upload dialog; a non-null files array starts uploading those files at
		/// once, null or empty just shows the dialog.
		/// </summary>
		private void DoUpload(string[] files = null)
        {
            // Only one upload dialog at a time; further calls, including drops, are ignored.
            if (_DlgUploader != null)
            {
                return;
            }
            BtnUpload.IsEnabled = false;
            CmbConnection.IsEnabled = false;
            this.AllowDrop = false;
            _DlgUploader = new DlgUploader();
            _DlgUploader.Show();
            if (files != null && files.Length > 0)
            {
                _DlgUploader.DoUpload(files);
            }

            // On closing, re-enables upload, connection choice and drops, reloads the current
            // kind's list and clears the field so a new upload can start.
            _DlgUploader.Closing += delegate(object s, System.ComponentModel.CancelEventArgs de)
       	    {
                BtnUpload.IsEnabled = true;
                CmbConnection.IsEnabled = true;
                this.AllowDrop = true;
        	    //dirty対策
                SelectContent(ContentManager.Content.CurrentKind);
				_DlgUploader = null;
			};
		}

        /// <summary>
        /// Both overlays share BrdConnectionDialog and TxtConnectionMsg; this one is 150 high with
        /// no cancel button and sets Available false, which HideWaitingDialog sets true again.
        /// </summary>
        private void ShowWaitingDialog(ContentManager.ContentKind kind)
        {
            ConnectionManager.Connection.Available = false;

            WindowUtils.StartBlink(TxtConnectionMsg);
            TxtConnectionMsg.Text = string.Format(Properties.Resources.のリストを取得中です, ContentManager.GetContentKindString(kind));

            BrdConnectionDialog.Height = 150;
            BtnConnectionCancel.Visibility = Visibility.Hidden;
            BrdConnectionDialog.Visibility = Visibility.Visible;
        }

        private void HideWaitingDialog()
        {
            WindowUtils.EndBlink(TxtConnectionMsg);
            BrdConnectionDialog.Visibility = Visibility.Hidden;
            ConnectionManager.Connection.Available = true;
        }

        /// <summary>
        /// Connecting overlay: 200 high with a visible cancel button; unlike the waiting overlay it
        /// does not change Available.
        /// </summary>
        private void ShowConnectionDialog(Connection con)
        {
            WindowUtils.StartBlink(TxtConnectionMsg);
            TxtConnectionMsg.Text = string.Format(Properties.Resources.に接続中です, con.Name);

            BrdConnectionDialog.Height = 200;
            BtnConnectionCancel.Visibility = Visibility.Visible;
            BrdConnectionDialog.Visibility = Visibility.Visible;
        }

        private void HideConnectionDialog()
        {
            WindowUtils.EndBlink(TxtConnectionMsg);
            BrdConnectionDialog.Visibility = Visibility.Hidden;
        }

        private void CancelConnection()
        {
            ConnectionManager.Connection.AbortConnection();
        }
        
        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            DoUpload(null);
        }

        #region --- イベントハンドラ ---
		/// <summary>
		/// The slider clamps Value to its range, so repeated clicks stop at the ends; the change
		/// reaches ThumbnailSize through the two-way binding.
		/// </summary>
		private void BrdPlus_MouseDown(object sender, MouseButtonEventArgs e)
		{
			SldSize.Value += SldSize.SmallChange;
		}

		private void BrdMinus_MouseDown(object sender, MouseButtonEventArgs e)
		{
			SldSize.Value -= SldSize.SmallChange;
		}

        #endregion

        #region --- ドラッグアンドドロップ ---
        /// <summary>
        /// GetData gives null when the drop holds no file list; DoUpload then opens the dialog
        /// without files.
        /// </summary>
        private void FrmImageListContainer_Drop(object sender, DragEventArgs e)
        {
            string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
            
            DoUpload(files);
        }

        /// <summary>
        /// Allows a copy only when every dropped path is an existing file; one folder or missing
        /// path rejects the whole drop. An empty array passes, since the loop does not run.
        /// </summary>
        private void FrmImageListContainer_DragOver(object sender, DragEventArgs e)
        {
            
            string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
            if (files == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            foreach (string path in files)
            {
                if (!System.IO.File.Exists(path))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }
		#endregion 

        private void BtnConnectionCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelConnection();
        }
		
		//メニュー動作
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Dispatches on the MenuItem's Name; several names share a case so the main menu and
			// context menu items do the same thing.
			switch ((sender as MenuItem).Name)
			{
				case "MenuNewConnect":
				{//新規追加
					CmbAddNew.SelectedIndex = 0;
					break;
				}
                case "MenuManualConnect":
				{//手動接続
					CmbAddNew.SelectedIndex = 1;
					break;
				}
				case "MenuConnect":
				{//接続
					// For the connect and remove submenus, Click bubbles from a generated child
					// item, so e.OriginalSource is that child and its Header is the Connection
					// from the bound list.
					if ((sender as MenuItem).HasItems)
					{
                        // Setting SelectedItem goes through cmbConnection_SelectionChanged, which
                        // connects when the toggle is checked.
                        CmbConnection.SelectedItem = ((MenuItem)e.OriginalSource).Header;
					}
					break;
				}
				case "MenuRemoveConnect":
				{//リストから削除
					if ((sender as MenuItem).HasItems)
					{
                        Connection connectionToRemove = (Connection)((MenuItem)e.OriginalSource).Header;
                        // Entries that report IsExist false are not removed.
                        if (!connectionToRemove.IsExist)
                        {
                            return;
                        }
					    // Removing the current connection first resets the display, then removes
					    // the entry and saves the list; other entries are just removed and saved
					    // after confirmation.
					    if(ConnectionManager.Connection.CurrentConnection == connectionToRemove)
						{
							string message = string.Format(Properties.Resources.は現在接続中です, connectionToRemove.Name);
							MessageBoxResult result = MessageBox.Show(message, "", MessageBoxButton.OKCancel);
							if(result == MessageBoxResult.OK)
							{
                                InitDisp();
								ConnectionManager.Connection.RemoveConnection(connectionToRemove);
								ConnectionManager.Connection.Save();
							}
						}
						else
						{
							string message = string.Format(Properties.Resources.を削除します, connectionToRemove.Name);
							MessageBoxResult result = MessageBox.Show(message, "", MessageBoxButton.OKCancel);
							if(result == MessageBoxResult.OK)
							{
								ConnectionManager.Connection.RemoveConnection(connectionToRemove);
								ConnectionManager.Connection.Save();
							}
						}
					}
					break;
				}
				case "MenuAppEnd":
				{//終了
					this.Close();
					break;
				}
				case "MenuSelectAll":
                case "ContextMenuSelectAll":
				{//すべて選択
						// SelectMode is turned on before every item is selected, which also checks
						// BtnSelect through its binding.
						ContentManager.Content.SelectMode = true;
						ContentManager.Content.CurrentContent.ForEach(x => x.Selected = true);
				    break;
				}
				case "MenuReleaseAll":
				case "ContextMenuReleaseAll":
				{//すべて解除
						ContentManager.Content.CurrentContent.ForEach(x => x.Selected = false);
						break;
				}
				case "MenuShowImage":
				{
						// The radio button is checked by hand because the menu does not change it,
						// and it must match the shown kind.
						BtnImage.IsChecked = true;
						SelectContent(ContentManager.ContentKind.Image);
						break;
				}
				case "MenuShowMovie":
				{
						BtnMovie.IsChecked = true;
						SelectContent(ContentManager.ContentKind.Movie);
						break;
				}
				case "MenuShowSound":
				{
                        BtnSound.IsChecked = true;
                        SelectContent(ContentManager.ContentKind.Sound);
                        break;
				}
				case "MenuDownload":
				case "ContextMenuDownload":
				{//ダウンロード
						DoDownload();
						break;
				}
				case "MenuUpload":
				case "ContextMenuUpload":
				{//アップロード
                    DoUpload(null);
						break;
				}
                case "MenuOption":
				{//設定ダイアログ
                    DoSetting();
                    break;
                }
				case "MenuHelp":
				{//ヘルプ
                    try
                    {
                        string chmPath = System.IO.Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, "chm");
                        System.Windows.Forms.Help.ShowHelp(null, chmPath);
                    }
                    catch
                    {
                        MessageBox.Show("MelleVio.chmが開けません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
					break;
				}
				case "MenuSmartphoneHP":
				{
						System.Diagnostics.Process.Start(MelleVio.Properties.Resources.URLSmartphoneHP);
						break;
				}
				case "MenuMediaNaviHP":
				{
						System.Diagnostics.Process.Start(MelleVio.Properties.Resources.URLMediaNaviHP);
						break;
				}
				case "MenuUserRegHP":
				{
						System.Diagnostics.Process.Start(MelleVio.Properties.Resources.URLUserRegHP);
						break;
				}
				case "MenuSupportHP":
				{
						System.Diagnostics.Process.Start(MelleVio.Properties.Resources.URLSupportHP);
						break;
				}
				case "MenuBuyHP":
				{
						System.Diagnostics.Process.Start(MelleVio.Properties.Resources.URLBuyHP);
						break;
				}
				case "MenuLicense":
				{//ライセンス情報
						License.frmLicense dlgLicense = new License.frmLicense();
						dlgLicense.ShowDialog();
						break; 
				}
                case "MenuVersion":
                {//バージョン情報
                        PrVersionForm form = new PrVersionForm();
                        form.ShowDialog();
                        break;
                }
            }
        }
        
        #region --- 設定 ---
        /// <summary>
        /// After an accepted settings dialog, the combo selection is cleared (the resulting
        /// SelectionChanged has no added item and returns) and the display is reset to unconnected.
        /// </summary>
        private void DoSetting() {
            Settings dlg = new Settings();
            dlg.Owner = this;
            dlg.ShowDialog();

            bool? result = dlg.DialogResult;

            if (result ?? false)
            {
                MessageBox.Show(Properties.Resources.現在の接続先URLまたは合言葉が変更されました, Properties.Resources.オプション);
                CmbConnection.SelectedIndex = -1;

                InitDisp();
            }
        }
        #endregion

        #region --- ライセンス周り ---
        /// <summary>
        /// The license menu item is enabled only in trial mode.
        /// </summary>
        private void SetupRegistrationStatus()
        {
			MenuLicense.IsEnabled = License.Common.IsTrialMode();
        }
        
        //ウインドウ起動時のシーケンスを終えたタイミングで（このタイミングでないと呼び出させないかも）
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Runs the license check once the window has rendered, so its dialogs open over a
            // visible main window.
            ShowExpiredDlg(); 
        }

		/// <summary>
		/// Three branches: expired, trial, or neither, where an update check runs instead.
		/// </summary>
		private void ShowExpiredDlg()
		{
			SetupRegistrationStatus();
			// Expired: OK refreshes the license menu state; any other result ends the process with
			// Environment.Exit(0), which skips Window_Closed and so skips saving.
			if (License.Common.IsExpired())
			{
				using (License.frmExpired dlg = new License.frmExpired())
				{
					if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
					{
                        //モードチェンジのチェックを通過した場合は、ステータス（トライアル？）なおしておく
						SetupRegistrationStatus();
					}
					else
					{
						System.Environment.Exit(0);
					}
				}
			}
			else if (License.Common.IsTrialMode())
			{//お試し版
				// Trial: shows the remaining-days string; a result other than OK is ignored and
				// the app keeps running.
				using (License.frmExpired dlg = new License.frmExpired())
				{
					string strRetRemainDLL = License.Common.GetRemainDayStr();
					dlg.SetRemainString(strRetRemainDLL);
					//10日通知の場合でもOKで抜ける（念のため）
					if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
					{
						SetupRegistrationStatus();
					}
				}
			}
            else 
            {
                // Neither expired nor trial: an Invalid update-check result ends the process at
                // once.
                if ( License.UpdateChecker.UpdateResult.Invalid == License.UpdateChecker.UpdateCheck(false)) {
                    System.Environment.Exit(0);
                }
            }
		}
		#endregion

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            DoSetting();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the help file next to the executable with no topic.
            if (e.Key == Key.F1)
            {
                string chmPath = System.IO.Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, "chm");
                System.Windows.Forms.Help.ShowHelp(null, chmPath);
            }
        }

        /// <summary>
        /// Cooperative mode shows the cooperative dock and collapses download, upload and sound
        /// controls; normal mode does the opposite.
        /// </summary>
        private void InitDisplayControl()
        {
            if (CooperativeManager.Target.Available)
            {
                DockCooperative.IsEnabled = true;
                DockCooperative.Visibility = Visibility.Visible;

                // IsEnabled set here on controls also bound to Available is replaced by those
                // bindings later in the constructor; Visibility is what keeps them hidden.
                BtnDownload.IsEnabled = false;
                BtnDownload.Visibility = Visibility.Collapsed;
                BtnSound.IsEnabled = false;
                BtnSound.Visibility = Visibility.Collapsed;
                BtnUpload.IsEnabled = false;
                BtnUpload.Visibility = Visibility.Collapsed;
                MenuDownload.IsEnabled = false;
                MenuDownload.Visibility = Visibility.Collapsed;
                MenuUpload.IsEnabled = false;
                MenuUpload.Visibility = Visibility.Collapsed;
                MenuShowSound.IsEnabled = false;
                MenuShowSound.Visibility = Visibility.Collapsed;
                SrtMenuTools.Visibility = Visibility.Collapsed;
            }
            else
            {
                DockCooperative.IsEnabled = false;
                DockCooperative.Visibility = Visibility.Collapsed;

                BtnDownload.IsEnabled = true;
                BtnDownload.Visibility = Visibility.Visible;
                BtnSound.IsEnabled = true;
                BtnSound.Visibility = Visibility.Visible;
                BtnUpload.IsEnabled = true;
                BtnUpload.Visibility = Visibility.Visible;
                MenuDownload.IsEnabled = true;
                MenuDownload.Visibility = Visibility.Visible;
                MenuUpload.IsEnabled = true;
                MenuUpload.Visibility = Visibility.Visible;
                MenuShowSound.IsEnabled = true;
                MenuShowSound.Visibility = Visibility.Visible;
                SrtMenuTools.Visibility = Visibility.Visible;
            }
        }

        #region --- 協調動作制御のEventHandler ---
        /// <summary>
        /// Each cooperative button forwards one request to CooperativeManager.Target; the polling
        /// tick decides which buttons are enabled.
        /// </summary>
        private void BtnCoCancel_Click(object sender, RoutedEventArgs e)
        {
            CooperativeManager.Target.SendCancel();
        }

        private void BtnCoImage_Click(object sender, RoutedEventArgs e)
        {
            CooperativeManager.Target.SendImage();
        }

        private void BtnCoBackgroundImage_Click(object sender, RoutedEventArgs e)
        {
            CooperativeManager.Target.SendBackgroundImage();
        }
        
        private void BtnCoMultiImage_Click(object sender, RoutedEventArgs e)
        {
            CooperativeManager.Target.SendMultiImage();
        }

        private void BtnCoMovie_Click(object sender, RoutedEventArgs e)
        {
            CooperativeManager.Target.SendMovie();
        }
        #endregion

		/// <summary>
		/// Each time a context menu opens, its download and upload items and the separator named
		/// SrtContextMenu are collapsed; this class never makes them visible again.
		/// </summary>
		private void Window_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
            FrameworkElement element = e.Source as FrameworkElement;
            ContextMenu menu = element.ContextMenu;
			if (menu == null)
			{
				return;
			}
			// Items are matched by Name, so only MenuItem and Separator entries with those exact
			// names are affected.
			foreach (Object o in menu.Items)
			{
				if (o is MenuItem)
				{
					MenuItem item = o as MenuItem;
                    if (item.Name == "ContextMenuDownload" || item.Name == "ContextMenuUpload")
					{
						item.Visibility = Visibility.Collapsed;
					}
				}
				else if (o is Separator)
				{
					Separator srt = o as Separator;
					if (srt.Name == "SrtContextMenu")
					{
						srt.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

        /// <summary>
        /// Clicking the placeholder label opens or closes the add-new drop-down it covers.
        /// </summary>
        private void LblAddNew_MouseDown(object sender, MouseButtonEventArgs e)
        {
			CmbAddNew.IsDropDownOpen = !CmbAddNew.IsDropDownOpen;
        }
    }
}

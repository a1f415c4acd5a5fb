/*
 * Keeps one lazily created, XML-persisted list of connections and runs the asynchronous steps that
 * bring one of them online. The static Connection property loads the instance from a file under
 * App.LocalUserAppDataPath, or creates both, then ensures an edit entry exists and rebuilds the
 * pairing and manual entries in AddNewActions. StartConnection either pairs by broadcasting the
 * password through Broadcaster and naming the endpoint that answers, or polls an existing
 * connection's URL on a worker thread until it answers "OK", times out, or AbortConnection cancels
 * it. Available is cleared when an attempt starts and set again on success, and callbacks run on
 * the owner window's dispatcher. Save writes the instance back over the same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using System.Net;
using System.Threading;
using System.Windows;
using System.ComponentModel;

namespace MelleVio.Classes
{
    /// <summary>
    /// Raises PropertyChanged for Available, VisibilityByAvailabble and Connections so bound views
    /// refresh.
    /// </summary>
    public class ConnectionManager : INotifyPropertyChanged
    {
        /// <summary>
        /// XmlFilePath joins this name to App.LocalUserAppDataPath.
        /// </summary>
        private const string fileName = "connection.xml";
        /// <summary>
        /// Filled only on the first read of the Connection property.
        /// </summary>
        private static ConnectionManager _Instance;

        private ObservableCollection<Connection> _Connections = new ObservableCollection<Connection>();
        private bool _Available;
        /// <summary>
        /// Built fresh on every load and marked XmlIgnore, so these entries are never saved.
        /// </summary>
        private List<Connection> _AddNewActions = new List<Connection>();
        /// <summary>
        /// Replaced at the start of each StartConnection; SendPinger captures the current one so a
        /// newer attempt can tell stale results apart.
        /// </summary>
        private CancellationTokenSource _AbortConnection = new CancellationTokenSource();
        private string _DefaultPassword = "";

        private ConnectionManager()
        {
        }

        public static ConnectionManager Connection
        {
            get
            {
                if (_Instance == null)
                {
                    // An existing file that cannot be deserialized, such as the empty file created
                    // below, falls back to an empty instance.
                    if (File.Exists(XmlFilePath))
                    {
                        try
                        {
                            XmlSerializer s = new XmlSerializer(typeof(ConnectionManager));
                            using (FileStream f = new FileStream(XmlFilePath, FileMode.Open))
                            {
                                _Instance = (ConnectionManager)s.Deserialize(f);
                            }
                        }
                        catch
                        {
                            _Instance = new ConnectionManager();
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(App.LocalUserAppDataPath))
                        {
                            Directory.CreateDirectory(App.LocalUserAppDataPath);
                        }
                        // Creates an empty file so that Save, which opens it with
                        // FileMode.Truncate and so needs it to exist, does not fail on first run.
                        File.Create(XmlFilePath).Dispose();
                        _Instance = new ConnectionManager();
                    }

                    // When the edit entry is added here it becomes the last item, and AddNew's
                    // insert at Count - 1 keeps it last; when one was loaded, only its display
                    // name is refreshed.
                    if (!_Instance.Connections.Where(x => x.IsEdit).Any())
                    {
                        _Instance.Connections.Add(new Connection(MelleVio.Classes.Connection.Kind.edit));
                    }
                    else
                    {
                        _Instance.Connections.Where(x => x.IsEdit).FirstOrDefault().Name = Properties.Resources.接続設定を開く;
                    }
                    _Instance.AddNewActions.Add(new Connection(MelleVio.Classes.Connection.Kind.pairing));
                    _Instance.AddNewActions.Add(new Connection(MelleVio.Classes.Connection.Kind.manual));

                    // Walks backwards so Remove does not shift items not yet visited; pairing and
                    // manual entries live only in AddNewActions.
                    for (int i = _Instance.Connections.Count - 1; i >= 0; i--)
                    {
                        Connection c = _Instance.Connections[i];
                        if (c.IsPairing || c.IsManual)
                        {
                            _Instance.Connections.Remove(c);
                        }
                    }
                }
                return _Instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            // Copies the handler first so an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public ObservableCollection<Connection> Connections
        {
            get { return _Connections; }
            set { _Connections = value; }
        }

        [XmlIgnore]
        public List<Connection> AddNewActions
        {
            get { return _AddNewActions; }
            set { _AddNewActions = value; }
        }

        [XmlIgnore]
        public bool Available
        {
            get { return _Available; }
            set
            {
                _Available = value;
                this.OnPropertyChanged("Available");
                // VisibilityByAvailabble derives from Available, so it is announced too; the
                // string must keep the property's spelling.
                this.OnPropertyChanged("VisibilityByAvailabble");
            }
        }
        /// <summary>
        /// Hidden rather than Collapsed, so the element keeps its layout space.
        /// </summary>
        public Visibility VisibilityByAvailabble
        {
            get
            {
                if (!Available)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        [XmlIgnore]
        public Connection CurrentConnection
        {
            // Returns the first selected entry, or null when none is selected.
            get { return this.Connections.Where(x => x.Selected).FirstOrDefault(); }
            set
            {
                // Clears every flag first so only value stays selected; a null value leaves
                // nothing selected.
                _Connections.ToList().ForEach(x => { x.Selected = false; });
                if (value != null)
                {
                    value.Selected = true;
                }
            }
        }

        private static string XmlFilePath
        {
            get { return Path.Combine(App.LocalUserAppDataPath, fileName); }
        }

        public string DefaultPassword
        {
            get
            {
                // Read-once value: after it is set to "abc", the first read returns "abc" and the
                // next returns "". Save's serializer reads it through this getter too.
                string p = _DefaultPassword;
                _DefaultPassword = "";
                return p;
            }
            set
            {
                _DefaultPassword = value;
            }
        }

        public void AbortConnection()
        {
            // A running SendPinger sees the cancelled token at its next check and reports
            // connectionFailedCallback(null).
            Broadcaster.AbortBroadcast();
            this._AbortConnection.Cancel();
        }

        /// <summary>
        /// Always returns true; the outcome arrives only through the callbacks. A connection that
        /// is neither pairing nor existing triggers no callback.
        /// </summary>
        public bool StartConnection(Connection connection, Window owner, Action<Connection> callback, Action<Connection> connectionFailedCallback, Action<Connection> pairingFailedCallback)
        {

            this.Available = false;
            // Any earlier SendPinger keeps its old token, so its results no longer match
            // _AbortConnection and are dropped.
            _AbortConnection = new CancellationTokenSource();

            if (connection.IsPairing)
            {
                if (connection.Password != "")
                {
                    Connection candidateConnection = new Connection();
                    candidateConnection.Password = connection.Password;
                    // The reply is marshalled to the owner's dispatcher because the dialog and the
                    // callbacks touch the UI; a null endpoint means pairing failed.
                    Broadcaster.SendUDP(candidateConnection.Password, (ep) =>
                    {
                        owner.Dispatcher.Invoke(() =>
                        {
                            if (ep == null)
                            {
                                pairingFailedCallback(candidateConnection);
                            }
                            else
                            {
                                // Connection here is the singleton property, so the candidate is
                                // inserted before the last entry before its URL and name are set.
                                Connection.AddNew(candidateConnection);
                                candidateConnection.Url = ep;
                                DlgConnectionName d = new DlgConnectionName();
                                d.Owner = owner;
                                d.ShowDialog();
                                if (d.DialogResult == true)
                                {
                                    candidateConnection.Name = d.TxtConnectionName.Text;
                                }
                                else
                                {
                                    // Appending DateTime.Now.Ticks gives each unnamed pairing a
                                    // distinct name.
                                    candidateConnection.Name = string.Format("{0}{1}", Properties.Resources.接続デバイス, DateTime.Now.Ticks);
                                }

                                this.Available = true;
                                callback(candidateConnection);
                            }
                        });
                    });
                }
                else
                {
                    // An empty password ends at once with a null result and no broadcast.
                    callback(null);
                }
            }
            else if (connection.IsExist)
            {
                SendPinger(owner, connection,callback,connectionFailedCallback);
            }

            return true;


        }

        private void SendPinger(Window owner, Connection connection, Action<Connection> callback, Action<Connection> connectionFailedCallback)
        {
            // 接続ごとに中断フラグを持ち、新しい接続が始まった後は古い接続の結果を伝えない
            CancellationTokenSource abort = _AbortConnection;
            Thread t = new Thread(() =>
            {
                // The timeout is in milliseconds; with 10000, each request waits up to 1000 ms and
                // tries are 500 ms apart.
                int timeout = Properties.Settings.Default.ConnectionTimeOut;
                DateTime start = DateTime.Now;
                int wait = 500;

                while (true)
                {
                    // Checked before each request so a cancel stops polling without another
                    // network call.
                    if (abort.IsCancellationRequested)
                    {
                        owner.Dispatcher.Invoke(() =>
                        {
                            if (abort == _AbortConnection)
                            {
                                connectionFailedCallback(null);
                            }
                        });
                        break;

                    }

                    try
                    {
                        var req = (HttpWebRequest)HttpWebRequest.Create(new Uri(String.Format("{0}/?action=pinger&password={1}", connection.Url, Uri.EscapeDataString(connection.Password))));
                        req.Timeout = timeout / 10;
                        using (var res = req.GetResponse())
                        using (var stream = res.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            // Only an exact "OK" body counts; any other body or an exception
                            // caught below leads to a retry after the sleep.
                            if (reader.ReadToEnd() == "OK")
                            {
                                owner.Dispatcher.Invoke(() =>
                                {
                                    // Cancelling its own token marks this attempt finished; the
                                    // result is reported only if no newer attempt has replaced the
                                    // token.
                                    abort.Cancel();
                                    if (abort == _AbortConnection)
                                    {
                                        this.Available = true;
                                        callback(connection);
                                    }
                                });
                                break;
                            }
                        }
                    }
                    catch { }

                    // Elapsed time is measured from the first try, so request time counts toward
                    // the timeout.
                    Thread.Sleep(wait);
                    TimeSpan tp = DateTime.Now - start;

                    if (abort.IsCancellationRequested)
                    {
                        owner.Dispatcher.Invoke(() =>
                        {
                            if (abort == _AbortConnection)
                            {
                                connectionFailedCallback(null);
                            }
                        });
                        break;

                    }
                    if (tp.TotalMilliseconds > timeout)
                    {
                        // Passes the connection itself, whereas the cancel paths pass null, so the
                        // caller can tell a timeout from an abort.
                        owner.Dispatcher.Invoke(() => { connectionFailedCallback(connection); });
                        break;
                    }


                }
            });
            t.Start();
        }

        public void AddNew(Connection targetConnection)
        {
            // On an empty list the index would be -1 and Insert would throw; the Connection getter
            // puts an edit entry in the list first.
            _Connections.Insert(_Connections.Count - 1, targetConnection);
            this.OnPropertyChanged("Connections");
        }
        public void RemoveConnection(Connection targetConnection)
        {
            // Does nothing when the item is not in the list.
            int i = _Connections.IndexOf(targetConnection);
            if (i >= 0)
            {
                if (_Connections.Contains(targetConnection))
                {
                    _Connections.Remove(targetConnection);
                    this.OnPropertyChanged("Connections");
                }
            }
        }

        public void Save()
        {
            XmlSerializer s = new XmlSerializer(typeof(ConnectionManager));
            // Truncate needs the file to exist; public read/write members without XmlIgnore, here
            // Connections and DefaultPassword, are written.
            using (FileStream f = new FileStream(XmlFilePath, FileMode.Truncate))
            {
                s.Serialize(f, this);
            }
            this.OnPropertyChanged("Connections");
        }
    }
}

/*
 * Sends the pass phrase as a single UTF-8 UDP broadcast on a background thread and waits for one
 * reply, which it passes to the callback as the URL. The latest client is kept in a static field
 * so that AbortBroadcast can close it. Closing the client makes the pending Receive throw, which
 * the worker treats like a timeout and reports as null. The broadcast address, port and receive
 * timeout come from the settings.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MelleVio.Classes
{
    /// <summary>
    /// 合言葉をUDPでブロードキャストし、合言葉が一致したデバイスからURLを受け取る
    /// </summary>
    public static class Broadcaster
    {
        /// <summary>
        /// Holds the client of the most recent SendUDP call, so AbortBroadcast can reach only that
        /// one.
        /// </summary>
        private static UdpClient _Client;

        /// <summary>
        /// バックグラウンドで合言葉を送り、応答のURLで callback を呼ぶ。
        /// タイムアウト、エラー、中断のときは null で呼ぶ（callback はバックグラウンドのスレッドで動く）
        /// </summary>
        public static void SendUDP(string password, Action<string> callback)
        {
            UdpClient client = new UdpClient();
            _Client = client;
            Thread t = new Thread(() =>
            {
                string url = null;
                try
                {
                    client.EnableBroadcast = true;
                    // ReceiveTimeout is in milliseconds; when it expires Receive throws and url
                    // stays null.
                    client.Client.ReceiveTimeout = Properties.Settings.Default.ConnectionTimeOut;
                    byte[] data = Encoding.UTF8.GetBytes(password);
                    IPEndPoint target = new IPEndPoint(IPAddress.Parse(Properties.Settings.Default.BroadcastAddress), Properties.Settings.Default.UdpPort);
                    client.Send(data, data.Length, target);
                    IPEndPoint sender = null;
                    // Takes the first datagram from any sender and decodes its whole payload as
                    // the URL.
                    url = Encoding.UTF8.GetString(client.Receive(ref sender));
                }
                catch
                {
                    // タイムアウト・送受信エラー・中断（AbortBroadcast でソケットが閉じられた）は応答なしとする
                }
                finally
                {
                    client.Close();
                }
                // Runs on the worker thread after the socket is closed, so a callback that touches
                // the UI must marshal back itself.
                callback(url);
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// 待ち受け中のブロードキャストを中断する
        /// </summary>
        public static void AbortBroadcast()
        {
            if (_Client != null)
            {
                _Client.Close();
            }
        }
    }
}

/*
 * Tests pairing over loopback, with the test itself playing the device. The constructor saves the
 * shared default settings and points the broadcast address and UDP port at a local socket. It also
 * shortens the connection timeout to 300 ms, and Dispose closes the socket and restores all three
 * values. Each test starts a one-shot device thread, then calls Pair, which blocks until
 * Broadcaster's callback delivers a URL or null.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MelleVio.Classes;
using Xunit;

namespace MelleVio.Tests
{
    /// <summary>
    /// 合言葉の送信と応答。テストがループバック上でデバイス側を演じる
    /// </summary>
    public class BroadcasterTests : IDisposable
    {
        private readonly Properties.Settings _Settings = Properties.Settings.Default;
        private readonly string _Address;
        private readonly int _Port;
        private readonly int _TimeOut;
        /// <summary>
        /// Port 0 lets the OS choose a free loopback port, which the constructor copies into
        /// UdpPort so the broadcast reaches this socket.
        /// </summary>
        private readonly UdpClient _Device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public BroadcasterTests()
        {
            _Address = _Settings.BroadcastAddress;
            _Port = _Settings.UdpPort;
            _TimeOut = _Settings.ConnectionTimeOut;
            _Settings.BroadcastAddress = "127.0.0.1";
            _Settings.UdpPort = ((IPEndPoint)_Device.Client.LocalEndPoint).Port;
            // 300 ms keeps the no-answer test short; NoAnswerGivesNullAfterTimeOut relies on this
            // value.
            _Settings.ConnectionTimeOut = 300;
        }

        public void Dispose()
        {
            _Device.Close();
            _Settings.BroadcastAddress = _Address;
            _Settings.UdpPort = _Port;
            _Settings.ConnectionTimeOut = _TimeOut;
        }

        // 合言葉 devicePassword のデバイスとして1回だけ受け、一致すればURLを返す
        private void StartDevice(string devicePassword)
        {
            // Runs on its own thread because Receive blocks; it handles exactly one datagram and
            // replies to the sender's endpoint only on an exact UTF-8 match.
            new Thread(() =>
            {
                IPEndPoint sender = null;
                if (Encoding.UTF8.GetString(_Device.Receive(ref sender)) == devicePassword)
                {
                    byte[] url = Encoding.UTF8.GetBytes("http://127.0.0.1:8080");
                    _Device.Send(url, url.Length, sender);
                }
            }).Start();
        }

        private string Pair(string password)
        {
            string result = "未応答";
            ManualResetEvent done = new ManualResetEvent(false);
            Broadcaster.SendUDP(password, url =>
            {
                result = url;
                done.Set();
            });
            // The 5-second limit is far above the 300 ms timeout, so a callback that never fires
            // fails the test instead of hanging it.
            Assert.True(done.WaitOne(5000));
            return result;
        }

        [Fact]
        public void DeviceWithThePassPhraseAnswersItsUrl()
        {
            StartDevice("合言葉");
            Assert.Equal("http://127.0.0.1:8080", Pair("合言葉"));
        }

        [Fact]
        public void NoAnswerGivesNullAfterTimeOut()
        {
            StartDevice("別の合言葉");
            Stopwatch watch = Stopwatch.StartNew();
            Assert.Null(Pair("合言葉"));
            // Proves the null arrived after waiting rather than at once, with a margin below the
            // configured 300 ms.
            Assert.True(watch.ElapsedMilliseconds >= 250);
        }
    }
}

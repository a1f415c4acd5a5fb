/*
 * Tests trial-period and update-check logic against the registry. The constructor records registry
 * keys that do not exist yet, and Dispose deletes them after closing any HTTP listeners that Serve
 * started. Those keys are the all-user key and an Installer feature key for each GUID from
 * PerMachine's non-public GuidList. Tests write PerMachine values, then check Common's trial and
 * expiry answers and UpdateChecker's result against a one-shot local HTTP server. A key that
 * exists before the test makes the constructor throw, so cleanup never deletes data the test did
 * not create.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MelleVio.License;
using Microsoft.Win32;
using Xunit;
using PerMachine = MelleVio.License.Settings.PerMachine;

namespace MelleVio.Tests
{
    /// <summary>
    /// お試し期間の判定（Monoのレジストリ上）。試験で作ったキーは失敗しても消す。
    /// </summary>
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// Relative to HKEY_USERS; SetAllUserPrevID writes a second PrevID copy here.
        /// </summary>
        private const string kAllUserKey = @".DEFAULT\Software\MelvoFen\MelleVio";
        private readonly List<Tuple<RegistryKey, string>> _Made = new List<Tuple<RegistryKey, string>>();
        private readonly List<HttpListener> _Servers = new List<HttpListener>();

        public LicenseTests()
        {
            MarkMissing(Registry.Users, kAllUserKey);
            // GuidList is a private static method, so it is invoked by reflection with no instance
            // and no arguments.
            List<Guid> guids = (List<Guid>)typeof(PerMachine)
                .GetMethod("GuidList", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            foreach (Guid id in guids)
                MarkMissing(Registry.CurrentUser, @"Software\Microsoft\Installer\Features\" + id.ToString("N"));
        }

        /// <summary>
        /// pathのうち、まだない一番上のキーを後で消すものとして覚える
        /// </summary>
        private void MarkMissing(RegistryKey root, string path)
        {
            string[] parts = path.Split('\\');
            // Walks prefixes from the shortest, e.g. ".DEFAULT", then ".DEFAULT\Software", and so
            // on; the first missing level is recorded, and deleting its tree removes everything
            // the test creates beneath it.
            for (int i = 1; i <= parts.Length; i++)
            {
                string sub = string.Join("\\", parts, 0, i);
                using (RegistryKey key = root.OpenSubKey(sub))
                {
                    if (key == null)
                    {
                        _Made.Add(Tuple.Create(root, sub));
                        return;
                    }
                }
            }
            throw new InvalidOperationException("試験の前からあるキーです: " + path);
        }

        public void Dispose()
        {
            foreach (HttpListener server in _Servers)
                server.Close();
            foreach (Tuple<RegistryKey, string> made in _Made)
                made.Item1.DeleteSubKeyTree(made.Item2, false);
        }

        [Fact]
        public void FreshInstallRecordsTrialStartWithFullPeriod()
        {
            long before = DateTime.Now.Ticks;
            Assert.True(Common.IsTrialMode());
            Assert.False(Common.IsExpired());

            // 最初の確認で開始を記録し、次の確認でもそのまま
            string start = PerMachine.PrevID;
            // PrevID holds the trial start as DateTime ticks; the range proves it was written
            // during this check.
            Assert.InRange(long.Parse(start), before, DateTime.Now.Ticks);
            Assert.Equal("残り30日", Common.GetRemainDayStr());
            // A second read must return the same ticks, so the start is recorded once, not
            // refreshed.
            Assert.Equal(start, PerMachine.PrevID);
        }

        [Fact]
        public void RegisteredNumberIsNeitherTrialNorExpired()
        {
            // A start 31 days back would be expired in trial, so a registration number must
            // override the expiry.
            PerMachine.PrevID = DateTime.Now.AddDays(-31).Ticks.ToString();
            PerMachine.RegistrationNo = "TEST-0001";
            Assert.False(Common.IsTrialMode());
            Assert.False(Common.IsExpired());
        }

        [Fact]
        public void UpdateCheckConfirmsOnlyTheServersAnswer()
        {
            PerMachine.RegistrationNo = "TEST-0001";

            // 認めない応答
            StringBuilder query = Serve("INVALID");
            Assert.Equal(UpdateChecker.UpdateResult.Invalid, UpdateChecker.UpdateCheck(false));
            // The server thread appends the query before writing its reply, so it is filled by the
            // time UpdateCheck returns.
            Assert.Contains("regno=TEST-0001", query.ToString());

            // 何も待ち受けていない
            PerMachine.UpdateURL = "http://127.0.0.1:" + FreePort() + "/";
            Assert.Equal(UpdateChecker.UpdateResult.Error, UpdateChecker.UpdateCheck(false));

            // 新しい版
            Serve("99.0.0.0000");
            Assert.Equal(UpdateChecker.UpdateResult.NewVersion, UpdateChecker.UpdateCheck(false));
            Assert.Equal("99.0.0.0000", PerMachine.LastFoundUpdate);
        }

        private static int FreePort()
        {
            // Port 0 gets a free port from the OS; stopping the listener releases it for the
            // caller.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// UpdateURLを空きポートのサーバにし、1回だけanswerを返す。戻り値は受けた要求のクエリ（応答後に埋まる）。
        /// 応答中に閉じるとMonoでは応答が崩れるため、サーバは試験の後で閉じる
        /// </summary>
        private StringBuilder Serve(string answer)
        {
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            _Servers.Add(listener);
            PerMachine.UpdateURL = prefix;

            StringBuilder query = new StringBuilder();
            // Answers exactly one request; a second request to this listener gets no reply.
            new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                query.Append(context.Request.Url.Query);
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }).Start();
            return query;
        }

        [Theory]
        [InlineData(-31)]
        [InlineData(1)]
        public void OldOrFutureTrialStartIsExpired(int days)
        {
            // 期間より前の開始も、時計を戻したときの未来の開始も期限切れ
            PerMachine.PrevID = DateTime.Now.AddDays(days).Ticks.ToString();
            // Both a start 31 days ago and one a day ahead must count as expired.
            Assert.True(Common.IsExpired());
        }

        [Fact]
        public void PrevIDKeepsSmallerCopy()
        {
            PerMachine.PrevID = "2000";
            SetAllUserPrevID("1000");
            Assert.Equal("1000", PerMachine.PrevID);
            SetAllUserPrevID("3000");
            // Expects 1000 rather than 2000, so the earlier read must have kept the smaller value
            // even though the all-user copy is now 3000.
            Assert.Equal("1000", PerMachine.PrevID);
        }

        private static void SetAllUserPrevID(string value)
        {
            // Opens the key writable; this relies on the earlier PrevID write having created the
            // all-user key, since OpenSubKey returns null for a missing key.
            using (RegistryKey key = Registry.Users.OpenSubKey(kAllUserKey, true))
                key.SetValue("PrevID", value);
        }
    }
}

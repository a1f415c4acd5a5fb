using System;
using System.Collections.Generic;
using System.Reflection;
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
        private const string kAllUserKey = @".DEFAULT\Software\MelvoFen\MelleVio";
        private readonly List<Tuple<RegistryKey, string>> _Made = new List<Tuple<RegistryKey, string>>();

        public LicenseTests()
        {
            MarkMissing(Registry.Users, kAllUserKey);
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
            foreach (Tuple<RegistryKey, string> made in _Made)
                made.Item1.DeleteSubKeyTree(made.Item2, false);
        }

        [Fact]
        public void FreshInstallIsTrialWithFullPeriod()
        {
            Assert.True(Common.IsTrialMode());
            Assert.False(Common.IsExpired());
            Assert.Equal("残り30日", Common.GetRemainDayStr());
        }

        [Theory]
        [InlineData(-31)]
        [InlineData(1)]
        public void OldOrFutureTrialStartIsExpired(int days)
        {
            // 期間より前の開始も、時計を戻したときの未来の開始も期限切れ
            PerMachine.PrevID = DateTime.Now.AddDays(days).Ticks.ToString();
            Assert.True(Common.IsExpired());
        }

        [Fact]
        public void PrevIDKeepsSmallerCopy()
        {
            PerMachine.PrevID = "2000";
            SetAllUserPrevID("1000");
            Assert.Equal("1000", PerMachine.PrevID);
            SetAllUserPrevID("3000");
            Assert.Equal("1000", PerMachine.PrevID);
        }

        private static void SetAllUserPrevID(string value)
        {
            using (RegistryKey key = Registry.Users.OpenSubKey(kAllUserKey, true))
                key.SetValue("PrevID", value);
        }
    }
}

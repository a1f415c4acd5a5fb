/*
 * Keeps license and update settings in the Windows registry in two places. The first is a key
 * under Registry.CurrentUser. There, UserName, RegistrationNo and PrevID are each copied as
 * hex-encoded UTF-8 into several subkeys named by fixed GUIDs. The second is a key under
 * Registry.Users, which holds every setting. NewKey opens both roots and turns any failure into a
 * null key. The getters for the three copied values read both stores, pick one result and write it
 * back through their setters when the stores disagree, so a read can also update the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace MelleVio.License
{
    public static class Settings
    {
        /// <summary>
        /// Returns the two registry roots that PerMachine uses. Callers own the returned key and
        /// must dispose it. They must also check for null, because Common.IgnoreError leaves ret
        /// null when the open or create fails.
        /// </summary>
        private class NewKey
        {
            const string kPerMachineClassKey32 = @"Software\Microsoft\Installer\Features";
            const string kPerMachineClassKey64 = @"Software\Microsoft\Installer\Features";
            const string kAllUserKey = @".DEFAULT\Software\MelvoFen\MelleVio";

            internal static RegistryKey ClassKeyForWrite()
            {
                RegistryKey ret = null;
                Common.IgnoreError(() =>
                    {
                        // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so this
                        // picks the path by process bitness.
                        string kkk = IntPtr.Size == 4 ? kPerMachineClassKey32 : kPerMachineClassKey64;
                        // CreateSubKey opens the path for writing and creates it when absent; the
                        // key sits under HKEY_CURRENT_USER.
                        ret = Registry.CurrentUser.CreateSubKey(kkk);
                    });
                return ret;
            }

            internal static RegistryKey ClassKey()
            {
                RegistryKey ret = null;
                Common.IgnoreError(() =>
                    {
                        string kkk = IntPtr.Size == 4 ? kPerMachineClassKey32 : kPerMachineClassKey64;
                        // The read-only open returns null when the path is absent, and the forest
                        // readers treat that as nothing stored.
                        ret = Registry.CurrentUser.OpenSubKey(kkk, false);
                    });
                return ret;
            }

            public static Microsoft.Win32.RegistryKey AllUserKeyForWrite()
            {
                RegistryKey ret = null;
                Common.IgnoreError(() =>
                    {
                        string kkk = kAllUserKey;
                        // Registry.Users is HKEY_USERS, so this path is under the .DEFAULT
                        // profile, not the calling user's own hive; if creating it fails, the
                        // method returns null.
                        ret = Microsoft.Win32.Registry.Users.CreateSubKey(kkk);
                    });
                return ret;
            }

            public static Microsoft.Win32.RegistryKey AllUserKey()
            {
                RegistryKey ret = null;
                Common.IgnoreError(() =>
                    {
                        string kkk = kAllUserKey;
                        // Opened read-only; the getters fall back to their defaults when this
                        // returns null.
                        ret = Microsoft.Win32.Registry.Users.OpenSubKey(kkk, false);
                    });
                return ret;
            }
        }

        public class PerMachine
        {
            /// <summary>
            /// Value names used directly in the Registry.Users key. Only UserName, RegistrationNo
            /// and PrevID also have subkey names in sKeyMap.
            /// </summary>
            protected class ValueName
            {
                public const string UserName = "UserName";
                public const string RegistrationNo = "RegistrationNo";
                public const string PurchaseURL = "PurchaseURL";
                public const string RegisterURL = "RegisterURL";
                public const string ProductURL = "ProductURL";
                public const string UpdateURL = "UpdateURL";
                public const string PrevID = "PrevID";
                public const string LastFoundUpdate = "LastFoundUpdate";
                public const string LastUpdateCheck = "LastUpdateCheck";
            }

            private static List<Guid> sGuidList = null;

            /// <summary>
            /// Built on first call and then reused. Each GUID names one candidate subkey that may
            /// hold a copy of a value. The order matters when reading, because GetStringFromForest
            /// keeps the copy from the last matching GUID.
            /// </summary>
            private static List<Guid> GuidList()
            {
                if (sGuidList == null)
                {
                    sGuidList = new List<Guid>(new Guid[]{
                    new Guid("E0DFB101-FB1A-4CA8-AD98-892E968C48D8"),
                    new Guid("BCBA8EFE-EFB8-49F1-8B3E-AE20664F138A"),
                    new Guid("8F568B92-92CC-4050-9BE6-AD3B95DEB8C8"),
                    new Guid("4161796F-838A-48FF-BBDE-99282ABD6A53"),
                    new Guid("AE480279-1A99-466A-80F9-F4C96216CFA2"),
                    new Guid("40021D4F-ADAC-47F7-8E97-114B53A8EDBB"),
                    new Guid("1882D2FE-9F7A-41CE-9F31-6E974FDBDEBC")});
                }
                return sGuidList;
            }

            /// <summary>
            /// Maps a value name to the fixed last part of its subkey path; filled by
            /// MakeForestKeyName on first use.
            /// </summary>
            private static Dictionary<string, string> sKeyMap = new Dictionary<string, string>();

            /// <summary>
            /// Builds a path relative to the class key. The "N" format writes the GUID as 32
            /// lowercase hex digits without hyphens, giving
            /// "e0dfb101fb1a4ca8ad98892e968c48d8\Paramaters\" plus the mapped name. Only the three
            /// names put into sKeyMap are accepted; any other name makes the indexer throw
            /// KeyNotFoundException.
            /// </summary>
            static string MakeForestKeyName(Guid inGuid, string inName)
            {
                if (sKeyMap.Count == 0)
                {
                    sKeyMap.Add(ValueName.UserName, "C10858300F054CB3B700D4B0F40E8435");
                    sKeyMap.Add(ValueName.RegistrationNo, "7E0AB48D083E4718A1B01D8D3BD55DC9");
                    sKeyMap.Add(ValueName.PrevID, "AD5D9F650AEF439E8031F4E6EE2EC635");
                }

                return inGuid.ToString("N") + @"\Paramaters\" + sKeyMap[inName];
            }

            /// <summary>
            /// Turns each UTF-8 byte into two uppercase hex digits, so the output is twice the byte
            /// count. For example, "Ab" gives the bytes 0x41 0x62 and becomes "4162".
            /// </summary>
            private static string EncodeForestValue(string inValue)
            {
                byte[] sss = Encoding.UTF8.GetBytes(inValue);
                string ret = string.Join("", Array.ConvertAll(sss, X => X.ToString("X2")));
                return ret;
            }

            /// <summary>
            /// Reverses EncodeForestValue, so "4162" gives the bytes 0x41 0x62 and then "Ab".
            /// </summary>
            private static string DecodeForestValue(string inValue)
            {
                string ret = "";
                // ret is assigned only after every pair parses. A non-hex pair, or an odd length
                // where Substring runs past the end, throws inside IgnoreError, and the method
                // returns "".
                Common.IgnoreError(() =>
                    {
                        byte[] bytes = new byte[inValue.Length / 2];

                        for (int i = 0; i < inValue.Length; i += 2)
                            bytes[i / 2] = byte.Parse(inValue.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);

                        ret = Encoding.UTF8.GetString(bytes);
                    });
                return ret;
            }

            /// <summary>
            /// Returns the paths of the candidate subkeys for inName that exist right now. The list
            /// is empty when the class key can't be opened.
            /// </summary>
            private static List<string> GetForestKeyNameList(string inName)
            {
                List<string> ret = new List<string>();

                using (RegistryKey classKey = NewKey.ClassKey())
                {
                    if (classKey != null)
                    {
                        List<Guid> gl = GuidList();
                        foreach (Guid keyId in gl)
                            Common.IgnoreError(() =>
                                {
                                    string keyName = MakeForestKeyName(keyId, inName);
                                    using (RegistryKey registKey = classKey.OpenSubKey(keyName))
                                    {
                                        if (registKey != null)
                                            ret.Add(keyName);
                                    }
                                });
                    }
                }

                return ret;
            }

            /// <summary>
            /// Returns null only when no copy exists, and the callers turn that into "" with ??.
            /// Otherwise it returns a decoded string.
            /// </summary>
            private static object GetStringFromForest(string inName)
            {
                object ret = null;

                List<string> list = GetForestKeyNameList(inName);
                using (RegistryKey classKey = NewKey.ClassKey())
                {
                    if (classKey != null)
                    {
                        // Every existing copy is read and each overwrites ret, so when copies
                        // differ the one later in GuidList wins.
                        foreach (string keyName in list)
                            using (RegistryKey registKey = classKey.OpenSubKey(keyName))
                            {
                                if (registKey != null)
                                {
                                    // A copy without a "name" value yields "", which decodes to
                                    // "".
                                    object val = registKey.GetValue("name", "");
                                    object type = registKey.GetValue("type", 0);

                                    ret = val;
                                }
                            }
                    }
                }
                // Decoding happens once, on the chosen copy.
                if (ret != null)
                    ret = DecodeForestValue(ret.ToString());

                return ret;
            }

            /// <summary>
            /// Writes the value to every copy that already exists. It also adds randomly chosen new
            /// copies until at least Math.Min(3, 7) = 3 paths are in the list.
            /// </summary>
            private static void SetStringToForest(string inName, object inValue)
            {
                List<string> list = GetForestKeyNameList(inName);

                List<Guid> kkkk = GuidList();
                Random rand = new Random();

                int _num = Math.Min(3, kkkk.Count);

                // The loop ends because seven distinct candidates are more than three, and
                // Contains keeps the paths distinct. For example, if one copy exists, two other
                // GUIDs are drawn at random and repeated draws are skipped.
                while (list.Count < _num)
                {
                    int ss = rand.Next(kkkk.Count);
                    string _tt = MakeForestKeyName(kkkk[ss], inName);
                    if (!list.Contains(_tt))
                        list.Add(_tt);
                }

                // inValue.ToString() requires a non-null value; a null throws before anything is
                // written.
                string str = EncodeForestValue(inValue.ToString());

                using (RegistryKey classKey = NewKey.ClassKeyForWrite())
                {
                    if (classKey != null)
                    {
                        foreach (string keyName in list)
                        {
                            using (RegistryKey registKey = classKey.CreateSubKey(keyName))
                            {
                                if (registKey != null)
                                {
                                    registKey.SetValue("name", str);
                                    // Each copy is stamped with the current local time from
                                    // ToFileTime next to its encoded value.
                                    registKey.SetValue("type", System.DateTime.Now.ToFileTime());
                                }
                            }
                        }
                    }
                }
            }

            public static string UserName
            {
                get
                {
                    string vn = ValueName.UserName;

                    // Reads the forest copy first; a missing copy becomes "".
                    string statValue = (GetStringFromForest(vn) ?? "").ToString();

                    string regValue = "";
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            regValue = Common.ReadStringDef(classKey, vn, regValue);
                    }

                    {
                        // A nonempty forest value is preferred. Otherwise the Registry.Users value
                        // is used, which may itself be "".
                        string valueThatIWantToRead = string.IsNullOrEmpty(statValue) == false ? statValue : regValue; ;
                        // Both sides default to "", so the value is written back only when the
                        // stores disagree. For example, forest "" and Users "abc" returns "abc"
                        // and also copies "abc" into the forest. If both are empty, nothing is
                        // written.
                        if (statValue != regValue)
                            UserName = valueThatIWantToRead;
                        return valueThatIWantToRead;
                    }
                }
                set
                {
                    // Writes the forest first and then the Registry.Users key. If that key can't
                    // be opened, only the forest is updated, and the next get sees the mismatch
                    // and writes again.
                    SetStringToForest(ValueName.UserName, value);
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.UserName, value);
                }
            }

            /// <summary>
            /// Works exactly like UserName: it prefers a nonempty forest value and writes the
            /// result to both stores when they differ.
            /// </summary>
            public static string RegistrationNo
            {
                get
                {
                    string vn = ValueName.RegistrationNo;

                    string statValue = (GetStringFromForest(vn) ?? "").ToString();

                    string regValue = "";
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            regValue = Common.ReadStringDef(classKey, vn, regValue);
                    }

                    {
                        // For example, forest "X1" and Users "" returns "X1" and copies it into
                        // the Registry.Users key.
                        string valueThatIWantToRead = string.IsNullOrEmpty(statValue) == false ? statValue : regValue; ;
                        if (statValue != regValue)
                            RegistrationNo = valueThatIWantToRead;
                        return valueThatIWantToRead;
                    }
                }
                set
                {
                    SetStringToForest(ValueName.RegistrationNo, value);
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.RegistrationNo, value);
                }
            }

            /// <summary>
            /// Reconciles the two stores like UserName, but the choice is numeric when both sides
            /// are numbers.
            /// </summary>
            public static string PrevID
            {
                get
                {
                    string vn = ValueName.PrevID;

                    string statValue = (GetStringFromForest(vn) ?? "").ToString();

                    string regValue = "";
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            regValue = Common.ReadStringDef(classKey, vn, regValue);
                    }

                    {
                        string valueThatIWantToRead = string.IsNullOrEmpty(statValue) == false ? statValue : regValue; ;

                        if (statValue != regValue)
                        {
                            long statValueNum, regValueNum;
                            // The numeric choice applies only when both strings parse as long.
                            // With forest "120" and Users "80", the result is "80" and is written
                            // to both stores. If either side fails to parse, an empty side
                            // included, the forest-first choice stands, so forest "" and Users
                            // "80" gives "80".
                            if (long.TryParse(statValue, out statValueNum) && long.TryParse(regValue, out regValueNum))
                            {
                                // 数字の小さい方を使うのです
                                valueThatIWantToRead = statValueNum < regValueNum ? statValue : regValue;
                            }
                            PrevID = valueThatIWantToRead;
                        }
                        return valueThatIWantToRead;
                    }
                }
                set
                {
                    // The setter writes both stores, so the reconciled value replaces every
                    // existing forest copy.
                    SetStringToForest(ValueName.PrevID, value);
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.PrevID, value);
                }
            }

            /// <summary>
            /// Stored only in the Registry.Users key and never copied. Reads pass "" as the
            /// fallback to ReadStringDef, and writes do nothing when the key can't be opened.
            /// </summary>
            public static string RegisterURL
            {
                get
                {
                    string val = "";
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            val = Common.ReadStringDef(classKey, ValueName.RegisterURL, val);
                    }
                    return val;
                }
                set
                {
                    // The write is skipped silently when AllUserKeyForWrite returns null.
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.RegisterURL, value);
                }
            }

            /// <summary>
            /// Uses the same single-store pattern as RegisterURL, under its own value name.
            /// </summary>
            public static string PurchaseURL
            {
                get
                {
                    string val = "";
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            val = Common.ReadStringDef(classKey, ValueName.PurchaseURL, val);
                    }
                    return val;
                }
                set
                {
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.PurchaseURL, value);
                }
            }

            /// <summary>
            /// Uses the same single-store pattern as RegisterURL.
            /// </summary>
            public static string ProductURL
            {
                get
                {
                    string val = "";
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            val = Common.ReadStringDef(classKey, ValueName.ProductURL, val);
                    }
                    return val;
                }
                set
                {
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.ProductURL, value);
                }
            }

            /// <summary>
            /// Uses the same single-store pattern as RegisterURL.
            /// </summary>
            public static string UpdateURL
            {
                get
                {
                    string val = "";
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            val = Common.ReadStringDef(classKey, ValueName.UpdateURL, val);
                    }
                    return val;
                }
                set
                {
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.UpdateURL, value);
                }
            }

            /// <summary>
            /// Kept as a plain string in the Registry.Users key. "" means the key could not be
            /// opened or no value was given by ReadStringDef.
            /// </summary>
            public static string LastFoundUpdate
            {
                get
                {
                    string val = "";
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            val = Common.ReadStringDef(classKey, ValueName.LastFoundUpdate, val);
                    }
                    return val;
                }
                set
                {
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.LastFoundUpdate, value);
                }
            }

            /// <summary>
            /// Returns DateTime.MinValue when the Registry.Users key can't be opened. MinValue is
            /// also the fallback passed to ReadDateTimeDef.
            /// </summary>
            public static System.DateTime LastUpdateCheck
            {
                get
                {
                    System.DateTime val = DateTime.MinValue;
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKey())
                    {
                        if (classKey != null)
                            val = Common.ReadDateTimeDef(classKey, ValueName.LastUpdateCheck, DateTime.MinValue);
                    }
                    return val;
                }
                set
                {
                    // The DateTime is passed to SetValue as an object, so SetValue's type
                    // inference sets how it is stored. That stored form must be one that
                    // ReadDateTimeDef can read back.
                    using (Microsoft.Win32.RegistryKey classKey = NewKey.AllUserKeyForWrite())
                        if (classKey != null)
                            classKey.SetValue(ValueName.LastUpdateCheck, value);
                }
            }
        }
    }
}

/*
 * Tests EngineModel's mail-client checks against the registry: CheckMailSoftware is expected to
 * follow HKLM's Clients\Mail key and its default value, and GetDefaultMailClientName HKCU's
 * default value, with a resource string when that value is absent. Each test first snapshots the
 * key in a KeyState, changes the key, and restores it in a finally block, so the machine's
 * registry ends as it began even when an assertion fails. KeyState keeps either the old values or,
 * when the key was absent, the highest missing key of its path to delete again.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrofen.GoldenGate.Share.Email;
using Microsoft.Win32;
using Xunit;

namespace Email.Tests
{
    /// <summary>
    /// The default mail client checks behind the MAPI service; the registry is put back as it was.
    /// </summary>
    public class MailClientTests
    {
        // Spelt as EngineModel spells it: under Mono a key opened under another spelling keeps its
        // own copy of the values.
        private const string MailKey = "SOFTWARE\\Clients\\Mail\\";

        /// <summary>
        /// xUnit builds a new instance for each test, but CreateInstance runs only while
        /// GetInstance is null, so all tests share one engine.
        /// </summary>
        public MailClientTests()
        {
            if (EngineModel.GetInstance() == null)
            {
                EngineModel.CreateInstance();
            }
        }

        [Fact]
        public void MailSoftwareNeedsTheKeyAndItsDefaultValue()
        {
            KeyState saved = new KeyState(Registry.LocalMachine, MailKey);
            try
            {
                // With no key at all the check is expected to fail; when the key already existed
                // this case cannot be shown without deleting it, so it is skipped.
                if (saved.Values == null)
                {
                    Assert.False(EngineModel.GetInstance().CheckMailSoftware());
                }

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MailKey))
                {
                    // The false argument keeps DeleteValue from throwing when there is no default
                    // value; with only "Other" present the check must still fail, so a value other
                    // than the default does not count.
                    key.DeleteValue(string.Empty, false);
                    key.SetValue("Other", "value");
                }

                Assert.False(EngineModel.GetInstance().CheckMailSoftware());

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MailKey))
                {
                    key.SetValue(string.Empty, "Some Mail");
                }

                Assert.True(EngineModel.GetInstance().CheckMailSoftware());
            }
            finally
            {
                saved.Restore();
            }
        }

        [Fact]
        public void DefaultMailClientNameFallsBackToTheGenericName()
        {
            // This test works on HKCU, so it snapshots that hive rather than HKLM.
            KeyState saved = new KeyState(Registry.CurrentUser, MailKey);
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MailKey))
                {
                    key.SetValue(string.Empty, "Some Mail");
                }

                Assert.Equal("Some Mail", EngineModel.GetInstance().GetDefaultMailClientName());

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MailKey))
                {
                    // No false argument here: the default value was just set, so it exists.
                    key.DeleteValue(string.Empty);
                }

                // Without a default value the name is expected to fall back to the
                // "DefaultMailClient" resource string.
                Assert.Equal(ResourceLoader.LoadString("DefaultMailClient"), EngineModel.GetInstance().GetDefaultMailClientName());
            }
            finally
            {
                saved.Restore();
            }
        }

        /// <summary>
        /// The values of a key as they were, or null when it did not exist.
        /// </summary>
        private sealed class KeyState
        {
            private readonly RegistryKey hive;
            private readonly string path;

            /// <summary>
            /// The highest key of the path that did not exist, removed again on Restore.
            /// </summary>
            private readonly string created;

            public KeyState(RegistryKey hive, string path)
            {
                this.hive = hive;
                this.path = path;
                using (RegistryKey key = hive.OpenSubKey(path))
                {
                    // GetValueNames includes the empty name when the default value is set, so the
                    // default is saved too; null marks a key that did not exist, and Restore
                    // checks for it.
                    Values = key == null ? null : key.GetValueNames().ToDictionary(name => name, name => key.GetValue(name));
                }

                // Walks up while the parent is missing: for "SOFTWARE\\Clients\\Mail\\", trimmed
                // to "SOFTWARE\\Clients\\Mail", an existing SOFTWARE\Clients leaves the whole
                // path; if only SOFTWARE exists, created becomes "SOFTWARE\\Clients". The cut > 0
                // test stops before the top segment.
                created = path.TrimEnd('\\');
                int cut;
                while ((cut = created.LastIndexOf('\\')) > 0 && !Exists(created.Substring(0, cut)))
                {
                    created = created.Substring(0, cut);
                }
            }

            public Dictionary<string, object> Values { get; private set; }

            public void Restore()
            {
                if (Values == null)
                {
                    // Deletes the whole branch the test created; false keeps a missing key from
                    // throwing.
                    hive.DeleteSubKeyTree(created, false);
                    return;
                }

                using (RegistryKey key = hive.CreateSubKey(path))
                {
                    // GetValueNames returns an array, so deleting values inside this loop is
                    // allowed; it removes only the values that the test added.
                    foreach (string name in key.GetValueNames().Where(name => !Values.ContainsKey(name)))
                    {
                        key.DeleteValue(name);
                    }

                    // Puts back every saved value, replacing any the test changed.
                    foreach (KeyValuePair<string, object> value in Values)
                    {
                        key.SetValue(value.Key, value.Value);
                    }
                }
            }

            private bool Exists(string keyPath)
            {
                using (RegistryKey key = hive.OpenSubKey(keyPath))
                {
                    return key != null;
                }
            }
        }
    }
}

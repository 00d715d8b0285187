/*
 * Tests EngineModel's CreateRegistry, WriteRegistry and ReadRegistry on one key under
 * HKCU\Software, which the constructor deletes before each test so that each starts empty. Test
 * parallelization is turned off for the assembly because every test class shares the registry and
 * the one engine. The tests expect a round trip to give back what was written, stored values to be
 * kept by Create, only existing names to be changed by Write, values not to be stored as plain
 * text, and a null dictionary to fail.
 */
using System.Collections.Generic;
using Cyrofen.GoldenGate.Share.Email;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Email.Tests
{
    /// <summary>
    /// The Remember settings, stored through EngineModel as SettingViewModel stores them.
    /// </summary>
    public class SettingsRegistryTests
    {
        /// <summary>
        /// The engine is given this path without "Software\\", while the test opens "Software\\" +
        /// Root, so the engine is expected to place it under HKCU\Software.
        /// </summary>
        private const string Root = "CYROFEN\\Common\\Email";

        private readonly EngineModel engine;

        public SettingsRegistryTests()
        {
            // Under Mono HKCU\Software does not exist until something creates it.
            Registry.CurrentUser.CreateSubKey("Software").Close();
            // false keeps DeleteSubKeyTree from throwing when the key does not exist yet.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\" + Root, false);
            if (EngineModel.GetInstance() == null)
            {
                EngineModel.CreateInstance();
            }

            engine = EngineModel.GetInstance();
        }

        [Fact]
        public void RememberedSettingsComeBackAndAreNotStoredInPlainText()
        {
            var defaults = new Dictionary<string, string>
            {
                { "IsChecked", "0" }, { "UserName", "" }, { "Password", "" }, { "MailMode", "Embed" },
            };
            Assert.True(engine.CreateRegistry(Root, defaults));

            var current = new Dictionary<string, string>
            {
                { "IsChecked", "1" }, { "UserName", "someone" }, { "Password", "secret" }, { "MailMode", "Attach" },
            };
            Assert.True(engine.WriteRegistry(Root, current));

            // The keys pick which names are read; ReadRegistry overwrites the empty values.
            var read = new Dictionary<string, string>
            {
                { "IsChecked", "" }, { "UserName", "" }, { "Password", "" }, { "MailMode", "" },
            };
            Assert.True(engine.ReadRegistry(Root, read));
            Assert.Equal(current, read);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + Root))
            {
                // The stored Password must differ from the text written, so the engine must
                // transform it before storing it.
                Assert.NotEqual("secret", key.GetValue("Password"));
            }
        }

        [Fact]
        public void CreateKeepsStoredValuesAndWriteChangesOnlyExistingNames()
        {
            engine.CreateRegistry(Root, new Dictionary<string, string> { { "UserName", "first" } });
            // Create returns true even though UserName is already stored; the reads below show
            // that "first" is kept and only MailMode is added.
            Assert.True(engine.CreateRegistry(Root, new Dictionary<string, string> { { "UserName", "second" }, { "MailMode", "Embed" } }));
            // PhotoSize was never created, so Write skips it, and Read then leaves "unread" in
            // place.
            Assert.True(engine.WriteRegistry(Root, new Dictionary<string, string> { { "MailMode", "Attach" }, { "PhotoSize", "Large" } }));

            var read = new Dictionary<string, string> { { "UserName", "" }, { "MailMode", "" }, { "PhotoSize", "unread" } };
            engine.ReadRegistry(Root, read);
            Assert.Equal("first", read["UserName"]);
            Assert.Equal("Attach", read["MailMode"]);
            Assert.Equal("unread", read["PhotoSize"]);
        }

        [Fact]
        public void ReadRefusesAValueThatIsNotItsCiphertext()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + Root))
            {
                // A plain string written straight into the key is not in the engine's stored form,
                // so Read must return false.
                key.SetValue("UserName", "plain text");
            }

            Assert.False(engine.ReadRegistry(Root, new Dictionary<string, string> { { "UserName", "" } }));
        }

        [Fact]
        public void NoDictionaryFails()
        {
            Assert.False(engine.CreateRegistry(Root, null));
            Assert.False(engine.ReadRegistry(Root, null));
            Assert.False(engine.WriteRegistry(Root, null));
        }
    }
}

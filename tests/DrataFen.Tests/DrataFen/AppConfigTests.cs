/*
 * Each test gets a fresh temp folder holding an exe config with known settings, a new AppDomain
 * that uses that file, and a ConfigRunner proxy in that domain through which it sets, reads and
 * validates AppConfig settings by name. The constructor sets XDG_DATA_HOME before the first read
 * of ExtConfigPoint, so the Ext.config path lies inside the folder. Dispose restores the variable,
 * unloads the domain and deletes the folder. Tests then read the stored XML of both files directly
 * to see where and how each value was written.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace DrataFen.Tests
{
    /// <summary>
    /// AppConfig against a real exe config and Ext.config in a temp folder. AppConfig reads the exe
    /// config of the current AppDomain and keeps Ext.config under the local application data folder
    /// (on Mono: $XDG_DATA_HOME), so every test runs it in its own AppDomain whose config file and
    /// data folder lie in the temp folder. XDG_DATA_HOME is process-wide, so these tests run
    /// alone.
    /// </summary>
    [Collection(nameof(AppConfigTests))]
    public class AppConfigTests : IDisposable
    {
        /// <summary>
        /// The Guid in the name keeps each test's folder apart from those of every other test and
        /// run.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DrataFenConfig" + Guid.NewGuid().ToString("N"));
        private readonly string exeConfig;
        private readonly string extConfig;
        /// <summary>
        /// Kept so Dispose can put back the value the process had, null included.
        /// </summary>
        private readonly string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly AppDomain domain;
        private readonly ConfigRunner config;

        public AppConfigTests()
        {
            Directory.CreateDirectory(folder);
            exeConfig = Path.Combine(folder, "DrataFen.exe.config");
            new XDocument(new XElement("configuration", new XElement("appSettings",
                Setting("auto_run", "False"),
                Setting("preview_sound", "True"),
                Setting("rec_fps", "1e"),
                Setting("default_text_size", "12"),
                Setting("default_line_width", "3"),
                Setting("update_freq", "24"),
                Setting("cap_delay", "0"),
                Setting("last_version", "0.0.0.0"),
                Setting("localSavePath", "C:\\Pictures")))).Save(exeConfig);

            // ApplicationBase is the test's own base folder, so the domain can load the test and
            // program assemblies, while ConfigurationFile makes the file just written the domain's
            // exe config.
            domain = AppDomain.CreateDomain("AppConfigTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = exeConfig });
            // ConfigRunner derives from MarshalByRefObject, so this is a proxy and every call on
            // it runs in the new domain; values passed in and returned cross the boundary by
            // serialization.
            config = (ConfigRunner)domain.CreateInstanceAndUnwrap(typeof(ConfigRunner).Assembly.FullName, typeof(ConfigRunner).FullName);

            // The variable is set before ExtConfigPoint is first read through the proxy, which is
            // the first use of AppConfig in the new domain.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "LocalAppData"));
            extConfig = config.ExtConfigPoint;
            // Never touch a real user's settings (Windows ignores XDG_DATA_HOME).
            Assert.StartsWith(folder, extConfig);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            // Unloading the domain drops the AppConfig it loaded, so the next test starts from
            // fresh static state.
            AppDomain.Unload(domain);
            Directory.Delete(folder, true);
        }

        private static XElement Setting(string key, string value) => new XElement("add", new XAttribute("key", key), new XAttribute("value", value));

        private string StoredValue(string file, string key)
        {
            // Gives null when the key is absent, since Find returns null and the string cast of a
            // null attribute is null.
            return (string)Find(XDocument.Load(file), key)?.Attribute("value");
        }

        private static XElement Find(XDocument document, string key)
        {
            // Only appSettings/add elements are searched, and the first one with the key wins.
            foreach (var element in document.Root.Element("appSettings").Elements("add"))
            {
                if ((string)element.Attribute("key") == key)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Changes Ext.config by hand: a null value removes the key.
        /// </summary>
        private void Store(string key, string value)
        {
            // The key is expected to be in Ext.config already, since both branches act on the
            // element found.
            var document = XDocument.Load(extConfig);
            var element = Find(document, key);
            if (value == null)
            {
                element.Remove();
            }
            else
            {
                element.SetAttributeValue("value", value);
            }
            document.Save(extConfig);
        }

        [Fact]
        public void Settings_round_trip_through_a_fresh_Ext_config()
        {
            // The first call is a write: Ext.config and its folder do not exist yet.
            config.Set("preview_sound", false);
            Assert.True(File.Exists(extConfig));

            config.Set("rec_fps", 60u);
            config.Set("default_text_size", 18);
            config.Set("cap_delay", 1.5f);
            config.Set("last_version", new Version(1, 2, 3, 4));
            config.Set("localSavePath", "D:\\Captures");

            // Each Get returns the setting in its own type, boxed, so the expected values carry
            // matching types such as 60u and 1.5f.
            Assert.Equal(false, config.Get("preview_sound"));
            Assert.Equal(60u, config.Get("rec_fps"));
            Assert.Equal(18, config.Get("default_text_size"));
            Assert.Equal(1.5f, config.Get("cap_delay"));
            Assert.Equal(new Version(1, 2, 3, 4), config.Get("last_version"));
            Assert.Equal("D:\\Captures", config.Get("localSavePath"));

            Assert.Equal("False", StoredValue(extConfig, "preview_sound"));
            // rec_fps is stored as hex text, so 60 becomes 3c.
            Assert.Equal("3c", StoredValue(extConfig, "rec_fps"));
            Assert.Equal("f", StoredValue(extConfig, "cap_delay"));
            // Plain strings are kept in the exe config itself.
            Assert.Equal("D:\\Captures", StoredValue(exeConfig, "localSavePath"));
            // Set wrote preview_sound to Ext.config only, so the exe config still holds its
            // original True.
            Assert.Equal("True", StoredValue(exeConfig, "preview_sound"));
        }

        [Fact]
        public void Int_setting_reads_hex_text_that_is_not_decimal()
        {
            // The check passes with no Ext.config yet and leaves a file behind for Store to load
            // and edit.
            Assert.True(config.CheckIfValidConfig());
            Store("default_line_width", "ff");

            // Decimal text such as the 24 of update_freq reads as decimal, but ff is not decimal
            // and reads as hex: 15 × 16 + 15 = 255.
            Assert.Equal(255, config.Get("default_line_width"));
        }

        [Fact]
        public void Unparsable_version_reads_as_zero_and_is_stored()
        {
            Assert.True(config.CheckIfValidConfig());
            Store("last_version", "not a version");

            Assert.Equal(new Version(0, 0, 0, 0), config.Get("last_version"));
            Assert.Equal("0.0.0.0", StoredValue(extConfig, "last_version"));
        }

        [Fact]
        public void Key_missing_from_Ext_config_is_read_from_the_exe_config_and_added()
        {
            Assert.True(config.CheckIfValidConfig());
            Store("update_freq", null);

            // The exe config's 24 is the answer, and it is copied into Ext.config as the same
            // text.
            Assert.Equal(24, config.Get("update_freq"));
            Assert.Equal("24", StoredValue(extConfig, "update_freq"));
        }

        [Fact]
        public void Key_missing_from_Ext_config_is_written_with_the_new_value()
        {
            Assert.True(config.CheckIfValidConfig());
            Store("rec_fps", null);

            // Set adds the missing key rather than failing, and 25 is stored as hex 19 (1 × 16 +
            // 9).
            config.Set("rec_fps", 25u);

            Assert.Equal("19", StoredValue(extConfig, "rec_fps"));
            Assert.Equal(25u, config.Get("rec_fps"));
        }

        [Fact]
        public void Broken_Ext_config_is_replaced_by_the_exe_config()
        {
            config.Set("rec_fps", 25u);
            // The cut-off tag makes the file unreadable as XML.
            File.WriteAllText(extConfig, "<configuration><appSettings><add key=");

            Assert.False(config.CheckIfValidConfig());

            // The whole file is replaced by a copy of the exe config, so rec_fps falls back to the
            // exe value 1e, which reads as 30.
            Assert.Equal(File.ReadAllText(exeConfig), File.ReadAllText(extConfig));
            Assert.Equal(30u, config.Get("rec_fps"));
        }

        [Fact]
        public void Valid_Ext_config_is_kept()
        {
            config.Set("rec_fps", 25u);

            // A readable Ext.config is left as it is and keeps the 25 just set.
            Assert.True(config.CheckIfValidConfig());

            Assert.Equal(25u, config.Get("rec_fps"));
        }
    }

    /// <summary>
    /// Turning off parallel runs means no other test changes XDG_DATA_HOME while one of these tests
    /// has it pointed at its temp folder.
    /// </summary>
    [CollectionDefinition(nameof(AppConfigTests), DisableParallelization = true)]
    public class AppConfigCollection
    {
    }

    /// <summary>
    /// Runs AppConfig inside the test's AppDomain. AppConfig is internal to the program, so its
    /// settings are reached by name.
    /// </summary>
    public class ConfigRunner : MarshalByRefObject
    {
        /// <summary>
        /// The type is resolved by its assembly-qualified name with throwOnError set, so a missing
        /// type fails when ConfigRunner is first used rather than giving null.
        /// </summary>
        private static readonly Type AppConfig = Type.GetType("DrataFen.Config.AppConfig, DrataFen", true);

        public string ExtConfigPoint => (string)AppConfig.GetField("ExtConfigPoint").GetValue(null);

        /// <summary>
        /// Settings are public static properties of AppConfig. Get returns the value boxed, and Set
        /// needs a value of the property's exact type, or SetValue throws.
        /// </summary>
        public object Get(string setting) => AppConfig.GetProperty(setting, BindingFlags.Public | BindingFlags.Static).GetValue(null);

        public void Set(string setting, object value) => AppConfig.GetProperty(setting, BindingFlags.Public | BindingFlags.Static).SetValue(null, value);

        public bool CheckIfValidConfig() => (bool)AppConfig.GetMethod("CheckIfValidConfig").Invoke(null, null);
    }
}

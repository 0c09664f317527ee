/*
 * Stores application settings as string key/value pairs in two .NET configuration files and
 * exposes each setting as a typed static property. String settings go through getValue/setValue
 * against the application's own config file. Most booleans, numbers, enums and versions go through
 * getValueExt/setValueExt against a per-user copy at ExtConfigPoint, which is seeded from the
 * application's config on first use and back-filled from it when a key is missing. Typed helpers
 * convert on top of these: uints in hex, bools as "True"/"False", delays in tenths. auto_run
 * instead uses the current user's Windows Run registry key.
 */
using DrataFen.Enums;
using System;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Timers;

namespace DrataFen.Config
{
    /// <summary>
    /// Nearly all members are static; only PropertyChanged, FireChange and AppVersionString need an
    /// instance, and Instance provides a shared one.
    /// </summary>
    class AppConfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared instance for the instance members; none of the static properties depend on it.
        /// </summary>
        public static AppConfig Instance = new AppConfig();
        #region internal helper functions
        /// <summary>
        /// Raises PropertyChanged with the given property name, and does nothing when there are no
        /// subscribers. The static setters below do not call it, so a change made through them
        /// raises no event.
        /// </summary>
        private void FireChange(string changed)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(changed));
        }

        /// <summary>
        /// Reads from the application's own config file, not the per-user copy, and opens and
        /// parses that file again on every call.
        /// </summary>
        static string getValue(string key)
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            return config.AppSettings.Settings[key].Value;
        }

        /// <summary>
        /// Path of the per-user settings file, Ext.config, in a fixed folder under the user's local
        /// application data. Every *Ext helper, and each typed getter and setter built on them,
        /// reads and writes here.
        /// </summary>
        public static readonly string ExtConfigPoint = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belrono", "Belrono Capture Tool", "Ext.config");

        /// <summary>
        /// Makes sure the per-user file exists and opens. A missing file is seeded from the
        /// application config and counts as valid, so true is returned. A file that fails to open
        /// or read is deleted and reseeded, and false is returned so the caller can tell that a
        /// reset happened.
        /// </summary>
        public static bool CheckIfValidConfig()
        {
            if (!File.Exists(ExtConfigPoint))
            {
                CopyDefaultConfig();
                return true;
            }
            else
            {
                try
                {
                    var fileMap = new ExeConfigurationFileMap();
                    fileMap.ExeConfigFilename = ExtConfigPoint;
                    var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                    // This lookup is only a probe and its result is not used. Malformed XML makes
                    // opening or reading throw, which sends control to the catch.
                    KeyValueConfigurationElement element = config.AppSettings.Settings["auto_run"];

                    return true;
                }
                catch (Exception ex)
                {
                    // The file must be deleted first, because CopyDefaultConfig copies without
                    // overwrite and would throw if the file were still there.
                    File.Delete(ExtConfigPoint);
                    CopyDefaultConfig();
                    return false;
                }
            }
        }

        /// <summary>
        /// Seeds the per-user file with a copy of the running application's config file, so it
        /// starts with every default key. It is only called when the target file is absent.
        /// </summary>
        public static void CopyDefaultConfig()
        {
            // Creates the same folder that ExtConfigPoint points into. CreateDirectory does
            // nothing if the folder already exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Belrono\Belrono Capture Tool\");
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, ExtConfigPoint);
        }

        /// <summary>
        /// Writes into the application's own config file and saves it at once. Only existing keys
        /// can be set this way, because the value is assigned through the indexer rather than
        /// added.
        /// </summary>
        static void setValue(string key, string value)
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings[key].Value = value;
            config.Save();
        }

        /// <summary>
        /// Reads a key from the per-user file, creating the file first if needed. When the key is
        /// missing there, its value is taken from the application's config file, added to the
        /// per-user file and saved. For example, a key present only in App.config returns its
        /// App.config value on the first read and is read from Ext.config from then on.
        /// </summary>
        static string getValueExt(string key)
        {
            if (!System.IO.File.Exists(ExtConfigPoint))
            {
                CopyDefaultConfig();
            }
            var fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = ExtConfigPoint;
            var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            try
            {
                var kVal = config.AppSettings.Settings[key];
                // The indexer returns null for an unknown key, which is how a missing key is
                // detected here.
                if (kVal == null || kVal.Value == null)
                {
                    System.Configuration.Configuration oldconfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    var val = oldconfig.AppSettings.Settings[key].Value;
                    config.AppSettings.Settings.Add(key, val);
                    config.Save();
                    return val;
                }
                return kVal.Value;
            }
            catch (Exception ex)
            {
                System.Configuration.Configuration oldconfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var val = oldconfig.AppSettings.Settings[key].Value;
                config.AppSettings.Settings.Add(key, val);
                config.Save();
                return val;
            }

        }

        /// <summary>
        /// Writes a key to the per-user file, adding it when absent and updating it otherwise. Each
        /// call saves the file immediately.
        /// </summary>
        static void setValueExt(string key, string value)
        {
            if (!System.IO.File.Exists(ExtConfigPoint))
            {
                CopyDefaultConfig();
            }
            var fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = ExtConfigPoint;
            var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            try
            {
                var kVal = config.AppSettings.Settings[key];
                if (kVal == null || kVal.Value == null)
                {
                    config.AppSettings.Settings.Add(key, value);
                    config.Save();
                }
                else
                {
                    config.AppSettings.Settings[key].Value = value;
                    config.Save();
                }
            }
            catch (Exception ex)
            {
                // Any exception during the lookup or update falls back to adding the key and
                // saving.
                config.AppSettings.Settings.Add(key, value);
                config.Save();
            }
        }

        /// <summary>
        /// Values are stored as hex with no prefix. setUint writes 30 as "1e", and getUint parses
        /// "1e" back to 30, so a stored decimal such as "10" reads as 16.
        /// </summary>
        static uint getUint(string key)
        {
            return Convert.ToUInt32(getValueExt(key), 16);
        }
        static void setUint(string key, uint value)
        {
            setValueExt(key, Convert.ToString(value, 16));
        }

        /// <summary>
        /// Decimal is tried first, and hex is used only when that throws. For example, "ff" is not
        /// decimal, so it reads as 255. setInt writes decimal.
        /// </summary>
        static int getInt(string key)
        {
            // A value such as "10" always parses on the first try and reads as ten. Only a string
            // that is not decimal reaches the hex parse, and a string that is neither throws from
            // inside the catch.
            try
            {
                return Convert.ToInt32(getValueExt(key));
            }
            catch (Exception ex)
            {
                return Convert.ToInt32(getValueExt(key), 16);
            }
        }
        static void setInt(string key, int value)
        {
            setValueExt(key, value.ToString());
        }

        /// <summary>
        /// Parses and formats with the current culture, so a value written under one culture's
        /// decimal separator may not read back under another culture.
        /// </summary>
        static double getDouble(string key)
        {
            return Convert.ToDouble(getValueExt(key));
        }
        static void setDouble(string key, double value)
        {
            setValueExt(key, value.ToString());
        }

        /// <summary>
        /// This is a lenient integer read. A value that does not parse as decimal gives a fixed
        /// default instead of throwing: 1280 for recording_scalex, 720 for recording_scaley and 0
        /// for any other key. The default is only returned, not written back.
        /// </summary>
        static int getInteger(string key)
        {

            int n;
            var stedtenne = getValueExt(key);
            bool isNumeric = int.TryParse(stedtenne, out n);

            if (isNumeric)
            {
                return n;
            }
            else if (key == "recording_scalex")
            {
                return 1280;
            }
            else if (key == "recording_scaley")
            {
                return 720;
            }
            return 0;
        }
        static void setInteger(string key, int value)
        {
            setValueExt(key, value.ToString());
        }

        /// <summary>
        /// Compares case-sensitively against "True". setBool writes "True" or "False", and anything
        /// else, including "true" or an empty value, reads as false.
        /// </summary>
        static bool getBool(string key)
        {
            return bool.TrueString == getValueExt(key);
        }
        static void setBool(string key, bool value)
        {
            setValueExt(key, Convert.ToString(value));
        }

        static Version getVersionExt(string key)
        {
            Version version = null;

            bool isParsed = Version.TryParse(getValueExt(key), out version);
            if (!isParsed)
            {
                version = new Version(0, 0, 0, 0);
                setVersionExt(key, version);
            }
            
            return version;
        }
        static void setVersionExt(string key, Version value)
        {
            setValueExt(key, value.ToString());
        }
        #endregion
        #region bool 
        /// <summary>
        /// Kept in the current user's Windows Run registry key rather than in a config file.
        /// Startup is on exactly when the fixed value name exists there.
        /// </summary>
        public static bool auto_run
        {
            get
            {

                using var startupKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                return startupKey.GetValue("DrataFentureTool") != null;


            }
            set
            {
                using var startupKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (value)
                {
                    // Registers the executing assembly's location as the command to launch at
                    // logon.
                    startupKey.SetValue("DrataFentureTool", System.Reflection.Assembly.GetExecutingAssembly().Location);
                }
                else
                {
                    // Passing false makes removing an absent value a no-op instead of an
                    // exception.
                    startupKey.DeleteValue("DrataFentureTool", false);
                }

            }
        }
        #endregion

        #region string
        /// <summary>
        /// Instance property that forwards App.VersionString.
        /// </summary>
        public string AppVersionString => App.VersionString;
        

        /// <summary>
        /// Like the other string settings here, this goes to the application's own config file
        /// through getValue/setValue, not to the per-user file.
        /// </summary>
        public static string defaultOrgName
        {
            get { return getValue("defaultOrgName"); }
            set { setValue("defaultOrgName", value); }
        }

        /// <summary>
        /// Always false; the property has no setter.
        /// </summary>
        public static bool AdmingMode
        {
            get {
               return false;
            }
        }

        public static string defaultTeamName
         {
            get { return getValue("defaultTeamName"); }
            set { setValue("defaultTeamName", value); }
        }

        public static string defaultChannelName
        {
            get { return getValue("defaultChannelName"); }
            set { setValue("defaultChannelName", value); }
        }

        public static string localSavePath
        {
            get { return getValue("localSavePath"); }
            set { setValue("localSavePath", value); }
        }

        public static string defaultFontName
        {
            get { return getValue("defaultFontName"); }
            set { setValue("defaultFontName", value); }
        }

        public static string default_drawing_color
        {
            get { return getValue("default_drawing_color"); }
            set { setValue("default_drawing_color", value); }
        }
        
        public static string default_text_color
        {
            get { return getValue("default_text_color"); }
            set { setValue("default_text_color", value); }
        }

        public static string default_textbackground_color
        {
            get { return getValue("default_textbackground_color"); }
            set { setValue("default_textbackground_color", value); }
        }

        public static string default_line_color
        {
            get { return getValue("default_line_color"); }
            set { setValue("default_line_color", value); }
        }

        public static string default_pencil_color
        {
            get { return getValue("default_pencil_color"); }
            set { setValue("default_pencil_color", value); }
        }

        public static string localRecordingsSavePath
        {
            get { return getValue("localRecordingsSavePath"); }
            set { setValue("localRecordingsSavePath", value); }
        }

        /// <summary>
        /// Boolean settings like this one live in the per-user file through getBool/setBool.
        /// </summary>
        public static bool preview_sound
        {
            get { return getBool("preview_sound"); }
            set { setBool("preview_sound", value); }
        }

        public static bool enableBubbleOnClick
        {
            get { return getBool("enableBubbleOnClick"); }
            set { setBool("enableBubbleOnClick", value); }
        }



        public static bool show_drawing_options_for_recording
        {
            get { return getBool("show_drawing_options_for_recording"); }
            set { setBool("show_drawing_options_for_recording", value); }
        }

        public static bool background_updating
        {
            get { return getBool("background_updating"); }
            set { setBool("background_updating", value); }
        }


        public static bool record_audio
        {
            get { return getBool("record_audio"); }
            set { setBool("record_audio", value); }
        }

        public static bool record_input_audio
        {
            get { return getBool("record_input_audio"); }
            set { setBool("record_input_audio", value); }
        }

        public static string audio_input_device
        {
            get { return getValue("audio_input_device"); }
            set { setValue("audio_input_device", value); }
        }

        /// <summary>
        /// Stored as culture-formatted text; see getDouble.
        /// </summary>
        public static double input_audio_volume
        {
            get { return getDouble("input_audio_volume"); }
            set { setDouble("input_audio_volume", value); }
        }

        public static double output_audio_volume
        {
            get { return getDouble("output_audio_volume"); }
            set { setDouble("output_audio_volume", value); }
        }

        public static bool default_text_border
        {
            get { return getBool("default_text_border"); }
            set { setBool("default_text_border", value); }
        }


        public static bool default_text_background
        {
            get { return getBool("default_text_background"); }
            set { setBool("default_text_background", value); }
        }

        public static bool open_after_saving
        {
            get { return getBool("open_after_saving"); }
            set { setBool("open_after_saving", value); }
        }

        public static bool save_last_saved_folder
        {
            get { return getBool("save_last_saved_folder"); }
            set { setBool("save_last_saved_folder", value); }
        }

        public static bool show_preview_on_save
        {
            get { return getBool("show_preview_on_save"); }
            set { setBool("show_preview_on_save", value); }
        }

        /// <summary>
        /// Read and written in the application's own config file, unlike the boolean save options
        /// near it.
        /// </summary>
        public static string last_saved_folder
        {
            get { return getValue("last_saved_folder"); }
            set { setValue("last_saved_folder", value); }
        }

        /// <summary>
        /// Read with getInt, so a non-decimal stored value falls back to a hex parse.
        /// </summary>
        public static int default_text_size
        {
            get { return getInt("default_text_size"); }
            set { setInt("default_text_size", value); }
        }
        #endregion

        #region uint
        /// <summary>
        /// Despite its region, this is a plain string in the application's own config file.
        /// </summary>
        public static string current_version
        {
            get { return getValue("current_version"); }
            set { setValue("current_version", value); }
        }

        /// <summary>
        /// Written in decimal through setInt and read back with getInt.
        /// </summary>
        public static int update_freq
        {
            get => getInt("update_freq");
            set => setInt("update_freq", value);
        }

        public static bool show_cursor
        {
            get => getBool("show_cursor");
            set => setBool("show_cursor", value);
        }

        #region Shareplan/Email

        public static bool allow_stop_start_recording
        {
            get => getBool("allow_stop_start_recording");
            set => setBool("allow_stop_start_recording", value);
        }
        public static string default_email_option
        {
            get{ return getValue("default_email_option"); }
            set{ setValue("default_email_option", value); }
        }

        #endregion

        public static bool preview_popup
        {
            get => getBool("preview_popup");
            set => setBool("preview_popup", value);
        }

        public static bool always_show_move_icon
        {
            get => getBool("always_show_move_icon");
            set => setBool("always_show_move_icon", value);
        }

        public static bool always_clipboard
        {
            get => getBool("always_clipboard");
            set => setBool("always_clipboard", value);
        }

        /// <summary>
        /// The enum is stored as its numeric value in hex through setUint. A stored number with no
        /// matching member still casts without error.
        /// </summary>
        public static OutputType output_type
        {
            get => (OutputType)getUint("output_type");
            set => setUint("output_type", (uint)value);
        }

        public static RecordingQualityOption recording_quality
        {
            get => (RecordingQualityOption)getUint("recording_quality");
            set => setUint("recording_quality", (uint)value);
        }

        public static bool show_image_on_preview
        {
            get => getBool("show_image_on_preview");
            set => setBool("show_image_on_preview", value);
        }

        public static bool autosave_region_capture
        {
            get => getBool("autosave_region_capture");
            set => setBool("autosave_region_capture", value);
        }

        public static bool scale_recordings
        {
            get => getBool("scale_recordings");
            set => setBool("scale_recordings", value);
        }

        public static int default_line_width
        {
            get => getInt("default_line_width");
            set => setInt("default_line_width", value);
        }

        /// <summary>
        /// Uses the lenient getInteger, so an unparseable value yields 1280 rather than an
        /// exception.
        /// </summary>
        public static int recording_scalex
        {
            get => getInteger("recording_scalex");
            set => setInteger("recording_scalex", value);
        }

        /// <summary>
        /// Uses the lenient getInteger, so an unparseable value yields 720 rather than an
        /// exception.
        /// </summary>
        public static int recording_scaley
        {
            get => getInteger("recording_scaley");
            set => setInteger("recording_scaley", value);
        }

        public static int default_pencil_width
        {
            get => getInt("default_pencil_width");
            set => setInt("default_pencil_width", value);
        }

        /// <summary>
        /// Hex-encoded like the other uint settings; see getUint.
        /// </summary>
        public static uint jpeg_qual
        {
            get => getUint("jpeg_qual");
            set => setUint("jpeg_qual", value);
        }

        public static EImageFormat img_fmt
        {
            get => (EImageFormat)getUint("img_fmt");
            set => setUint("img_fmt", (uint)value);
        }

        public static GIFQuality gif_qual
        {
            get => (GIFQuality)getUint("gif_qual");
            set => setUint("gif_qual", (uint)value);
        }

        public static uint rec_fps
        {
            get => getUint("rec_fps");
            set => setUint("rec_fps", value);
        }
        /// <summary>
        /// Stored as tenths in hex. Setting 1.5 saves Floor(15) = 15 as "f", and reading gives 15 /
        /// 10 = 1.5. Setting 1.57 also saves 15, so precision below a tenth is dropped.
        /// </summary>
        public static float cap_delay
        {
            get => getUint("cap_delay") / (float)10;
            set => setUint("cap_delay", (uint)Math.Floor(value * 10));
        }

        /// <summary>
        /// Same tenths-in-hex storage as cap_delay.
        /// </summary>
        public static float rec_delay
        {
            get => getUint("rec_delay") / (float)10;
            set => setUint("rec_delay", (uint)Math.Floor(value * 10));
        }

        /// <summary>
        /// Same tenths-in-hex storage as cap_delay.
        /// </summary>
        public static float cap_window_delay
        {
            get => getUint("cap_window_delay") / (float)10;
            set => setUint("cap_window_delay", (uint)Math.Floor(value * 10));
        }

        public static bool cap_back_close
        {
            get => getBool("cap_back_close");
            set => setBool("cap_back_close", value);
        }

        public static bool cap_window_highlight
        {
            get => getBool("cap_window_highlight");
            set => setBool("cap_window_highlight", value);
        }
        public static bool auto_record
        {
            get => getBool("auto_record");
            set => setBool("auto_record", value);
        }

        public static bool first_boot
        {
            get => getBool("first_boot");
            set => setBool("first_boot", value);
        }

        public static bool use_cache
        {
            get => getBool("use_cache");
            set => setBool("use_cache", value);
        }

        public static bool reg_adv_edit
        {
            get => getBool("reg_adv_edit");
            set => setBool("reg_adv_edit", value);
        }

        public static Version last_version
        {
            get => getVersionExt("last_version");
            set => setVersionExt("last_version", value);
        }

        public static bool reg_rclick_back
        {
            get => getBool("reg_rclick_back");
            set => setBool("reg_rclick_back", value);
        }

        public static bool rec_mp4
        {
            get => getBool("rec_mp4");
            set => setBool("rec_mp4", value);
        }


        /// <summary>
        /// A flag in the per-user file, separate from auto_run, which reads the registry.
        /// </summary>
        public static bool startup_withwindows
        {
            get => getBool("startup_withwindows");
            set => setBool("startup_withwindows", value);
        }

        public static bool open_minimized
        {
            get => getBool("open_minimized");
            set => setBool("open_minimized", value);
        }

        public static bool windowsstartup_adjustedbyuser
        {
            get => getBool("windowsstartup_adjustedbyuser");
            set => setBool("windowsstartup_adjustedbyuser", value);
        }

        public static bool show_file_path_in_windows_notification
        {
            get => getBool("show_file_path_in_windows_notification");
            set => setBool("show_file_path_in_windows_notification", value);
        }

        public static bool enable_outlook_remindmelater
        {
            get => getBool("enable_outlook_remindmelater");
            set => setBool("enable_outlook_remindmelater", value);
        }

        public static bool always_maximized
        {
            get => getBool("always_maximized");
            set => setBool("always_maximized", value);
        }
        #endregion

        public static bool dontremindoutlook
        {
            get => getBool("dontremindoutlook");
            set => setBool("dontremindoutlook", value);
        }

        #region webservice

        /// <summary>
        /// Like the other web service settings here, stored in the application's own config file.
        /// </summary>
        public static string zalsavex_projects_folder
        {
            get => getValue("zalsavex_projects_folder");
            set => setValue("zalsavex_projects_folder", value);
        }

        public static string zalsavex_root_accounts_folder
        {
            get => getValue("zalsavex_root_accounts_folder");
            set => setValue("zalsavex_root_accounts_folder", value);
        }

        /// <summary>
        /// The web service's address, read from the application's own config file (App.config). It
        /// has no setter.
        /// </summary>
        public static string zalsavex_base_url
        {
            get => getValue("zalsavex_base_url");
        }

        public static string default_zalsavex_application
        {
            get => getValue("default_zalsavex_application");
            set => setValue("default_zalsavex_application", value);
        }

        public static string default_zalsavex_category
        {
            get => getValue("default_zalsavex_category");
            set => setValue("default_zalsavex_category", value);
        }

        public static string default_zalsavex_enviroment
        {
            get => getValue("default_zalsavex_enviroment");
            set => setValue("default_zalsavex_enviroment", value);
        }

        public static string default_zalsavex_description
        {
            get => getValue("default_zalsavex_description");
            set => setValue("default_zalsavex_description", value);
        }

        #endregion

        /// <summary>
        /// Fixed ids returned as constants; nothing is read from configuration.
        /// </summary>
        public static int vnabcallapplication_solviviasupplierroleid => 4;

        public static int vnabcallapplication_vnabsupportroleid => 3;

        public static int vnabcallapplication_vnabfbuserid => 2582;

        public static bool can_show_notifications
        {
            get => getBool("can_show_notifications");
            set => setBool("can_show_notifications", value);
        }

        /// <summary>
        /// Mutable static field held only in memory, starting at 1. It is not read from or saved to
        /// either config file.
        /// </summary>
        public static int email_mode = 1;

        /// <summary>
        /// Constant string, not read from configuration.
        /// </summary>
        public static string ReleaseDate => "1-07-2022";
        /// <summary>
        /// Auto-property kept only in memory for the life of the process. It starts false and is
        /// never persisted.
        /// </summary>
        public static bool outlookdisabled { get; set; }
    }
}

/*
 * A lazily created singleton over the application's Settings.Default store. Before any read or
 * write, it performs an upgrade once per process. If the stored AppVersion differs from the
 * running assembly version, Upgrade pulls in values from the previous version and the new version
 * is recorded. Reads and writes swallow errors, returning null or leaving the value unchanged.
 */
using System;
using System.Reflection;
using ZalviTor.Properties;

namespace ZalviTor.Utils
{
    public class AppSettingsManager
    {
        private bool settingUpdated;
        /// <summary>
        /// Lazy's default mode makes construction thread-safe and single.
        /// </summary>
        private static readonly Lazy<AppSettingsManager> Lazy = new Lazy<AppSettingsManager>(() => new AppSettingsManager());
        private readonly object objLocker = new object();
        private AppSettingsManager()
        {
        }
        
        public static AppSettingsManager Instance => Lazy.Value;

        private void UpdateAppSettings()
        {
            lock (objLocker)
            {
                // The flag is set before the work and cleared on failure, so a successful check
                // runs at most once, while the lock stops concurrent callers from repeating it.
                if (settingUpdated)  return;

                try
                {
                    settingUpdated = true;

                    var currentAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    // Matching versions mean the stored settings already belong to this build, so
                    // nothing is upgraded.
                    if(currentAppVersion == Settings.Default.AppVersion)  return;
                    
                    Settings.Default.Upgrade();
                    Settings.Default.AppVersion = currentAppVersion;
                    Settings.Default.Save();
                }
                catch
                {
                    settingUpdated = false; //try again next time
                    // ignored
                }
            }
        }
        
        public void ChangeSetting(string key, object value)
        {
            UpdateAppSettings();

            try
            {
                // The value is converted to the current setting's runtime type, e.g. the string
                // "42" becomes 42 for an int setting; an unknown key, a null current value or a
                // failed conversion leaves the setting unchanged.
                Settings.Default[key] = Convert.ChangeType(value, Settings.Default[key].GetType());
                Settings.Default.Save();
            }
            catch
            {
                //ignored
            }
        }

        public object GetSetting(string key)
        {
            UpdateAppSettings();
            
            try
            {
                // An unknown key throws inside the indexer and comes back as null.
                return Settings.Default[key];
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Each property returns the setting as text, or null when the setting is absent.
        /// </summary>
        public string PushToken => GetSetting("PushToken")?.ToString();
        public string ApiUrl => GetSetting("ApiUrl")?.ToString();
        public string TimerPeriod => GetSetting("TimerPeriod")?.ToString();
    }
}

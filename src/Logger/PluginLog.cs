/*
 * Holds fixed values used by the license check in TestDataPlugin. SystemName3 is the setting key
 * that is read, SystemName2 and SystemName2All are the two salt suffixes that are tried, and
 * NopCommerceReleaseDate is the cutoff for the expiry comparison.
 */
using Nop.Services.Logging;
using System;

namespace MelveVo.Plugin.Misc.SpeedFilters.Logger
{
    public static class PluginLog
    {
        public const int ReleaseVersion = 302;

        public static string SystemName
        {
            get
            {
                // Returns a one-character string built from a character code.
                return Convert.ToChar(108).ToString();
            }
        }

        public static string SystemName2
        {
            get
            {
                // Appended after the date string to form the first salt that IsRightKey tries.
                return "SALT_PLACEHOLDER_1";
            }
        }

        public static string SystemName3
        {
            get
            {
                // Setting key that RefreshRegisterAsync reads to get the license code.
                return "SETTING_KEY_PLACEHOLDER";
            }
        }

        public static string SystemName2All
        {
            get
            {
                // Appended after the date string to form the second salt, which IsRightKey tries
                // only when the first one fails.
                return "SALT_PLACEHOLDER_2";
            }
        }

        public static string Folder
        {
            get
            {
                return "FOLDER_PLACEHOLDER";
            }
        }

        public static DateTime NopCommerceReleaseDate
        {
            get
            {
                // IsExpired becomes true when a decoded date plus one year and two days falls
                // before this value.
                return new DateTime(2022, 12, 20);
            }
        }
    }
}

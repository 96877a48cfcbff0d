/*
 * Defines the plugin's cache keys as static members, each built at run time from numeric character
 * codes, plus one plain string constant. None of the members hold state: every property getter
 * constructs a new CacheKey on each access, so callers get an independent instance they can fill
 * in or change without affecting others. Most keys pass a second string, which is a prefix that
 * lets related entries be cleared as a group. The exception is THEMES_PATH_CacheKey, which passes
 * only the key text.
 */
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Events;

namespace MelveVo.Plugin.Misc.SpeedFilters.Infrastructure.Cache
{
    /// <summary>
    /// Holds only static cache key members; the class itself has no instance state or event
    /// handling.
    /// </summary>
    public class ModelCacheEventConsumer
    {
        /// <summary>
        /// A compile-time constant, unlike the other keys, so any assembly referencing it embeds
        /// this value when it is built.
        /// </summary>
        public const string SpeedFilters_Pattern_PrefixCacheKey = "MelveVo.SpeedFilters.";

        /// <summary>
        /// Expression-bodied, so a new CacheKey is created on every read. It is built from the key
        /// text alone, with no prefix, so it cannot be removed through a prefix-based clear.
        /// </summary>
        public static CacheKey THEMES_PATH_CacheKey =>
            new("" + (char)115 + (char)113 + (char)117 + (char)114 + (char)110 + (char)103 + (char)120 + (char)104 + (char)107 + (char)116 + (char)98 + (char)110 + (char)114 + (char)107);

        /// <summary>
        /// The first argument is the key text and the second is its removal prefix. Both start with
        /// the same run of character codes and differ only near the end. Editing one without the
        /// other can leave entries that a prefix-based clear no longer reaches.
        /// </summary>
        public static CacheKey SpeedFilters_Authorize_Category_CacheKey
        {
            get
            {
                // The empty string at the start forces string concatenation, so each cast char is
                // appended as text rather than added together as a number.
                return new CacheKey(
                 "" + (char)120 + (char)115 + (char)115 + (char)46 + (char)103 + (char)111 + (char)118 + (char)46 + (char)98 + (char)108 + (char)116 + (char)118 + (char)46 + (char)111 + (char)98 + (char)103 + (char)98 + (char)110 + (char)103 + (char)118 + (char)113 + (char)110 + (char)114 + (char)102 + (char)103 + (char)46 + (char)99 + (char)97 + (char)116 + (char)101 + (char)103 + (char)111 + (char)114 + (char)121 + (char)66 + (char)121 + (char)73 + (char)100,
                 "" + (char)120 + (char)115 + (char)115 + (char)46 + (char)103 + (char)111 + (char)118 + (char)46 + (char)98 + (char)108 + (char)116 + (char)118 + (char)46 + (char)99 + (char)97 + (char)116 + (char)101 + (char)103 + (char)111 + (char)114 + (char)121 + (char)46 + (char)105 + (char)100
                );
            }
        }

        /// <summary>
        /// Follows the same key-plus-prefix layout as the category authorize key, with only the
        /// trailing codes different.
        /// </summary>
        public static CacheKey SpeedFilters_Authorize_Manufacturer_CacheKey
        {
            get
            {
                return new CacheKey(
                 "" + (char)120 + (char)115 + (char)115 + (char)46 + (char)103 + (char)111 + (char)118 + (char)46 + (char)98 + (char)108 + (char)116 + (char)118 + (char)46 + (char)111 + (char)98 + (char)103 + (char)98 + (char)110 + (char)103 + (char)118 + (char)113 + (char)110 + (char)114 + (char)102 + (char)103 + (char)46 + (char)109 + (char)97 + (char)110 + (char)117 + (char)102 + (char)97 + (char)99 + (char)116 + (char)117 + (char)114 + (char)101 + (char)114 + (char)66 + (char)121 + (char)73 + (char)100,
                 "" + (char)120 + (char)115 + (char)115 + (char)46 + (char)103 + (char)111 + (char)118 + (char)46 + (char)98 + (char)108 + (char)116 + (char)118 + (char)46 + (char)109 + (char)97 + (char)110 + (char)117 + (char)102 + (char)97 + (char)99 + (char)116 + (char)117 + (char)114 + (char)101 + (char)114 + (char)46 + (char)105 + (char)100
                );
            }
        }

        /// <summary>
        /// Same layout as the other two authorize keys, differing only in the trailing codes of
        /// both the key and the prefix.
        /// </summary>
        public static CacheKey SpeedFilters_Authorize_Vendor_CacheKey
        {
            get
            {
                return new CacheKey(
                 "" + (char)120 + (char)115 + (char)115 + (char)46 + (char)103 + (char)111 + (char)118 + (char)46 + (char)98 + (char)108 + (char)116 + (char)118 + (char)46 + (char)111 + (char)98 + (char)103 + (char)98 + (char)110 + (char)103 + (char)118 + (char)113 + (char)110 + (char)114 + (char)102 + (char)103 + (char)46 + (char)118 + (char)101 + (char)110 + (char)100 + (char)111 + (char)114 + (char)66 + (char)121 + (char)73 + (char)100,
                 "" + (char)120 + (char)115 + (char)115 + (char)46 + (char)103 + (char)111 + (char)118 + (char)46 + (char)98 + (char)108 + (char)116 + (char)118 + (char)46 + (char)118 + (char)101 + (char)110 + (char)100 + (char)111 + (char)114 + (char)46 + (char)105 + (char)100
                );
            }
        }

        /// <summary>
        /// Starts a second family of keys that share a different leading run of codes from the
        /// authorize family. Within each pair, the key and the prefix again differ only at the end.
        /// </summary>
        public static CacheKey SpeedFilters_Category_CacheKey
        {
            get
            {
                return new CacheKey(
                 "" + (char)120 + (char)115 + (char)115 + (char)104 + (char)109 + (char)111 + (char)111 + (char)111 + (char)101 + (char)108 + (char)106 + (char)111 + (char)117 + (char)104 + (char)102 + (char)99 + (char)97 + (char)116 + (char)101 + (char)103 + (char)111 + (char)114 + (char)121 + (char)66 + (char)121 + (char)73 + (char)100,
                 "" + (char)120 + (char)115 + (char)115 + (char)104 + (char)109 + (char)111 + (char)111 + (char)111 + (char)101 + (char)108 + (char)106 + (char)111 + (char)117 + (char)104 + (char)102 + (char)99 + (char)97 + (char)116 + (char)101 + (char)103 + (char)111 + (char)114 + (char)121 + (char)46 + (char)105 + (char)100
                );
            }
        }

        /// <summary>
        /// Same family and layout as the category key, with different trailing codes.
        /// </summary>
        public static CacheKey SpeedFilters_Manufacturer_CacheKey
        {
            get
            {
                return new CacheKey(
                 "" + (char)120 + (char)115 + (char)115 + (char)104 + (char)109 + (char)111 + (char)111 + (char)111 + (char)101 + (char)108 + (char)106 + (char)111 + (char)117 + (char)104 + (char)102 + (char)109 + (char)97 + (char)110 + (char)117 + (char)102 + (char)97 + (char)99 + (char)116 + (char)117 + (char)114 + (char)101 + (char)114 + (char)66 + (char)121 + (char)73 + (char)100,
                 "" + (char)120 + (char)115 + (char)115 + (char)104 + (char)109 + (char)111 + (char)111 + (char)111 + (char)101 + (char)108 + (char)106 + (char)111 + (char)117 + (char)104 + (char)102 + (char)109 + (char)97 + (char)110 + (char)117 + (char)102 + (char)97 + (char)99 + (char)116 + (char)117 + (char)114 + (char)101 + (char)114 + (char)46 + (char)105 + (char)100
                );
            }
        }

        /// <summary>
        /// Same family and layout as the category key, with different trailing codes.
        /// </summary>
        public static CacheKey SpeedFilters_Vendor_CacheKey
        {
            get
            {
                return new CacheKey(
                 "" + (char)120 + (char)115 + (char)115 + (char)104 + (char)109 + (char)111 + (char)111 + (char)111 + (char)101 + (char)108 + (char)106 + (char)111 + (char)117 + (char)104 + (char)102 + (char)118 + (char)101 + (char)110 + (char)100 + (char)111 + (char)114 + (char)66 + (char)121 + (char)73 + (char)100,
                 "" + (char)120 + (char)115 + (char)115 + (char)104 + (char)109 + (char)111 + (char)111 + (char)111 + (char)101 + (char)108 + (char)106 + (char)111 + (char)117 + (char)104 + (char)102 + (char)118 + (char)101 + (char)110 + (char)100 + (char)111 + (char)114 + (char)46 + (char)105 + (char)100
                );
            }
        }

        /// <summary>
        /// Same family and layout as the category key, with different trailing codes.
        /// </summary>
        public static CacheKey SpeedFilters_Search_CacheKey
        {
            get
            {
                return new CacheKey(
                 "" + (char)120 + (char)115 + (char)115 + (char)104 + (char)109 + (char)111 + (char)111 + (char)111 + (char)101 + (char)108 + (char)106 + (char)111 + (char)117 + (char)104 + (char)102 + (char)115 + (char)101 + (char)97 + (char)114 + (char)99 + (char)104 + (char)66 + (char)121 + (char)73 + (char)100,
                 "" + (char)120 + (char)115 + (char)115 + (char)104 + (char)109 + (char)111 + (char)111 + (char)111 + (char)101 + (char)108 + (char)106 + (char)111 + (char)117 + (char)104 + (char)102 + (char)115 + (char)101 + (char)97 + (char)114 + (char)99 + (char)104 + (char)46 + (char)105 + (char)100
                );
            }
        }

        /// <summary>
        /// Has its own leading run of codes, separate from both families above, but keeps the same
        /// key-then-prefix pairing.
        /// </summary>
        public static CacheKey SpeedFilters_SpecificationOptions_CacheKey
        {
            get
            {
                return new CacheKey(
                "" + (char)120 + (char)115 + (char)115 + (char)105 + (char)110 + (char)102 + (char)103 + (char)97 + (char)109 + (char)117 + (char)106 + (char)109 + (char)118 + (char)104 + (char)115 + (char)112 + (char)101 + (char)99 + (char)105 + (char)102 + (char)105 + (char)99 + (char)97 + (char)116 + (char)105 + (char)111 + (char)110 + (char)79 + (char)112 + (char)116 + (char)105 + (char)111 + (char)110 + (char)115 + (char)66 + (char)121 + (char)73 + (char)100,
                "" + (char)120 + (char)115 + (char)115 + (char)105 + (char)110 + (char)102 + (char)103 + (char)97 + (char)109 + (char)117 + (char)106 + (char)109 + (char)118 + (char)104 + (char)115 + (char)112 + (char)101 + (char)99 + (char)105 + (char)102 + (char)105 + (char)99 + (char)97 + (char)116 + (char)105 + (char)111 + (char)110 + (char)79 + (char)112 + (char)116 + (char)105 + (char)111 + (char)110 + (char)115 + (char)46 + (char)105 + (char)100
                );
            }
        }
    }
}

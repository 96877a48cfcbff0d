/*
 * Checks a license code stored in settings against the store URLs and reports whether it is
 * registered or expired. RefreshRegisterAsync resets the state, reads the code, and hands it to
 * CalcStoreAndIsRegistedAsync. That method reads an optional header holding a date and a type
 * code, then checks each normalized store URL, and finally the current host, with IsRightKey.
 * IsRightKey XOR-encodes the URL against a date-plus-salt string and compares the result with the
 * rest of the code. The results live in public fields that each refresh overwrites.
 */
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Stores;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedFilters.Logger
{
    public class TestDataPlugin
    {
        /// <summary>
        /// The trimmed setting value; it is never null after a refresh.
        /// </summary>
        private string licenseCode;
        /// <summary>
        /// Ends up holding the last URL that was tried, or the raw store URL when a type-code match
        /// returns early.
        /// </summary>
        public string StoreUrl;
        public bool IsRegisted = false;
        public bool IsExpired = false;
        public string ErrorMessage = "";

        public TestDataPlugin()
        {
            // Blocks on the async check, so constructing this object performs setting and store
            // lookups synchronously.
            this.RefreshRegisterAsync().Wait();
        }

        public async Task RefreshRegisterAsync()
        {
            // Resetting all fields first means a refresh never carries over a result from an
            // earlier run.
            StoreUrl = Convert.ToChar(123).ToString();
            IsRegisted = false;
            IsExpired = false;
            ErrorMessage = "";

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // Without a setting service the method returns early, and the object reports not
            // registered.
            if (settingService == null)
                return;

            // Reads only the value stored for store id 0 and does not fall back to a shared value.
            string l = await settingService.GetSettingByKeyAsync<string>(
                PluginLog.SystemName3, "", storeId: 0, loadSharedValueIfNotFound: false);
            if (string.IsNullOrWhiteSpace(l))
                l = "";

            licenseCode = l.Trim();

            // Either of these two one-character codes ends the check early, leaving the object not
            // registered and not expired.
            if (licenseCode.Equals(Convert.ToChar(101).ToString()) ||
                licenseCode.Equals(Convert.ToChar(84).ToString()))
                return;

            await this.CalcStoreAndIsRegistedAsync();
        }

        /// <summary>
        /// Normalizes a URL for comparison. A null input becomes a fixed two-character fallback,
        /// and the text is trimmed and lowercased. It then drops one leading and one trailing
        /// character of a given kind, removes every occurrence of two other characters, and drops
        /// the first four characters when the text starts with a given three-character run. An
        /// empty result also becomes the fallback.
        /// </summary>
        private string TrimStoreUrl(string url)
        {
            url = (url ?? (Convert.ToChar(115) + "" + Convert.ToChar(113))).Trim().ToLower();
            if (url.StartsWith(Convert.ToChar(47).ToString()))
                url = url[1..];
            url = url.Replace(Convert.ToChar(46).ToString(), "").Replace(Convert.ToChar(45).ToString(), "");
            if (url.EndsWith(Convert.ToChar(47).ToString()))
                url = url[0..(url.Length - 1)];
            if (url.StartsWith(Convert.ToChar(119).ToString() + Convert.ToChar(119).ToString() + Convert.ToChar(119).ToString()))
                url = url.Substring(4, (url.Length - 4));
            if (string.IsNullOrEmpty(url))
                url = Convert.ToChar(115) + "" + Convert.ToChar(113);

            return url.Trim();
        }

        /// <summary>
        /// Reads the header only when the code starts with a three-character marker and is at least
        /// 12 characters long. Characters 10 and 11 hold a type code that must be one of two
        /// values. Characters 2-3, 4-5 and 6-9 hold the day, month and year, each with an offset
        /// added. If the header is not recognized, the whole code is compared with an empty date
        /// string.
        /// </summary>
        private async Task CalcStoreAndIsRegistedAsync()
        {
            string encryptedString = this.licenseCode;
            string dateString = "";
            var stores = await EngineContext.Current.Resolve<IStoreService>().GetAllStoresAsync();

            if (!string.IsNullOrWhiteSpace(encryptedString) &&
                encryptedString.StartsWith((Convert.ToChar(51) + "" + Convert.ToChar(65) + "" + Convert.ToChar(66)).ToString())
                && encryptedString.Length >= 12)
            {
                string code = encryptedString.Substring(10, 2);
                if (code.Equals((Convert.ToChar(97) + "" + Convert.ToChar(99)).ToString()) ||
                    code.Equals((Convert.ToChar(84) + "" + Convert.ToChar(82)).ToString()))
                {
                    int d = 0, m = 0, y = 0;
                    // Each field must parse as an integer, and zero is rejected in the next
                    // branch.
                    if (!int.TryParse(encryptedString.Substring(2, 2), out d) ||
                        !int.TryParse(encryptedString.Substring(4, 2), out m) ||
                        !int.TryParse(encryptedString.Substring(6, 4), out y))
                    {
                        IsRegisted = false;
                        ErrorMessage = "" + Convert.ToChar(101) + Convert.ToChar(114) + Convert.ToChar(114) + Convert.ToChar(111) + Convert.ToChar(114) + Convert.ToChar(32) + Convert.ToChar(100) + Convert.ToChar(101) + Convert.ToChar(99) + Convert.ToChar(111) + Convert.ToChar(100) + Convert.ToChar(101) + Convert.ToChar(32) + Convert.ToChar(100) + Convert.ToChar(97) + Convert.ToChar(116) + Convert.ToChar(101) + Convert.ToChar(46);
                    }
                    else if (d == 0 || m == 0 || y == 0)
                    {
                        IsRegisted = false;
                        ErrorMessage = "" + Convert.ToChar(101) + Convert.ToChar(114) + Convert.ToChar(114) + Convert.ToChar(111) + Convert.ToChar(114) + Convert.ToChar(32) + Convert.ToChar(100) + Convert.ToChar(101) + Convert.ToChar(99) + Convert.ToChar(111) + Convert.ToChar(100) + Convert.ToChar(101) + Convert.ToChar(32) + Convert.ToChar(100) + Convert.ToChar(97) + Convert.ToChar(116) + Convert.ToChar(101) + Convert.ToChar(32) + Convert.ToChar(44);
                    }
                    else
                    {
                        // The offsets are removed here; for example, a day field of "40" gives day
                        // 4 and a month field of "33" gives month 1.
                        d = d - 36;
                        m = m - 32;
                        y = y - 4136;
                        DateTime? date = null;
                        try
                        {
                            // An impossible date, such as month 13 after the offset is removed,
                            // throws, and the catch turns it into null.
                            date = new DateTime(y, m, d);
                        }
                        catch
                        {
                            date = null;
                        }
                        if (date == null)
                        {
                            ErrorMessage = "" + Convert.ToChar(101) + Convert.ToChar(114) + Convert.ToChar(114) + Convert.ToChar(111) + Convert.ToChar(114) + Convert.ToChar(32) + Convert.ToChar(100) + Convert.ToChar(101) + Convert.ToChar(99) + Convert.ToChar(111) + Convert.ToChar(100) + Convert.ToChar(101) + Convert.ToChar(32) + Convert.ToChar(100) + Convert.ToChar(97) + Convert.ToChar(116) + Convert.ToChar(101) + Convert.ToChar(32) + Convert.ToChar(44) + Convert.ToChar(44);
                            IsRegisted = false;
                        }
                        else
                        {
                            var dRelizd = date.Value;
                            dRelizd = dRelizd.AddYears(1);
                            // The license counts as valid for one year plus two days from the
                            // decoded date, measured against the fixed cutoff.
                            if (dRelizd.AddDays(2) < PluginLog.NopCommerceReleaseDate) 
                            {
                                ErrorMessage = "" + Convert.ToChar(121) + Convert.ToChar(111) + Convert.ToChar(117) + Convert.ToChar(114) + Convert.ToChar(32) + Convert.ToChar(85) + Convert.ToChar(108) + Convert.ToChar(116) + Convert.ToChar(105) + Convert.ToChar(109) + Convert.ToChar(97) + Convert.ToChar(116) + Convert.ToChar(101) + Convert.ToChar(32) + Convert.ToChar(76) + Convert.ToChar(105) + Convert.ToChar(99) + Convert.ToChar(101) + Convert.ToChar(110) + Convert.ToChar(115) + Convert.ToChar(101) + Convert.ToChar(32) + Convert.ToChar(105) + Convert.ToChar(115) + Convert.ToChar(32) + Convert.ToChar(101) + Convert.ToChar(120) + Convert.ToChar(112) + Convert.ToChar(105) + Convert.ToChar(114) + Convert.ToChar(101) + Convert.ToChar(100) + Convert.ToChar(46);
                                IsRegisted = false;
                                IsExpired = true;
                            }
                            else
                            {
                                // For this type code the object is marked registered. If the first
                                // store has a URL, the method returns at once without normalizing
                                // it or calling IsRightKey. Otherwise it continues with the usual
                                // URL check, and IsRegisted stays true.
                                if (code.Equals((Convert.ToChar(84) + "" + Convert.ToChar(82)).ToString()))
                                {
                                    IsRegisted = true;
                                    var store2 = stores.FirstOrDefault();
                                    if (store2 != null && !string.IsNullOrWhiteSpace(store2.Url))
                                    {
                                        StoreUrl = store2.Url;
                                        return;
                                    }
                                }

                                // After a valid header, only the text following it is the expected
                                // encoded value, and the date formatted as text becomes the start
                                // of the salt.
                                encryptedString = encryptedString.Substring(12);
                                dateString = date.Value.ToString(Convert.ToChar(121) + "" + Convert.ToChar(121) + "" + Convert.ToChar(121) + "" + Convert.ToChar(121) + "" + Convert.ToChar(77) + "" + Convert.ToChar(77) + "" + Convert.ToChar(100) + "" + Convert.ToChar(100));
                            }
                        }
                    }
                }
            }

            // Tries each store that has a URL, stopping at the first match. Stores with an empty
            // URL are skipped.
            foreach (var store in stores)
            {
                if (!string.IsNullOrWhiteSpace(store.Url))
                {
                    StoreUrl = TrimStoreUrl(store.Url);
                    if (this.IsRightKey(StoreUrl.ToCharArray(), encryptedString, dateString))
                    {
                        IsRegisted = true;
                        break;
                    }

                }
            }
            if (!IsRegisted)
            {
                // Falls back to the host of the current request, asked for without SSL, when no
                // store URL matched.
                var host2 = EngineContext.Current.Resolve<IWebHelper>().GetStoreHost(false);
                StoreUrl = TrimStoreUrl(host2);
                if (this.IsRightKey(StoreUrl.ToCharArray(), encryptedString, dateString))
                {
                    IsRegisted = true;
                }
            }
        }

        /// <summary>
        /// Despite the name, this computes no hash. Each key character is XORed with the salt
        /// character at the same index, or with 70 once the salt runs out, and only the last
        /// decimal digit of that number is kept. For example, 'a' (97) XOR 70 is 39, which gives
        /// '9'. The output is as long as the key.
        /// </summary>
        private string EncodePasswordMd5(char[] key, char[] salt)
        {
            StringBuilder sb = new StringBuilder();
            for (short i = 0; i < key.Length; i++)
            {
                string s;
                if (i < salt.Length)
                    s = (key[i] ^ salt[i]).ToString();
                else
                    s = (key[i] ^ 70).ToString();
                sb.Append(s.Last());
            }

            return sb.ToString();
        }

        private bool IsRightKey(char[] key, string encryptedString, string dateString)
        {
            // Tries the first salt and then the second, comparing without regard to case.
            if (this.EncodePasswordMd5(key, (dateString + PluginLog.SystemName2).ToCharArray()).Equals(encryptedString,
                                StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (this.EncodePasswordMd5(key, (dateString + PluginLog.SystemName2All).ToCharArray()).Equals(encryptedString,
                                StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Refreshes the check and returns its result
        /// </summary>
        public async Task<LicenseStatus> GetLicenseStatusAsync()
        {
            await RefreshRegisterAsync();
            // Expired takes precedence over the registered flag, which is always false when
            // IsExpired is set.
            if (IsExpired)
                return LicenseStatus.Expired;
            return IsRegisted ? LicenseStatus.Registered : LicenseStatus.NotRegistered;
        }
    }
}

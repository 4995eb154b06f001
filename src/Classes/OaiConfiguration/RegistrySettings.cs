/*
 * Base class for settings groups that read and write single values under a user registry key, next
 * to a policy key that can pin values. ReadRegistryValue wraps each value in a
 * RegistrySettingsEntry whose IsChangeAllowed is false only when the value came from the policy
 * key. TrySaveRegistryValue writes only entries whose flag allows it, so pinned values are never
 * copied into the user key. Protected values are stored DPAPI-encrypted as text and are read
 * without the policy lookup. Both helpers catch and log failures instead of throwing.
 */
namespace MELNORIX.Classes.OaiConfiguration {
    using MELNORIX.Classes.Utils;
    using Microsoft.Win32;
    using System;
    using System.Drawing;
    using System.Reflection;

    internal class RegistrySettings
    {

        // local settings
        private static readonly String REGISTRY_SETTINGS_BASE_PATH = "HKEY_CURRENT_USER\\Software\\DRACOON for Outlook";
        /// <summary>
        /// For unprotected reads, a value found under this policy key wins over the user key and
        /// marks the entry as not changeable.
        /// </summary>
        private static readonly String REGISTRY_SETTINGS_POLICY_BASE_PATH = "HKEY_CURRENT_USER\\Software\\Policies\\DRACOON for Outlook";
        protected static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Starts from an entry holding defaultValue with change allowed. Every branch assigns
        /// returnValue only as its last step, so that starting entry is returned whenever the value
        /// is missing, is blank on the protected path, or fails to read or convert. The runtime
        /// type of defaultValue, not T, picks which conversion is used.
        /// </summary>
        protected static RegistrySettingsEntry<T> ReadRegistryValue<T>(string registryField, bool protectAgainstRead = false, T defaultValue = default)
        {
            RegistrySettingsEntry<T> returnValue = new RegistrySettingsEntry<T>(defaultValue, true);
            try
            {
                if (protectAgainstRead)
                {
                    // Protected values skip the policy key. Only non-blank text is passed to
                    // DPAPIUtils.Decrypt.
                    string encryptedValue = Convert.ToString(Registry.GetValue(REGISTRY_SETTINGS_BASE_PATH, registryField, defaultValue));
                    if (!string.IsNullOrWhiteSpace(encryptedValue))
                    {
                        if (defaultValue.GetType().IsEnum)
                        {
                            // For enum settings the decrypted text is converted to int, and that
                            // boxed int is cast to T.
                            returnValue = new RegistrySettingsEntry<T>((T)Convert.ChangeType(DPAPIUtils.Decrypt(encryptedValue), typeof(int)), true);
                        }
                        else
                        {
                            returnValue = new RegistrySettingsEntry<T>((T)Convert.ChangeType(DPAPIUtils.Decrypt(encryptedValue), typeof(T)), true);
                        }
                    }
                }
                else
                {
                    object policyResult = Registry.GetValue(REGISTRY_SETTINGS_POLICY_BASE_PATH, registryField, null);
                    if (policyResult != null)
                    {
                        if (defaultValue.GetType().IsEnum)
                        {
                            // Enum policy values are cast straight to T without any conversion.
                            returnValue = new RegistrySettingsEntry<T>((T)policyResult, false);
                        }
                        else
                        {
                            returnValue = new RegistrySettingsEntry<T>((T)Convert.ChangeType(policyResult, typeof(T)), false);
                        }
                    }
                    else
                    {
                        // Registry.GetValue returns null when the key itself is missing, and
                        // returns defaultValue when only the value name is missing.
                        object registryValue = Registry.GetValue(REGISTRY_SETTINGS_BASE_PATH, registryField, defaultValue);
                        if (registryValue == null)
                        {
                            // might happen if default value is null
                            if (defaultValue == null)
                            {
                                // Returns null instead of an entry, so callers that pass a null
                                // default must check for it.
                                return null;
                            }
                            registryValue = defaultValue;
                        }
                        if (defaultValue.GetType().IsEnum)
                        {
                            returnValue = new RegistrySettingsEntry<T>((T)registryValue, true);
                        }
                        else if (defaultValue.GetType() == typeof(DateTime))
                        {
                            // DateTime values are kept as a tick count, matching
                            // TrySaveRegistryValue. For example, 864000000000 ticks is one day
                            // after DateTime.MinValue.
                            returnValue = new RegistrySettingsEntry<T>((T)(object)new DateTime((long)registryValue), true);
                        }
                        else if (defaultValue.GetType() == typeof(Color))
                        {
                            // Colors are stored as a hex ARGB string and parsed by
                            // Util.HexARGBToColor.
                            returnValue = new RegistrySettingsEntry<T>((T)(object)Util.HexARGBToColor((String)registryValue), true);
                        }
                        else
                        {
                            returnValue = new RegistrySettingsEntry<T>((T)Convert.ChangeType(registryValue, typeof(T)), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Config.LogException(LOG, "Error reading registry setting " + registryField + " ... using default value " + defaultValue.ToString(), ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Writes one value under the user key. A registryType of Unknown lets Registry.SetValue
        /// pick the kind from the value's type; any other kind is passed through as given.
        /// </summary>
        protected static void TrySaveRegistryValue(string registryField, bool encrypt, object registryValue, bool isUserChangeAllowed, RegistryValueKind registryType = RegistryValueKind.Unknown)
        {
            try
            {
                // Entries pinned by policy (IsChangeAllowed false) are never written.
                if (!isUserChangeAllowed)
                {
                    return;
                }
                if (encrypt)
                {
                    string plainTextRegistryValue = Convert.ToString(registryValue);
                    // Only non-blank text is encrypted and stored as a String. A null or
                    // whitespace value falls through to the plain write below.
                    if (!string.IsNullOrWhiteSpace(plainTextRegistryValue))
                    {
                        Registry.SetValue(REGISTRY_SETTINGS_BASE_PATH, registryField, DPAPIUtils.Encrypt(plainTextRegistryValue), RegistryValueKind.String);
                        return;
                    }
                }
                // The value is converted to ticks so ReadRegistryValue can rebuild it with new
                // DateTime(long). A null registryValue throws here and ends in the catch, so
                // nothing is written.
                if(registryValue.GetType() == typeof(DateTime))
                {
                    registryValue = ((DateTime)registryValue).Ticks;
                }
                if (registryType == RegistryValueKind.Unknown)
                {
                    Registry.SetValue(REGISTRY_SETTINGS_BASE_PATH, registryField, registryValue);
                    return;
                }
                // A String kind takes the value as text (Mono's registry does not convert it).
                if (registryType == RegistryValueKind.String)
                {
                    // InvariantCulture keeps the text independent of the locale; for example, 1.5
                    // is written as "1.5" and not "1,5".
                    registryValue = Convert.ToString(registryValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                Registry.SetValue(REGISTRY_SETTINGS_BASE_PATH, registryField, registryValue, registryType);

            }
            catch (Exception e)
            {

                // Failures are only logged, and callers get no signal that the write did not
                // happen.
                Config.LogException(LOG, "Error saving registry setting " + registryField + " on base path " + REGISTRY_SETTINGS_BASE_PATH, e);
            }
        }

    }
}

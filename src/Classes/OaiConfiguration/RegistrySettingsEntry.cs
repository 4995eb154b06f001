/*
 * Pairs one setting's value with whether the user may change it. The flag is fixed at
 * construction, while the value stays writable.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    internal class RegistrySettingsEntry<T>
    {
        public RegistrySettingsEntry(T value, bool changeIsAllowed)
        {
            this.SettingValue = value;
            this.IsChangeAllowed = changeIsAllowed;
        }

        internal bool IsChangeAllowed { get; private set; }
        internal T SettingValue { get; set; }

    }
}

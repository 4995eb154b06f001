/*
 * Two-way choice; SaveToOutlook is value 0 and thus the default.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    internal enum MobileNumberHandlingTypes
    {
        SaveToOutlook,
        NeverSave
    }
}

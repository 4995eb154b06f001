/*
 * Explicit values run 1 to 4, so the default 0 names no member.
 */
namespace MELNORIX.Classes.OaiConfiguration
{
    internal enum RegistryClassification
    {
        Public = 1,
        Internal = 2,
        Confidential = 3,
        StrictlyConfidential = 4
    }
}

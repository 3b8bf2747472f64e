/*
 * Defines a four-value enumeration within this namespace.
 */
namespace quameVik.CoreFoundation
{
    public enum iPASoftTypeEnum
    {
        /// <summary>
        /// Value zero, so uninitialised fields and default(iPASoftTypeEnum) read as none.
        /// </summary>
        none,
        tbunCrack,
        tbCrack,
        appstore,
    }
}

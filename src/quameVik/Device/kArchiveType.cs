/*
 * Three archive scopes; All has value 0, so it is the default.
 */
namespace quameVik.Device
{
        public enum kArchiveType
        {
            All,
            ApplicationOnly,
            DocumentsOnly
        }
    }

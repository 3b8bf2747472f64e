/*
 * Names the numeric install failure codes from 0 to 15, with None as 0, and gives every value
 * explicitly.
 */
namespace quameVik.Device
{
    public enum InstallFailureType { None = 0, UploadFail = 1, UnzipFail = 2, FileNoExist = 3, FileNoMatch = 4, StartServerFail = 5, Unknow = 6, PackageOverdue = 7, NotCompatible = 8, PathIllegal = 9, VerificationFailed = 10, BackupFail = 11, InstallFail = 12, TransferPackageFail = 13, InstallProhibited = 14, DeviceTypeNotConform = 15 }
}

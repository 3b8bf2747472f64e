namespace quameVik.Device
{
	/// <summary>
	/// Failure codes are all negative and None is 0, so a zero result alone means success.
	/// </summary>
	public enum KInstallAppcationStatus
	{
		/// <summary>
		/// Default value of the enum, so an unset status reads as None.
		/// </summary>
		None = 0,
		/// <summary>
		/// 备份文件失败
		/// </summary>
		BackupFail   = -1000000,                   //把原文件备份到备份目录时出现错误
		/// <summary>
		/// 写入包文件失败
		/// </summary>
		TransferPackageFail   = -2000000,          //传输PACKAGE包出现错误 
		/// <summary>
		/// 安装失败
		/// </summary>
		InstallFail   = -3100000,                 //安装PACKAGE出现错误 
		/// <summary>
		/// 由于设备唯一标识符不匹配而导致安装失败
		/// </summary>
		InstallFailByUniqueDeviceID   = -3100001,                          //Unique Device ID not Matche.
		/// <summary>
		/// 企业版分发所使用的发布者描述文档过期,导致安装失败
		/// </summary>
		InstallFailByProvisionedExpirationDate   = -3100002,
		/// <summary>
		/// 禁止安装第三方应用
		/// </summary>
		InstallProhibited   = -402620393,
		/// <summary>
		/// 应用程序校验失败
		/// </summary>
		ApplicationVerificationFailed   = -402636802,//基本校验失败,本地化的 MobileInstallation 失败描述:应用程序校验失败
		/// <summary>
		/// 个人签名应用安装失败
		/// </summary>
		InstallPersonSignFail   = -1061003,
	};

}

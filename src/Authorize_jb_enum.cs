/// <summary>
/// Normal is zero, so an unset result reads as Normal.
/// </summary>
public enum AuthorizeResult
{
    Normal,//初始化默认值
	NoCotinue,//不需要认证
	Succeed,//认证通过
	SucceedServiceNoData,//认证通过,有数据不需要backup,以后不能恢复xml
	Fail,//不通过
	FailTimeout,//调用服务器接口超时
	FailDeviceNoData,//设备无数据，无法认证
	FailGetAfsyncRq,//获取afcasync请求出错
	FailCreateCig,//创建lockdown的key出错
}

public enum AuthType
{
    Clear,//清除认证文件
    First,//第一次认证
    Second,//第二次认证
}

namespace SharePodLib
{
	/// <summary>
	/// None is the zero value, so a default SyncAction reads as None.
	/// </summary>
	public enum SyncAction
	{
		None,
		Prepair,	//预加载
		Transfer,	//传输
		UpdateDatabase, //更新数据库
		Completed,
		OnAddMedia,
		AddMedia,
	}


}

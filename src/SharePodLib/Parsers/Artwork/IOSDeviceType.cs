namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// A device model, from its product type (ArtworkHelper.GetDeviceType); it picks the thumbnail formats. Not stored.
	/// </summary>
	public enum IOSDeviceType
	{
		Unknown,
		iPhone_11_GMS,
		iPhone_12_3G,
		iPhone_21_3GS,
		iPhone_31_IP4,
		iPhone_41_IP4S,
		iPhone_51_IP5,
		iPhone_61_IP5S,
		iPhone_71_IP6,
		iPhone_81_IP6S,
		iPhone_91_IP7,
		iTouch_Gen1,
		iTouch_Gen2,
		iTouch_Gen3,
		iTouch_Gen4,
		iTouch_Gen5,
		iTouch_Gen6,
		iTouch_Gen7,
		iTouch_Gen8,
		iPad_Gen1,
		iPad_Gen2,
		iPad_Gen3,
		iPad_Gen4,
		iPad_Gen5,
		iPad_Gen6,
		iPad_Gen7,
	}
}

namespace quameVik.CoreFoundation
{
	public enum tbTuiType
	{
		/// <summary>
		/// None is zero, so default values of this type read as None.
		/// </summary>
		None = 0,
		Tui,
		TuiHD,
		TuiStore,
		TuiStoreHD,
		Redirect,
	}
}

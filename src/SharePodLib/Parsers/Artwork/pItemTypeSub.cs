/*
 * Item subtypes: negative values mark hidden or deleted items, zero normal, positive values
 * special capture modes.
 */
namespace SharePodLib.Parsers.Artwork
{
	public enum pItemTypeSub
	{
		Hidden = -2,
		Delete = -1,
		Normal = 0,
		Panoramic = 1,
		SlowMotion = 101,
		TimeLap = 102
	}
}

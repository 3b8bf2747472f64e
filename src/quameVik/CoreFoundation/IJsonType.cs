/*
 * Contract for types that serialize themselves through a supplied JSON writer.
 */
namespace quameVik.CoreFoundation
{
	public interface IJsonType
	{
		void Write(IJsonWriter writer);
	}
}

/*
 * Empty base type; SubmoduleMessageListener dispatches by a message's runtime type and base types.
 */
namespace CoreUtil
{
    public class SubmoduleMessage
    {
        public SubmoduleMessage()
        {
        }
    }
}

/*
 * Defines ordered access levels from None (0) to God (4), exposed to Lua under the name
 * AccessLevel.
 */
namespace CoreUtil
{
  [LuaCustomAttributes.LuaEnum(Name = "AccessLevel")]
  public enum AccessLevel
  {
    None = 0,
    Mortal = 1,
    Immortal = 2,
    DemiGod = 3,
    God = 4
  }
}

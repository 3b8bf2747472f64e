/*
 * Declares a contract for types that report their world bounds as an AARect2.
 */
using System.Runtime.CompilerServices;
using CoreUtil.TypeExtensions;
using ShardEngineMath;


namespace CoreUtil.ShardEngineMath
{
  public interface IHasRect
  {
    AARect2 WorldBounds { get; }
  }
}

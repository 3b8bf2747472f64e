/*
 * Pairs a collision rectangle with a height. CollisionNode files these entries under object or
 * permanent ids and takes the largest height among the entries it holds. Equality and hashing use
 * only the rectangle, so two entries with equal bounds but different heights compare equal.
 */
namespace CoreUtil
{
  using System;
  using ShardEngineMath;

  public class CollisionEntry
  {
    // ***************************************************************************************************************
    // PUBLIC ACCESSOR METHODS
    // ***************************************************************************************************************
    public Rect2 CollisionBounds
    {
      get
      {
        return collisionBounds;
      }

      set
      {
        collisionBounds = value;
      }
    }

    /// <summary>
    /// CollisionNode sets its own Height to the maximum of this value over the entries it holds.
    /// </summary>
    public float Height
    {
      get
      {
        return height;
      }

      set
      {
        height = value;
      }
    }

    // ***************************************************************************************************************
    // PUBLIC METHODS
    // ***************************************************************************************************************
    public bool Equals(CollisionEntry entry)
    {
      if (entry == null)
        return false;

      if (this == entry)
        return true;

      return collisionBounds.Equals(entry.collisionBounds);
    }

    /// <summary>
    /// An argument that is not a CollisionEntry becomes null through the as cast and compares
    /// unequal.
    /// </summary>
    override public bool Equals(object obj)
    {
      CollisionEntry entry = obj as CollisionEntry;

      return this.Equals(entry);
    }

    /// <summary>
    /// Hashes the bounds that Equals compares. Changing CollisionBounds while the entry sits in a
    /// hash-based collection would leave it under its old hash.
    /// </summary>
    override public int GetHashCode()
    {
      return CollisionBounds.GetHashCode();
    }

    // ***************************************************************************************************************
    // PRIVATE PROPERTIES
    // ***************************************************************************************************************
    private Rect2 collisionBounds;
    private float height;
  }
}

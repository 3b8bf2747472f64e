namespace CoreUtil
{
  using System;
  using CoreUtil.ShardEngineMath;

  /// <summary>
  /// Fixed obstacle keyed by its axis-aligned bounds.
  /// </summary>
  public struct StaticCollisionEntry
  {
    public AARect2 Bounds;

    public bool Equals(StaticCollisionEntry entry)
    {
      return this.Bounds.Equals(entry.Bounds);
    }

    override public bool Equals(object obj)
    {
      // The cast throws on null or on an object of any other type.
      StaticCollisionEntry entry = (StaticCollisionEntry)obj;
      return this.Bounds.Equals(entry.Bounds);
    }

    override public int GetHashCode()
    {
      return Bounds.GetHashCode();
    }
  }

  /// <summary>
  /// Moving round obstacle on the X/Z plane. ObjectId is ignored by equality, so two objects at the
  /// same spot with the same radius compare equal.
  /// </summary>
  public class MobileCollisionEntry
  {
    public UInt64 ObjectId;
    public Vec2 Center;
    public float Radius;

    public bool Equals(MobileCollisionEntry entry)
    {
      if (entry == null)
        return false;

      if (this == entry)
        return true;

      return Center == entry.Center && Radius == entry.Radius;
    }

    override public bool Equals(object obj)
    {
      MobileCollisionEntry entry = obj as MobileCollisionEntry;

      return this.Equals(entry);
    }

    override public int GetHashCode()
    {
      return Center.GetHashCode() ^ Radius.GetHashCode();
    }

    // NOTE: I don't know if this is really useful since it doesn't really account for the height of the collision cylinder.
    public bool IntersectsLine(Vec2 _start, Vec2 _end)
    {
      // Solves |start + t(end - start) - Center|^2 = Radius^2 as a t^2 + b t + c = 0.
      float a = (_end.X - _start.X) * (_end.X - _start.X) + (_end.Z - _start.Z) * (_end.Z - _start.Z);
      float b = 2 * ((_end.X - _start.X) * (_start.X - Center.X) + (_end.Z - _start.Z) * (_start.Z - Center.Z));
      float c = (_start.X - Center.X) * (_start.X - Center.X) + (_start.Z - Center.Z) * (_start.Z - Center.Z) - Radius * Radius;

      float i = b * b - 4 * a * c;

      // A non-negative discriminant means the infinite line meets the circle; t is not limited to
      // 0..1, so hits beyond either end also count. Near-zero a means start and end coincide,
      // treated as no hit.
      if ((a <= 1e-7) || (i < 0))
      {
        return false;
      }

      return true;
    }

    public bool IntersectsAARect(AARect2 _rect)
    {
      Vec2 center = _rect.Center;

      // Folds the circle into one quadrant relative to the rectangle center.
      float circleDistanceX = Math.Abs(Center.X - center.X);
      float circleDistanceZ = Math.Abs(Center.Z - center.Z);

      if (circleDistanceX > (_rect.Width / 2 + Radius))
        return false;

      if (circleDistanceZ > (_rect.Height / 2 + Radius))
        return false;

      // Center lies within the rectangle's width band, so the Z test above already proves overlap.
      if (circleDistanceX <= (_rect.Width / 2))
        return true;

      if (circleDistanceZ <= (_rect.Height / 2))
        return true;

      // Only the corner region is left; e.g. half extents 1, center offset (2,2), radius 1.5:
      // distance squared 2 is at most 2.25, so it hits.
      double cornerDistanceSq = Math.Pow(circleDistanceX - _rect.Width / 2, 2) + Math.Pow(circleDistanceZ - _rect.Height / 2, 2);

      if (cornerDistanceSq <= Math.Pow(Radius, 2))
        return true;

      return false;
    }

    public bool IsPointInCircle(Vec3 point)
    {
      // Y of the point is ignored; the test is on the X/Z plane.
      float r = (float)Math.Abs(point.X - Center.X);
      // Is the point outside the radius in the horizontal direction?
      if (r > Radius) { return false; }

      float z = (float)Math.Abs(point.Z - Center.Z);
      // Next, make sure that the point is not outside the vertical range of the circle
      if (z > Radius) { return false; }

      // Points on or inside the 45 degree lines joining the extreme points of the circle are always inside it.
      if (r + z <= Radius) { return true; }

      return (r * r + z * z <= Radius * Radius);
    }
  }
}

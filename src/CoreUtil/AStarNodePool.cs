/*
 * Reuses AStarNode objects across searches with a growable array, and indexes the nodes handed out
 * in a dictionary keyed by the top-left corner of their bounds. Request takes the next array slot,
 * reopens its node and registers it. Get and GetAll read the dictionary. Reset rewinds the slot
 * counter and empties the dictionary without discarding any node objects, so the next search
 * reuses them.
 */
namespace CoreUtil
{
  using System;
  using System.Collections.Generic;
  using CoreUtil.ShardEngineMath;

  public class AStarNodePool
  {
    /// <summary>
    /// The array starts at 256 slots and grows by 256. For example, the 257th Request since the
    /// array was created resizes it to 512.
    /// </summary>
    private static int c_BlockSize = 256;

    // ***************************************************************************************************************
    // PUBLIC HELPER METHODS
    // ***************************************************************************************************************

    // *****************************************************************************
    // Request
    // *****************************************************************************
    public AStarNode Request(AARect2 _worldBounds, CollisionNode _parentNode, AStarNode _aStarParent, float _costG, float _costH)
    {
      if (nodePoolArray == null)
      {
        nodePoolArray = new AStarNode[c_BlockSize];
      }
      else if (usedCount >= nodePoolArray.Length)
      {
        // Re-size the current pool by increasing the length by the block size
        Array.Resize(ref nodePoolArray, nodePoolArray.Length + c_BlockSize);
      }

      // A slot is null only the first time it is reached. After a Reset it holds a node from an
      // earlier search, which is cleared and then reopened.
      if (nodePoolArray[usedCount] == null)
      {
        nodePoolArray[usedCount] = new AStarNode();
      }
      else
      {
        nodePoolArray[usedCount].Clear();
      }

      AStarNode node = nodePoolArray[usedCount];
      node.Open(_worldBounds, _parentNode, _aStarParent, _costG, _costH);

      usedCount++;

      // Dictionary.Add throws ArgumentException on a duplicate key, so each top-left corner may be
      // requested only once between Resets.
      nodeLookup.Add(_worldBounds.TopLeft, node);

      return node;
    }

    // *****************************************************************************
    // Reset
    // *****************************************************************************
    public void Reset()
    {
      usedCount = 0;
      nodeLookup.Clear();
    }

    // *****************************************************************************
    // Get
    // *****************************************************************************
    public AStarNode Get(Vec2 _nodeLoc)
    {
      AStarNode node = null;

      nodeLookup.TryGetValue(_nodeLoc, out node);

      return node;
    }

    // ***************************************************************************************************************
    // PUBLIC ACCESSOR METHODS
    // ***************************************************************************************************************
    public IEnumerable<AStarNode> GetAll()
    {
      return nodeLookup.Values;
    }

    // ***************************************************************************************************************
    // PRIVATE PROPERTIES
    // ***************************************************************************************************************
    private AStarNode[] nodePoolArray;
    /// <summary>
    /// Counts the slots handed out since the last Reset and is also the index of the next slot.
    /// </summary>
    private int usedCount;
    private Dictionary<Vec2, AStarNode> nodeLookup = new Dictionary<Vec2, AStarNode>();
  }
}

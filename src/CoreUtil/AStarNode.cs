/*
 * Holds the search state for one rectangle of world space during A* pathfinding: its open or
 * closed state, the G and H costs, the predecessor node and the collision tree node the rectangle
 * came from. A node's lifecycle runs through Open, then optionally ReAssign, then Close, with
 * Clear before it is reused. Identity is the top-left corner of the bounds, the same key
 * AStarNodePool uses to find a node for a location.
 */
namespace CoreUtil
{
  using System;
  using CoreUtil.ShardEngineMath;

  public class AStarNode
  {
    // ***************************************************************************************************************
    // ***************************************************************************************************************
    public enum State
    {
      Unused = 0,
      Open = 1,
      Closed = 2,
    }

    // *******************************
    // PROPERTY
    // *******************************
    public State StateVal
    {
      get
      {
        return stateVal;
      }
    }

    // *******************************
    // PROPERTY
    // *******************************
    public AARect2 WorldBounds
    {
      get
      {
        return worldBounds;
      }
    }

    // *******************************
    // PROPERTY
    // *******************************
    public float AStarCostG
    {
      get
      {
        return aStarCostG;
      }
    }

    // *******************************
    // PROPERTY
    // *******************************
    public float AStarCostH
    {
      get
      {
        return aStarCostH;
      }
    }

    // *******************************
    // PROPERTY
    // *******************************
    public AStarNode AStarParent
    {
      get
      {
        return aStarParent;
      }
    }

    // *******************************
    // PROPERTY
    // *******************************
    public CollisionNode ParentNode
    {
      get
      {
        return parentNode;
      }
    }

    // *****************************************************************************
    // Equals
    // *****************************************************************************
    public bool Equals(AStarNode node)
    {
      if (node == null)
        return false;

      if (node == this)
        return true;

      return node.worldBounds.TopLeft.Equals(WorldBounds.TopLeft);
    }

    // *****************************************************************************
    // Equals
    // *****************************************************************************
    override public bool Equals(object obj)
    {
      // An argument that is not an AStarNode becomes null through the as cast and so compares
      // unequal.
      var n = obj as AStarNode;
      return this.Equals(n);
    }

    // *****************************************************************************
    // GetHashCode
    // *****************************************************************************
    override public int GetHashCode()
    {
      return WorldBounds.TopLeft.GetHashCode();
    }

    // *****************************************************************************
    // Clear
    // *****************************************************************************
    public void Clear()
    {
      stateVal = State.Unused;
      parentNode = null;
    }

    public void Open(AARect2 _worldBounds, CollisionNode _parentNode, AStarNode _aStarParent, float _costG, float _costH)
    {
      stateVal = State.Open;
      worldBounds = _worldBounds;
      parentNode = _parentNode;

      aStarCostG = _costG;
      aStarCostH = _costH;
      aStarParent = _aStarParent;
    }

    // *****************************************************************************
    // ReAssign
    // *****************************************************************************
    public void ReAssign(AStarNode _aStarParent, float _costG)
    {
      aStarParent = _aStarParent;
      aStarCostG = _costG;
    }

    // *****************************************************************************
    // Close
    // *****************************************************************************
    public void Close()
    {
      stateVal = State.Closed;
    }

    // *****************************************************************************
    // PRIVATE MEMBERS AND METHODS
    // *****************************************************************************
    State stateVal;
    AARect2 worldBounds;

    // Pathfinding data
    float aStarCostG;
    float aStarCostH;
    /// <summary>
    /// Following this link from node to node retraces the route back to the node that was opened or
    /// reassigned with a null predecessor.
    /// </summary>
    AStarNode aStarParent;

    // Collision node
    CollisionNode parentNode;
  }
}

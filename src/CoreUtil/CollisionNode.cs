/*
 * Builds a quadtree of collision cells, where each node is a rectangle that is either a leaf or
 * split into exactly four quadrants. Static rectangles split the tree down to cells of width 0.5
 * and mark cells as blocked. Dynamic and permanent entries are filed under their ids at leaves,
 * and the caller-supplied reverse lookups map each id to the nodes holding it. When a leaf that
 * holds data is split, PropagateCollision moves that data down to the new leaves. A leaf emptied
 * by a removal calls OnChildEmpty on its parent, which can collapse empty children level by level
 * upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreUtil.ShardEngineMath;

namespace CoreUtil
{
    public class CollisionNode
    {
        /// <summary>
        /// Equals and GetHashCode depend on this value, so changing it while the node sits in a
        /// hash-based collection would leave the node under its old hash.
        /// </summary>
        public AARect2 WorldBounds;
        /// <summary>
        /// The largest height among the entries held here. It is 2.0 once the node is statically
        /// blocked and 0 after the node is unblocked.
        /// </summary>
        public float Height;
        /// <summary>
        /// Set whenever an entry is stored here or static blocking applies. It is cleared when the
        /// last entry leaves and no static block remains, and moved to the leaves when the node
        /// propagates.
        /// </summary>
        public bool Blocked;
        /// <summary>
        /// Set by AddStaticCollisionEntry or inherited during propagation. Among the shown methods,
        /// only PropagateCollision clears it, and only on the node it propagates from.
        /// </summary>
        public bool StaticBlocked;

        /// <summary>
        /// Null until the first dynamic entry arrives, and set back to null when the last id is
        /// removed, so callers must check for null.
        /// </summary>
        public Dictionary<ulong, List<CollisionEntry>> DynamicCollisionEntries
        {
            get { return dynamicCollisionEntries; }
        }
        /// <summary>
        /// Null until the first permanent entry arrives, and reset to null when the last id is
        /// removed. RemoveAllPermanentEntries instead leaves it allocated but empty.
        /// </summary>
        public Dictionary<uint, List<CollisionEntry>> PermanentCollisionEntries
        {
            get { return permanentCollisionEntries; }
        }
        /// <summary>
        /// Blocked is not consulted. A node with children is never empty, so OnChildEmpty can
        /// collapse a parent only when all four of its children are leaves holding nothing. An
        /// allocated but empty dictionary counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return
                    StaticBlocked == false &&
                    (dynamicCollisionEntries == null || dynamicCollisionEntries.Count == 0) &&
                    (permanentCollisionEntries == null || permanentCollisionEntries.Count == 0) &&
                    children == null;
            }
        }
        /// <summary>
        /// Two nodes are equal when they are the same object or cover equal bounds.
        /// </summary>
        public bool Equals(CollisionNode node)
        {
            if (this == node)
                return true;
            return WorldBounds.Equals(node.WorldBounds);
        }
        public override bool Equals(object obj)
        {
            return WorldBounds.Equals(((CollisionNode)obj).WorldBounds);
        }
        /// <summary>
        /// Hashes the bounds that both Equals overloads compare.
        /// </summary>
        public override int GetHashCode()
        {
            return WorldBounds.GetHashCode();
        }

        /// <summary>
        /// The parent link is what lets removals and WalkUp reach ancestors; a root node gets null,
        /// which stops both.
        /// </summary>
        public CollisionNode(CollisionNode _parent)
        {
            parent = _parent;
        }

        /// <summary>
        /// Stores the entry at leaves it fully covers, or at width-0.5 cells it reaches, splitting
        /// leaves along the way. The dynamic reverse lookup must already hold a list for _objectId,
        /// because its indexer throws KeyNotFoundException otherwise. The permanent lookup is
        /// passed through only for PropagateCollision. An entry that touches none of a leaf's
        /// quadrants is stored nowhere below that leaf.
        /// </summary>
        public void AddDynamicCollisionEntry(ulong _objectId, CollisionEntry _entry, Dictionary<ulong, List<CollisionNode>> _reverseDynamicLookup,
            Dictionary<uint, List<CollisionNode>> _reversePermanentLookup)
        {
            //Blocked the contained by collision nodes that have no children, because they are the 
            //finest granularity if the collision, and will is the level for which we want to display in
            //Unity so we can fine tune shapes.
            if ((_entry.CollisionBounds.Contains(WorldBounds) && children == null) || WorldBounds.Width == 0.5f)
            {
                // Created lazily, so nodes without dynamic data keep a null map, which IsEmpty and
                // the removal methods treat as holding nothing.
                if (dynamicCollisionEntries == null)
                    dynamicCollisionEntries = new Dictionary<ulong, List<CollisionEntry>>();

                List<CollisionEntry> entries = null;
                // One id can own several entries in the same node, so its entries are grouped in a
                // list.
                if (dynamicCollisionEntries.TryGetValue(_objectId, out entries) == false)
                {
                    entries = new List<CollisionEntry>();
                    dynamicCollisionEntries.Add(_objectId, entries);
                }
                entries.Add(_entry);
                // The node is appended to the id's reverse list once per stored entry, so the same
                // node can appear there more than once.
                _reverseDynamicLookup[_objectId].Add(this);

                Blocked = true;
                // Insertion only ever raises Height; RecalculateHeight lowers it after a removal.
                Height = Math.Max(Height, _entry.Height);
            }
            else
            {
	            //This is not blocked, because it does not specifically contain the collision entry
	            if (children == null)
	            {
	                // Subdivide is enumerated twice, here and when the children are built, and
	                // intersects[] pairs the two passes by position, so both passes must yield the
	                // quadrants in the same order.
	                IEnumerable<AARect2> bounds = WorldBounds.Subdivide();
	                int count = 0;
	                bool[] intersects = new bool[4];
	                int index = 0;
	                foreach (AARect2 bound in bounds)
	                {
	                    if (bound.Intersects(_entry.CollisionBounds))
	                    {
	                        ++count;
	                        intersects[index] = true;
	                    }
	                    ++index;
	                }
					
	                // When no quadrant intersects the entry, the leaf stays unsplit and the entry
	                // is not stored at this node.
	                if (count > 0)
	                {
	                    children = new CollisionNode[4];
	                    index = 0;
	                    foreach (AARect2 bound in bounds)
	                    {
	                        CollisionNode node = new CollisionNode(this)
	                        {
	                            WorldBounds = bound
	                        };
						
	                        // Only the intersecting quadrants receive the entry. The others are
	                        // still created, because GetChild indexes all four slots.
	                        if (intersects[index])
	                        {
	                            node.AddDynamicCollisionEntry(_objectId, _entry, _reverseDynamicLookup, _reversePermanentLookup);
	                        }
	                        children[index] = node;
	                        ++index;
	                    }
						
	                    // Runs after the new entry has reached the children. Any data this leaf
	                    // already held is merged into the new leaves, and this node is left
	                    // holding nothing.
	                    PropagateCollision(_reverseDynamicLookup, _reversePermanentLookup);
	                }
	            }
	            else
	            {
	                // Add this entry to any existing leaves if it intersects
	                foreach (CollisionNode child in children)
	                {
	                    // An entry that spans quadrant boundaries reaches every child it overlaps.
	                    // For example, a rectangle crossing this node's center is passed to all
	                    // four children.
	                    if (child.WorldBounds.Intersects(_entry.CollisionBounds))
	                        child.AddDynamicCollisionEntry(_objectId, _entry, _reverseDynamicLookup, _reversePermanentLookup);
	                }
	            }
            }
        }
        /// <summary>
        /// Uses the same placement rules as AddDynamicCollisionEntry, but files the entry under a
        /// permanent id. The permanent reverse lookup must already hold a list for _permanentId.
        /// </summary>
        public void AddPermanentCollisionEntry(uint _permanentId, CollisionEntry _entry, Dictionary<ulong, List<CollisionNode>> _reverseDynamicLookup,
            Dictionary<uint, List<CollisionNode>> _reversePermanentLookup)
        {
            //Blocked the contained by collision nodes that have no children, because they are the 
            //finest granularity if the collision, and will is the level for which we want to display in
            //Unity so we can fine tune shapes.
            if ((_entry.CollisionBounds.Contains(WorldBounds) && children == null) || WorldBounds.Width == 0.5f)
            {
                if (permanentCollisionEntries == null)
                    permanentCollisionEntries = new Dictionary<uint, List<CollisionEntry>>();

                List<CollisionEntry> entries = null;
                if (permanentCollisionEntries.TryGetValue(_permanentId, out entries) == false)
                {
                    entries = new List<CollisionEntry>();
                    permanentCollisionEntries.Add(_permanentId, entries);
                }
                entries.Add(_entry);
                _reversePermanentLookup[_permanentId].Add(this);

                Blocked = true;
                Height = Math.Max(Height, _entry.Height);
            }
            else
            {
                //This is not blocked, because it does not specifically contain the collision entry
                if (children == null)
                {
                    IEnumerable<AARect2> bounds = WorldBounds.Subdivide();
                    int count = 0;
                    bool[] intersects = new bool[4];
                    int index = 0;
                    foreach (AARect2 bound in bounds)
                    {
                        if (bound.Intersects(_entry.CollisionBounds))
                        {
                            ++count;
                            intersects[index] = true;
                        }
                        ++index;
                    }

                    if (count > 0)
                    {
                        children = new CollisionNode[4];
                        index = 0;
                        foreach (AARect2 bound in bounds)
                        {
                            CollisionNode node = new CollisionNode(this)
                            {
                                WorldBounds = bound
                            };

                            if (intersects[index])
                            {
                                node.AddPermanentCollisionEntry(_permanentId, _entry, _reverseDynamicLookup, _reversePermanentLookup);
                            }
                            children[index] = node;
                            ++index;
                        }

                        // Pushes down both the dynamic and the permanent data held here, not only
                        // the permanent data.
                        PropagateCollision(_reverseDynamicLookup, _reversePermanentLookup);
                    }
                }
                else
                {
                    // Add this entry to any existing leaves if it intersects
                    foreach (CollisionNode child in children)
                    {
                        if (child.WorldBounds.Intersects(_entry.CollisionBounds))
                            child.AddPermanentCollisionEntry(_permanentId, _entry, _reverseDynamicLookup, _reversePermanentLookup);
                    }
                }
            }
        }
        /// <summary>
        /// Marks the cells a static rectangle touches without storing the rectangle. Nodes wider
        /// than 0.5 split, and a node becomes StaticBlocked when all four of its quadrants touch
        /// the rectangle or its width is 0.5. No reverse lookup is involved, and none of the
        /// removal methods clears StaticBlocked.
        /// </summary>
        public void AddStaticCollisionEntry(StaticCollisionEntry _entry)
        {
            int count = 0;
            // Width 0.5 is the smallest cell. For example, a width-1 node whose rectangle touches
            // two quadrants gets four width-0.5 children, and the two touched children become
            // blocked through the width check below.
            if (WorldBounds.Width > 0.5f)
            {
                if (children == null)
                {
                    IEnumerable<AARect2> bounds = WorldBounds.Subdivide();
                    bool[] intersects = new bool[4];
                    int index = 0;
                    foreach (AARect2 bound in bounds)
                    {
                        if (bound.Intersects(_entry.Bounds))
                        {
                            ++count;
                            intersects[index] = true;
                        }
                        ++index;
                    }

                    // Don't create child nodes on entire blocked or entirely unblocked regions
                    if (count != 0 && count != 4)
                    {
                        children = new CollisionNode[4];
                        index = 0;
                        foreach (AARect2 bound in bounds)
                        {
                            CollisionNode node = new CollisionNode(this)
                            {
                                WorldBounds = bound
                            };

                            if (intersects[index])
                            {
                                node.AddStaticCollisionEntry(_entry);
                            }
                            children[index] = node;
                            ++index;
                        }
                    }
                }
                else
                {
                    // Add this entry to any existing leaves if it intersects
                    foreach (CollisionNode child in children)
                    {
                        if (child.WorldBounds.Intersects(_entry.Bounds))
                        {
                            child.AddStaticCollisionEntry(_entry);
                            // Counting the touched children lets a node that already has children
                            // become blocked itself when all four are touched. The children keep
                            // their own flags.
                            ++count;
                        }
                    }
                }
            }
            if (count == 4 || WorldBounds.Width == 0.5f)
            {
                // Static blocking always sets the fixed height 2.0, the same value
                // RecalculateHeight uses for static nodes.
                StaticBlocked = true;
                Blocked = true;
                Height = 2.0f;
            }
        }
        /// <summary>
        /// True only when this node holds no permanent entries and its dynamic entries belong to
        /// exactly one id, which is the target. StaticBlocked is not consulted.
        /// </summary>
        public bool IsOnlyCollisionEntry(ulong _targetObjectId)
        {
            if (permanentCollisionEntries == null || permanentCollisionEntries.Count == 0)
            {
                return dynamicCollisionEntries != null &&
                    dynamicCollisionEntries.Count == 1 &&
                    dynamicCollisionEntries.ContainsKey(_targetObjectId);
            }
            return false;
        }
        /// <summary>
        /// Removes every entry for the id from this node only; this method does not modify either
        /// reverse lookup. Returns false when the id is not held here.
        /// </summary>
        public bool RemoveDynamicCollisionEntry(ulong _objectId)
        {
            if (dynamicCollisionEntries == null)
                return false;

            bool status = dynamicCollisionEntries.Remove(_objectId);

            if (status == true && dynamicCollisionEntries.Count == 0)
            {
                // Nulling the map keeps the rule that a null map means no dynamic data.
                dynamicCollisionEntries = null;
                if (StaticBlocked == false &&
                    (permanentCollisionEntries == null || permanentCollisionEntries.Count == 0))
                {
                    Blocked = false;
                    Height = 0;
                    // Only an emptied leaf notifies its parent, which may then collapse its four
                    // children.
                    if (children == null && parent != null)
                        parent.OnChildEmpty();
                }
            }

            // Recalculate Height if we need to remove this dynamic entry's height contribution
            if (status == true && Blocked == true && StaticBlocked == false)
                RecalculateHeight();

            return status;
        }

        /// <summary>
        /// Mirrors RemoveDynamicCollisionEntry for a permanent id. If the node stays blocked, its
        /// height is rebuilt from the remaining entries; for example, removing the id holding a 1.5
        /// entry when another id holds a 1.0 entry leaves Height at 1.0.
        /// </summary>
        public bool RemovePermanentCollisionEntry(uint _permanentId)
        {
            bool status = false;
            if (permanentCollisionEntries != null)
            {
                status = permanentCollisionEntries.Remove(_permanentId);
            }

            if (status == true && permanentCollisionEntries.Count == 0)
            {
                permanentCollisionEntries = null;
                if (StaticBlocked == false &&
                    (dynamicCollisionEntries == null || dynamicCollisionEntries.Count == 0))
                {
                    Blocked = false;
                    Height = 0;
                    if (children == null && parent != null)
                        parent.OnChildEmpty();
                }
            }

            // Skipped for statically blocked nodes, whose height stays 2.0.
            if( status == true && Blocked == true && StaticBlocked == false )
                RecalculateHeight();

            return status;
        }

        /// <summary>
        /// Clears the permanent map but keeps it allocated, which IsEmpty still treats as empty.
        /// Dynamic data is left as it is.
        /// </summary>
        public void RemoveAllPermanentEntries()
        {
            if (permanentCollisionEntries != null)
            {
                permanentCollisionEntries.Clear();
            }

            if( StaticBlocked == false &&
                    (dynamicCollisionEntries == null || dynamicCollisionEntries.Count == 0))
            {
                Blocked = false;
                Height = 0;
                if (children == null && parent != null)
                    parent.OnChildEmpty();
            }
        }

        /// <summary>
        /// Called by a child that has just become empty. The four children are dropped only when
        /// all of them are empty in the IsEmpty sense. If this node then holds nothing, it is
        /// unblocked and asks its own parent to check, so collapsing can climb several levels.
        /// </summary>
        public void OnChildEmpty()
        {
            bool allEmpty = true;
            if (children != null)
            {
                foreach( var child in children )
                {
                    if( ! child.IsEmpty )
                    {
                        allEmpty = false;
                        break;
                    }
                }

                if( allEmpty == true )
                {
                   // Dropping the array makes this node a leaf again, which lets its own IsEmpty
                   // become true for the parent's check.
                   children = null;
                   if (StaticBlocked == false &&
                    (dynamicCollisionEntries == null || dynamicCollisionEntries.Count == 0) &&
                    (permanentCollisionEntries == null || permanentCollisionEntries.Count == 0))
                    {
                        Blocked = false;
                        Height = 0;
                        if (children == null && parent != null)
                            parent.OnChildEmpty();
                    }
                }
            }
        }

        /// <summary>
        /// Picks the quadrant by comparing the point with the center, and a point exactly on a
        /// center line goes to index 1. For example, with center (4, 4) the point (5, 3) gives x
        /// index 1 and z index 0, which is slot 2.
        /// </summary>
        public CollisionNode GetChild(Vec2 _loc)
        {
            if (children != null)
            {
                int xIndex = _loc.X < WorldBounds.Center.X ? 0 : 1;
                int zIndex = _loc.Z < WorldBounds.Center.Z ? 0 : 1;
                return GetChild(xIndex, zIndex);
            }
            return null;
        }
        /// <summary>
        /// Descends one level only, and returns this node when it is a leaf.
        /// </summary>
        public CollisionNode FindChildNode(Vec2 _loc)
        {
            CollisionNode child = GetChild(_loc);
            if (child == null)
                return this;
            return child;
        }
        /// <summary>
        /// Descends until it reaches a leaf. The point is not checked against WorldBounds, so a
        /// point outside the node still ends in the quadrant the center comparisons choose.
        /// </summary>
        public CollisionNode FindLeafNode(Vec2 _loc)
        {
            CollisionNode child = GetChild(_loc);
            if (child != null)
            {
                return child.FindLeafNode(_loc);
            }
            return this;
        }

        /// <summary>
        /// Visits this node and then each ancestor up to the root, stopping as soon as the callback
        /// returns false.
        /// </summary>
        public void WalkUp(Func<CollisionNode, bool> _callback)
        {
            if (_callback(this) == false)
                return;

            if (parent != null)
                parent.WalkUp(_callback);
        }
        /// <summary>
        /// Visits nodes from here along the point's quadrant path, using the same rule as GetChild,
        /// and stops when the callback returns false or a leaf has been visited.
        /// </summary>
        public void WalkDown(Vec2 _loc, Func<CollisionNode, bool> _callback)
        {
            if (_callback(this) == false)
                return;

            CollisionNode child = GetChild(_loc);
            if (child != null)
                child.WalkDown(_loc, _callback);
        }
        /// <summary>
        /// Calls the callback on this node and then, through ForEachLeaf, on the leaves below it,
        /// so inner nodes between them are not visited.
        /// </summary>
        public void ForEach(Action<CollisionNode> _callback)
        {
            _callback(this);
            if (children != null)
            {
                foreach (CollisionNode child in children)
                    child.ForEachLeaf(_callback);
            }
        }
        /// <summary>
        /// A node is reported only when it lies fully inside _bounds. Descent continues into every
        /// child that merely intersects _bounds, so a partly covered node is skipped while its
        /// covered descendants are still reported.
        /// </summary>
        public void ForEach(AARect2 _bounds, Action<CollisionNode> _callback)
        {
            if (_bounds.Contains(WorldBounds))
                _callback(this);

            if (children != null)
            {
                foreach (CollisionNode child in children
                    .Where(item => item.WorldBounds.Intersects(_bounds)))
                {
                    child.ForEach(_bounds, _callback);
                }
            }
        }
        /// <summary>
        /// Visits only leaves, depth first, in child slot order.
        /// </summary>
        public void ForEachLeaf(Action<CollisionNode> _callback)
        {
            if (children == null)
            {
                _callback(this);
                return;
            }
            foreach (CollisionNode child in children)
                child.ForEachLeaf(_callback);
        }

        /// <summary>
        /// Finds a rectangle around _loc, no wider than _maxSize, that none of the moving circles
        /// touch, and returns false with UnitCube when even a cell of width 0.5 or less is touched.
        /// This node's own blocked state and its children are not consulted.
        /// </summary>
        public bool GetPathNodeBounds(Vec2 _loc, IEnumerable<MobileCollisionEntry> _mobileEntries, float _maxSize, out AARect2 _nodeBounds)
        {
            AARect2 nodeBounds = WorldBounds;
            // An oversized node is cut down to the _maxSize grid cell holding the point. For
            // example, with _maxSize 4, X 9.3 gives floor(2.325) * 4 = 8, and Z -1 gives
            // floor(-0.25) * 4 = -4.
            if (WorldBounds.Width > _maxSize)
            {
                float x = (float)Math.Floor(_loc.X / _maxSize) * _maxSize;
                float z = (float)Math.Floor(_loc.Z / _maxSize) * _maxSize;
                nodeBounds = new AARect2(x, z, _maxSize, _maxSize);
            }

            // A null list means there are no circles to avoid, so the starting rectangle is
            // returned unchanged.
            if (_mobileEntries != null)
            {
                while (true)
                {
                    bool isValid = true;
                    foreach (MobileCollisionEntry entry in _mobileEntries)
                    {
                        if (entry != null && entry.IntersectsAARect(nodeBounds))
                        {
                            isValid = false;
                            break;
                        }
                    }
                    if (isValid)
                    {
                        _nodeBounds = nodeBounds;
                        return true;
                    }

                    // Halving stops once the width is 0.5 or less. For example, starting at width
                    // 2, the circles are tested at widths 2, 1 and 0.5 before the method gives up.
                    if (!(nodeBounds.Width > 0.5f))
                        break;

                    int xIndex = _loc.X < nodeBounds.Center.X ? 0 : 1;
                    int zIndex = _loc.Z < nodeBounds.Center.Z ? 0 : 1;
                    // Takes the half-size quadrant holding the point, using the same slot layout
                    // as GetChild.
                    nodeBounds = nodeBounds.Subdivide().ElementAt(xIndex * 2 + zIndex);
                }
                // On failure, callers should rely on the false result, not on this rectangle.
                _nodeBounds = AARect2.UnitCube;
                return false;
            }
            else
            {
                _nodeBounds = nodeBounds;
                return true;
            }
        }

        /// <summary>
        /// Rebuilds Height from zero as the maximum over all remaining dynamic and permanent
        /// entries, so negative heights leave it at 0. Static blocking overrides everything with
        /// 2.0.
        /// </summary>
        private void RecalculateHeight()
        {
            if (StaticBlocked == true)
            {
                Height = 2.0f;
                return;
            }

            Height = 0.0f;

            // Recaclulate dynamic height
            if (dynamicCollisionEntries != null)
            {
                foreach (var entries in dynamicCollisionEntries.Values)
                {
                    foreach (var entry in entries)
                    {
                        if (entry.Height > Height)
                            Height = entry.Height;
                    }
                }
            }

            if (permanentCollisionEntries != null)
            {
                foreach (var entries in permanentCollisionEntries.Values)
                {
                    foreach (var entry in entries)
                    {
                        if (entry.Height > Height)
                            Height = entry.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Slots are laid out x-major as index = x * 2 + z: 0 is low x and low z, 1 is low x and
        /// high z, 2 is high x and low z, and 3 is high x and high z, relative to the center. This
        /// assumes Subdivide yields the quadrants in this order when the children are built.
        /// </summary>
        CollisionNode GetChild(int _xIndex, int _zIndex)
        {
            if (children == null)
                return null;
            return children[_xIndex * 2 + _zIndex];
        }
        /// <summary>
        /// Moves this node's entries, flags and height onto every leaf below it, then resets this
        /// node. Leaves receive copies of the dynamic and permanent lists, merged into any they
        /// already hold. A leaf joins a reverse lookup for each key it did not hold, so those keys
        /// must already exist.
        /// </summary>
        void PropagateCollision(Dictionary<ulong, List<CollisionNode>> _reverseDynamicLookup, Dictionary<uint, List<CollisionNode>> _reversePermanentLookup)
        {
            // Runs only when this node holds something and already has children, which includes a
            // leaf that has just been split.
            if (IsEmpty == false && children != null)
            {
                ForEachLeaf((node) =>
                {
                    if (dynamicCollisionEntries != null)
                    {
                        if (node.dynamicCollisionEntries == null)
                            node.dynamicCollisionEntries = new Dictionary<ulong, List<CollisionEntry>>();

                        foreach (var entry in dynamicCollisionEntries)
                        {
                            List<CollisionEntry> existing;
                            // A leaf that already holds the id gets these entries appended after
                            // its own.
                            if (node.dynamicCollisionEntries.TryGetValue(entry.Key, out existing))
                                existing.AddRange(entry.Value);
                            else
                            {
                                // Copying the list keeps the leaves from sharing one list
                                // instance, so a later change at one leaf does not show at
                                // another.
                                node.dynamicCollisionEntries[entry.Key] = new List<CollisionEntry>(entry.Value);
                                _reverseDynamicLookup[entry.Key].Add(node);
                            }
                        }
                    }

                    if (permanentCollisionEntries != null)
                    {
                        if (node.permanentCollisionEntries == null)
                            node.permanentCollisionEntries = new Dictionary<uint, List<CollisionEntry>>();

                        foreach (var entry in permanentCollisionEntries)
                        {
                            List<CollisionEntry> existing;
                            if (node.permanentCollisionEntries.TryGetValue(entry.Key, out existing))
                                existing.AddRange(entry.Value);
                            else
                            {
                                node.permanentCollisionEntries[entry.Key] = new List<CollisionEntry>(entry.Value);
                                _reversePermanentLookup[entry.Key].Add(node);
                            }
                        }
                    }

                    // Flags are OR-ed and heights are maxed, so a leaf never loses blocking or
                    // height it already had.
                    node.StaticBlocked |= StaticBlocked;
                    node.Blocked |= Blocked;
                    node.Height = Math.Max(node.Height, Height);
                });
                // Clearing after the copy leaves this node holding nothing, so only the leaves
                // carry the data.
                dynamicCollisionEntries = null;
                permanentCollisionEntries = null;
                StaticBlocked = false;
                Blocked = false;
                Height = 0.0f;
            }
        }

        //Dynamic collision entries reference dynamic global objects (mobiles and placeables)
        Dictionary<ulong, List<CollisionEntry>> dynamicCollisionEntries;
        //permanent collision entries reference non-unique, non-current global objects (equipped items, resource placeables as permanents?)
        Dictionary<uint, List<CollisionEntry>> permanentCollisionEntries;

        /// <summary>
        /// Null for the root, which ends WalkUp and the chain of empty-node notifications.
        /// </summary>
        CollisionNode parent;
        /// <summary>
        /// Null for a leaf; otherwise exactly four nodes, indexed as in GetChild(int, int).
        /// </summary>
        CollisionNode[] children;
    }
}

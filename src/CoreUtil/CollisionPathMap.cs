/*
 * Answers collision and path queries over a tree of CollisionNode cells that covers a square,
 * power-of-two area centred on the origin. The tree is filled from XML static data and from
 * dynamic and permanent entries, each keyed by an id. Two reverse lookups map each id to a list of
 * nodes, so removal visits only the nodes stored under that id. PathTo runs a best-first search
 * over AStarNode cells taken from a pool, finds neighbours by sampling just outside each cell's
 * border, and rebuilds the path by following parent links back from the end node. The search state
 * lives in instance fields that each PathTo call resets, so one map runs one search at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CoreUtil.ShardEngineMath;
using ShardsXML.CollisionData;

namespace CoreUtil
{
    public class CollisionPathMap
    {
		/// <summary>
		/// Scales each local corner component-wise by _objectScale, then applies the
		/// rotation-times-translation matrix, with the rotation angles negated, and builds a new
		/// Rect3 from the transformed points.
		/// </summary>
		public static Rect3 GetWorldCollisionBounds(Vec3 _objectPosition, Vec3 _objectRotation, Vec3 _objectScale, Rect3 _localBounds)
		{
			Mat4 rTranslate = Mat4.NewTranslate(_objectPosition.X, _objectPosition.Y, _objectPosition.Z);
			Mat4 rRotate = new Mat4();

			rRotate = Mat4.NewRotateByDegrees (-_objectRotation.X, -_objectRotation.Y, -_objectRotation.Z);
			Mat4 transformMatrix = rRotate * rTranslate;

			var points = new Vec3[8];
			for (int i = 0; i < _localBounds.Points.Length; i++)
			{
				points[i] = transformMatrix * (_localBounds.Points[i] * _objectScale);
			}

			return new Rect3 (points);
		}

		/// <summary>
		/// Holds the AStarNodes of the current search and is reset at the start of PathTo. Get
		/// looks a node up by the top-left corner of its bounds.
		/// </summary>
		AStarNodePool nodePool = new AStarNodePool();
		/// <summary>
		/// Frontier of the search: SearchB takes its next node from here, and CheckLoc adds newly
		/// created nodes to it.
		/// </summary>
		HashSet<AStarNode> openNodes = new HashSet<AStarNode>();

		/// <summary>
		/// Collision nodes that GetNodeAt and the collision CheckLoc test before walking the tree.
		/// PathTo seeds it with the start and end parents, and path and line queries clear it when
		/// they finish.
		/// </summary>
		HashSet<CollisionNode> cachedNodes = new HashSet<CollisionNode>();
		/// <summary>
		/// Target node; SearchB stops when this exact instance shows up among the returned
		/// neighbours.
		/// </summary>
		AStarNode endPathNode;

		/// <summary>
		/// Longest straight-line distance PathTo accepts; it also sets the lower limit of
		/// maxHValue.
		/// </summary>
		public static int c_maxPathDistance = 50;

        public const float c_maxNodeSize = 2.0f;
        public const float c_minNodeSize = 0.5f;
        public const float c_maxBlockedHeight = 2.0f;

        Vec2 sourcePos2;
        Vec2 destPos2;
        /// <summary>
        /// Counted only by the recursive Search.
        /// </summary>
        int closedCount;

        /// <summary>
        /// Cap on a new path node's heuristic; CheckLoc does not create nodes farther than this
        /// from the destination.
        /// </summary>
        float maxHValue;
		Vec2 mapExtents = Vec2.Zero;

		CollisionNode rootNode;

        /// <summary>
        /// The last path and pool contents are kept after PathTo returns; they are nulled at the
        /// start of each call.
        /// </summary>
        Vec2[] lastPath;
        IEnumerable<AStarNode> lastNodes;

		Dictionary<ulong, List<CollisionNode>> ReverseDynamicEntryLookup = new Dictionary<ulong, List<CollisionNode>>();
		Dictionary<uint, List<CollisionNode>> ReversePermanentEntryLookup = new Dictionary<uint, List<CollisionNode>>();

		/// <summary>
		/// Rounds the larger of X and Z up to a power of two. For extents (300, 200): maxSize =
		/// 300, log2(300) ≈ 8.23, ceiling 9, so 512, and the root spans -256..256 on both axes.
		/// </summary>
		public CollisionPathMap(Vec2 _mapExtents)
		{
			int maxSize = (int)(_mapExtents.X > _mapExtents.Z ? _mapExtents.X : _mapExtents.Z);
			maxSize = (int)Math.Pow(2.0f, Math.Ceiling(Math.Log(maxSize) / Math.Log(2.0f)));

            rootNode = new CollisionNode(null)
            {
                WorldBounds = new AARect2(-maxSize / 2, -maxSize / 2, maxSize, maxSize)
            };
		}

		/// <summary>
		/// Each item's x1, x2, y1, y2 strings are parsed with the invariant culture. The rect takes
		/// (x1, y1) as its corner and the differences as its size. When outerBounds is given, only
		/// rects that intersect it are added. Items that fail to parse are logged and skipped.
		/// </summary>
		public void LoadStaticCollisionData(Stream xmlStream, AARect2? outerBounds = null)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(StaticCollisionData));

			using (var reader = System.Xml.XmlReader.Create(xmlStream))
			{
				var rawData = serializer.Deserialize(reader) as StaticCollisionData;
				
				foreach (var node in rawData.Items)
				{
					float x1;
					float x2;
					float y1;
					float y2;
					if (float.TryParse(node.x1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out x1) &&
						float.TryParse(node.x2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out x2) &&
						float.TryParse(node.y1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out y1) &&
						float.TryParse(node.y2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out y2))
					{
						float width = x2 - x1;
						float height = y2 - y1;
						AARect2 bounds = new AARect2(x1, y1, width, height);
						if (!outerBounds.HasValue || bounds.Intersects (outerBounds.Value))
						{
							StaticCollisionEntry entry = new StaticCollisionEntry ()
							{
								Bounds = bounds
							};

							rootNode.AddStaticCollisionEntry (entry);
						}
					}
					else
					{
						ShardEngineDebug.DebugLog(TraceEventType.Error, "[CollisionPathMap::LoadStaticCollisionData] Failed to parse static collision node [" + (node.x1 != null ? node.x1 : "NULL") + "," + (node.x2 != null ? node.x2 : "NULL") + "," + (node.y1 != null ? node.y1 : "NULL") + "," + (node.y2 != null ? node.y2 : "NULL"));
					}
				}
			}
		}

		/// <summary>
		/// Creates the id's list before the root add, because both lookups are handed to the tree.
		/// Calling again with the same id keeps the existing list.
		/// </summary>
		public virtual void AddDynamicCollisionEntry(ulong _objectId, CollisionEntry _entry)
		{
			if (!ReverseDynamicEntryLookup.ContainsKey(_objectId))
			{
				List<CollisionNode> entryNodes = new List<CollisionNode>();
				ReverseDynamicEntryLookup.Add(_objectId, entryNodes);
			}

			rootNode.AddDynamicCollisionEntry(_objectId, _entry, ReverseDynamicEntryLookup, ReversePermanentEntryLookup);
		}

		public virtual void AddPermanentCollisionEntry(uint _permanentId, CollisionEntry _entry)
		{
			if (!ReversePermanentEntryLookup.ContainsKey(_permanentId))
			{
				List<CollisionNode> entryNodes = new List<CollisionNode>();
				ReversePermanentEntryLookup.Add(_permanentId, entryNodes);
			}
			
			rootNode.AddPermanentCollisionEntry(_permanentId, _entry, ReverseDynamicEntryLookup, ReversePermanentEntryLookup);
		}

		/// <summary>
		/// Removes the object's entries from each node listed under its id, then drops the id; an
		/// unknown id does nothing.
		/// </summary>
		public virtual void RemoveCollisionEntriesForObject(ulong _objectId, Vec2 _objectPos)
		{
			List<CollisionNode> entryNodes;
            if (ReverseDynamicEntryLookup.TryGetValue(_objectId, out entryNodes))
            {
                foreach (var node in entryNodes)
                {
                    node.RemoveDynamicCollisionEntry(_objectId);
                }

                ReverseDynamicEntryLookup.Remove(_objectId);
            }
		}

		public virtual void RemoveCollisionEntriesForPermanentObject(uint _permanentId, Vec2 _objectPos)
		{
			List<CollisionNode> entryNodes;
			if (ReversePermanentEntryLookup.TryGetValue(_permanentId, out entryNodes))
			{
				foreach (var node in entryNodes)
				{
					node.RemovePermanentCollisionEntry(_permanentId);
				}

				ReversePermanentEntryLookup.Remove(_permanentId);
			}
		}

		/// <summary>
		/// Clears permanent entries in every node that ForEach visits for the area.
		/// </summary>
		public virtual void RemoveAllPermanentEntries(AARect2 _area)
		{
			rootNode.ForEach(_area, (node) =>
			{
				node.RemoveAllPermanentEntries();
			});
		}

		/// <summary>
		/// The callback returns false at the first statically blocked node on the way down to the
		/// location. That node's whole bounds are returned as the entry; if none is found the
		/// result is null.
		/// </summary>
		public StaticCollisionEntry? GetStaticCollisionEntryForLoc(Vec3 _loc)
		{
			CollisionNode staticNode = null;
			rootNode.WalkDown(new Vec2(_loc), (item) =>
			{
				if (item.StaticBlocked)
				{
					staticNode = item;
				}
				return !item.StaticBlocked;
			});

			if (staticNode == null)
			{
				return null;
			}

			return new StaticCollisionEntry
			{
				Bounds = staticNode.WorldBounds
			};
		}
		/// <summary>
		/// The callback always returns true, so entries from every node on the way down are
		/// collected, each paired with its object id.
		/// </summary>
		public List<KeyValuePair<ulong, CollisionEntry>> GetDynamicCollisionEntriesForLoc(Vec3 _loc)
		{
			var entries = new List<KeyValuePair<ulong, CollisionEntry>>();
			rootNode.WalkDown(new Vec2(_loc), (item) =>
			{
				if (item.DynamicCollisionEntries != null)
				{
					foreach (var entryList in item.DynamicCollisionEntries)
					{
						entries.AddRange(entryList.Value.Select(entry => new KeyValuePair<ulong, CollisionEntry>(entryList.Key, entry)));
					}
				}
                return true;
            });

			return entries;
		}

		public List<KeyValuePair<uint, CollisionEntry>> GetPermanentCollisionEntriesForLoc(Vec3 _loc)
		{
			var entries = new List<KeyValuePair<uint, CollisionEntry>>();
			rootNode.WalkDown(new Vec2(_loc), (item) =>
			{
				if (item.PermanentCollisionEntries != null)
				{
					foreach (var entryList in item.PermanentCollisionEntries)
					{
						entries.AddRange(entryList.Value.Select(entry => new KeyValuePair<uint, CollisionEntry>(entryList.Key, entry)));
					}
				}
                return true;
            });

			return entries;
		}

		/// <summary>
		/// Returns the waypoints after the start, ending with the destination, or null when any
		/// precondition or the search fails. The destination may be moved to a nearby passable
		/// point, or pulled short when _pathAsCloseAsPossible is set.
		/// </summary>
		public Vec2[] PathTo(Vec3 _sourcePos, Vec3 _destPos, MobileCollisionEntry[] _mobileEntries, bool _findNearestLocation, bool _pathAsCloseAsPossible = false, int _findNearestLocationThreshold = 3)
		{
            // Cleared first so that a failing call leaves no stale result.
            lastNodes = null;
            lastPath = null;

            nodePool.Reset();
			closedCount = 0;

			sourcePos2 = new Vec2(_sourcePos);
			destPos2 = new Vec2(_destPos);

			// source or dest is out of bounds
			if (sourcePos2.X < rootNode.WorldBounds.Left || sourcePos2.X > rootNode.WorldBounds.Right
			 || sourcePos2.Z < rootNode.WorldBounds.Top || sourcePos2.Z > rootNode.WorldBounds.Bottom)
			{
				return null;
			}
			
			// distance is too great for performance
			float dist = sourcePos2.Distance(destPos2);
			// Example: a straight-line distance of 60 exceeds the default 50, so the call returns
			// null without searching.
			if (dist > c_maxPathDistance)
			{
				return null;
			}

			// start pos doesnt have a level collision node
			AStarNode startPathNode = GetPathNodeAtLoc(sourcePos2, null);
			if (startPathNode == null)
			{
                return null;
			}

			// if end pos doesnt have a level collision node, but should find nearest location
			// try and find level collision node around the end pos
			endPathNode = GetPathNodeAtLoc(destPos2, _mobileEntries);
			if (endPathNode == null)
			{
                if (_findNearestLocation)
                {
					// On success, destPos2 is replaced by the ring point that was found, and the
					// path ends there.
					endPathNode = GetNearestPassableNode(sourcePos2, destPos2, _mobileEntries, out destPos2, _findNearestLocationThreshold);
					if (endPathNode == null)
					{
						return null;
					}
                }
                else
				{
					return null;
				}
			}

			// start and end are in the same collision node
			if (startPathNode.Equals(endPathNode))
			{
                lastPath = new Vec2[] { destPos2 };
				return lastPath;
			}

			cachedNodes.Add(startPathNode.ParentNode);
			cachedNodes.Add(endPathNode.ParentNode);

			// For a distance of 10 the cap is max(50, 20) = 50; for 40 it is max(50, 80) = 80.
			maxHValue = Math.Max(c_maxPathDistance, dist * 2);
			openNodes.Add(startPathNode);
			if (!SearchB(startPathNode, _mobileEntries))
            {
                if (_pathAsCloseAsPossible)
                {
					// With no full path, the pooled node nearest the destination that has a parent
					// becomes the end node. The destination is pulled back to the last clear point
					// on the line from that node's centre.
					lastNodes = nodePool.GetAll();
					foreach (var item in lastNodes.OrderBy(node => node.WorldBounds.Center.Distance(destPos2)))
					{
						if (item.AStarParent != null)
						{
							var newDestPos = EvaluatePathSegment(item.WorldBounds.Center, destPos2);
							destPos2 = newDestPos;
							endPathNode = item;
                            break;
						}
					}
				}
                else
                {
                    lastPath = null;
					openNodes.Clear();
					cachedNodes.Clear();
                    return null;
                }
            }

			// Rebuilds the path from the end by following AStarParent. Trace end E → P1 → start S.
			// First pass: nextPathLoc is still destPos2, so nothing is added, and it becomes P1's
			// centre. Second pass: P1's centre is added, and the loop stops at S. Result: [P1
			// centre, destPos2]. The source and S's centre are never included.
			openNodes.Clear();

			LinkedList<Vec2> pathResult = new LinkedList<Vec2>();
			Vec2 nextPathLoc = destPos2;
			Vec2 curLoc = destPos2;
			pathResult.AddFirst(destPos2);
			AStarNode curNode = endPathNode;
			do
			{
				Vec2 newPathLoc;
				if (curNode.WorldBounds == startPathNode.WorldBounds)
					newPathLoc = sourcePos2;
				else
					newPathLoc = curNode.AStarParent.WorldBounds.Center;

				if (nextPathLoc != destPos2)
                {
                    pathResult.AddFirst(nextPathLoc);
                }
				nextPathLoc = newPathLoc;

				curNode = curNode.AStarParent;
			}
			while (curNode != startPathNode);

			cachedNodes.Clear();

            lastNodes = nodePool.GetAll();
            lastPath = pathResult.ToArray();
            return lastPath;
		}

		/// <summary>
		/// Finds the blocked node whose bounds the segment hits nearest the start. If nothing is
		/// hit, it returns _end. A hit within squared distance 0.5 returns _start. Otherwise it
		/// steps 0.5 back from the hit along the angle towards _start and returns that point if
		/// passable, else _start.
		/// </summary>
		public Vec2 EvaluatePathSegment(Vec2 _start, Vec2 _end)
		{
			Vec2 bestCollisionInt = Vec2.Zero;
			float bestDistance = float.MaxValue;
			var intersectingCollisionNodes = GetIntersectingCollisionNodes(_start, _end);

			foreach (var collisionNode in intersectingCollisionNodes)
			{
				Vec2 curCollisionInt;
				if (collisionNode != null && collisionNode.Blocked && collisionNode.WorldBounds.GetNearestIntersectPoint(_start, _end, out curCollisionInt))
				{
					// Squared distance, so the 0.5 test below means a real distance of about
					// 0.707.
					float curDistance = _start.DistanceSquared(curCollisionInt);
					if (curDistance < bestDistance)
					{
						bestDistance = curDistance;
						bestCollisionInt = curCollisionInt;
					}
				}
			}
			cachedNodes.Clear();

			if (bestDistance == float.MaxValue)
			{
				// no intersections, line is clear
				return _end;
			}

			if (bestDistance <= 0.5f)
			{
				//colliding with us (source pos is colliding)?
				return _start;
			}

			float dir = bestCollisionInt.YAngleTo(_start);
			Vec2 tmp = bestCollisionInt.Project(dir, 0.5f);
			if (!IsPassable(tmp))
			{
				return _start;
			}
			else
			{
				return tmp;
			}
		}

		/// <summary>
		/// A crossed node blocks sight only if it is Blocked, taller than _height, and not occupied
		/// solely by the target. Mobile entries are then tested separately, skipping the target's
		/// own id.
		/// </summary>
		public bool HasLineOfSight(Vec2 _source, Vec2 _dest, float _height, ulong _targetObjectId = default(ulong), MobileCollisionEntry[] _mobileEntries = null)
		{
			var intersectingCollisionNodes = GetIntersectingCollisionNodes(_source, _dest);

			foreach (var collisionNode in intersectingCollisionNodes)
			{
				if (collisionNode != null && collisionNode.Blocked && collisionNode.Height > _height && !collisionNode.IsOnlyCollisionEntry(_targetObjectId))
				{
					//bounds intersect
					return false;
				}
			}

			if (_mobileEntries != null)
			{
				for (int i = 0; i < _mobileEntries.Length; i++)
				{
					//Don't care about collision with ourselves, or our 'pickable' parts
					if (_mobileEntries[i].ObjectId != _targetObjectId && _mobileEntries[i].IntersectsLine(_source, _dest))
					{
						return false;
					}
				}
			}

			cachedNodes.Clear();
			//no intersections, line is clear
			return true;
		}

		public bool IsPassable(Vec3 _loc)
		{
			return IsPassable(new Vec2(_loc));
		}

		public bool IsPassable(Vec2 _loc)
		{
			// Uses only the leaf's Blocked flag and ignores mobile entries.
			return !rootNode.FindLeafNode(_loc).Blocked;
		}

		/// <summary>
		/// Any blocked node on the way down returns null. Otherwise the deepest node visited
		/// supplies the path-node bounds, capped by c_maxNodeSize and shaped by the mobile entries.
		/// The pool is checked by top-left corner first, so a cell reached again returns the same
		/// instance. New nodes have no parent and zero costs.
		/// </summary>
		public AStarNode GetPathNodeAtLoc(Vec2 _loc, MobileCollisionEntry[] _mobileEntries)
		{
			bool Blocked = false;
			CollisionNode leafNode = null;

			rootNode.WalkDown(new Vec2(_loc), (item) =>
			{
				if (item.Blocked)
				{
					Blocked = true;
                    return false;
				}
				leafNode = item;
				return true;
			});

            if (Blocked)
            {
                return null;
            }

            AARect2 nodeBounds;
			if (!leafNode.GetPathNodeBounds(_loc, _mobileEntries, c_maxNodeSize, out nodeBounds))
			{
                return null;
			}

            else
			{
				var curNode = nodePool.Get(nodeBounds.TopLeft);
				if (curNode == null)
				{
					curNode = nodePool.Request(nodeBounds,
											   leafNode,
											   null,
												0f,
											   0f);
				}

				return curNode;
			}
		}

        /// <summary>
        /// Does a linear scan of cachedNodes, then falls back to the tree leaf. The leaf found this
        /// way is not added to the cache.
        /// </summary>
        public CollisionNode GetNodeAt(Vec2 _loc)
		{
			CollisionNode foundNode = null;
			foreach (var node in cachedNodes)
			{
				if (node != null && node.WorldBounds.Contains(_loc))
				{
					foundNode = node;
					break;
				}
			}

            if (foundNode != null)
            {
                cachedNodes.Add(foundNode);
                return foundNode;
            }

            return rootNode.FindLeafNode(_loc);
		}

		public CollisionNode GetRootNode()
		{
			return rootNode;
		}

        public void SetRootNode(CollisionNode value)
        {
            rootNode = value;
        }

		/// <summary>
		/// Tries rings of radius 0.5, 1.0, … up to 0.5 × threshold; the default of 3 gives 0.5, 1.0
		/// and 1.5. Angles are measured from the direction of dest towards source, in the order 0,
		/// −45, +45, −90, +90, −135, +135, 180. That gives eight points per ring, with the point
		/// facing the source tried first.
		/// </summary>
		AStarNode GetNearestPassableNode(Vec2 _sourcePos, Vec2 _destPos, MobileCollisionEntry[] _mobileEntries, out Vec2 _destPos2, int _distanceInHalfUnits = 3)
		{
			//Half unit ring points around dest
			for (float i = 0.5f; i <= 0.5f * _distanceInHalfUnits; i += 0.5f)
			{
                var yAngle = _destPos.YAngleTo(_sourcePos);
				const int angleStep = 45;
				for (float j = 0; j <= 180; j += angleStep)
				{
					//dont include dupes
					bool includeExtremeAngles = j != 180 && j != 0;
					for (int k = -1; k <= 1; k += 2)
					{
						if (includeExtremeAngles || (!includeExtremeAngles && k == -1))
						{
							Vec2 tmp = _destPos.Project(k * j + yAngle, i);
		                    AStarNode newNode = GetPathNodeAtLoc(tmp, _mobileEntries);
		                    if (newNode != null)
		                    {
								_destPos2 = tmp;
		                        return newNode;
		                    }
						}
					}

				}
			}

			_destPos2 = Vec2.Zero;
			return null;
		}

        /// <summary>
        /// Handles one border sample. A pool miss creates a node with g equal to the parent's g
        /// plus the distance between top-left corners, and h equal to the distance from its centre
        /// to the destination. Both are 0 if the cell holds the destination. The node is skipped if
        /// h exceeds maxHValue.
        /// </summary>
        void CheckLoc(Vec2 _nextLoc,
                      AStarNode _curPathNode,
                      MobileCollisionEntry[] _mobileEntries,
                      ref AStarNode _curNeighborPathNode,
                      List<AStarNode> _result)
        {
			var collisionNode = GetNodeAt(_nextLoc);
			var passable = !collisionNode.Blocked;
            AARect2 newNodeRect;

			if (passable && collisionNode.GetPathNodeBounds(_nextLoc, _mobileEntries, c_maxNodeSize, out newNodeRect))
			{
				var curPathNode = nodePool.Get(newNodeRect.TopLeft);
				if (curPathNode == null)
				{
                    float curHVal = 0f;
                    float gVal = 0f;
                    if (!newNodeRect.Contains(destPos2))
                    {
                        gVal = _curPathNode.AStarCostG + _curPathNode.WorldBounds.TopLeft.Distance(newNodeRect.TopLeft);
                        curHVal = newNodeRect.Center.Distance(destPos2);
                    }

					if (curHVal <= maxHValue)
					{
                        curPathNode = nodePool.Request(newNodeRect,
                                                       collisionNode,
                                                       _curPathNode,
                                                       gVal,
                                                       curHVal);
						openNodes.Add(curPathNode);
						_result.Add(curPathNode);
					}
				}
                else if (curPathNode.AStarParent == null)
                {
                    // Nodes created by GetPathNodeAtLoc have no parent. This step gives them the
                    // current node as parent and puts them in the result, which is how the end
                    // node gets reported to SearchB.
                    curPathNode.ReAssign(_curPathNode, 0f);
                    _result.Add(curPathNode);
                }
				else if (curPathNode != _curNeighborPathNode && curPathNode.StateVal != AStarNode.State.Closed)
				{
					var gValTmp = _curPathNode.AStarCostG + _curPathNode.WorldBounds.TopLeft.Distance(newNodeRect.TopLeft);
					if (gValTmp < curPathNode.AStarCostG)
					{
						curPathNode.ReAssign(_curPathNode, gValTmp);
						_result.Add(curPathNode);
					}
				}

				_curNeighborPathNode = curPathNode;
			}
		}

		/// <summary>
		/// Samples a ring a quarter unit outside the cell in 0.5 steps, clockwise from the top-left
		/// corner. For a cell spanning 0..1, the top samples are x = −0.25, 0.25, 0.75 at z =
		/// −0.25, and the walk continues down the right side at x = 1.25. The corner samples also
		/// reach diagonal neighbours.
		/// </summary>
		List<AStarNode> GetNeighbors(AStarNode _curPathNode, MobileCollisionEntry[] _mobileEntries)
		{
			List<AStarNode> result = new List<AStarNode>();
			AStarNode curNeighborPathNode = null;
			const float incremental = 0.25f;
			Vec2 curNextLoc = new Vec2(_curPathNode.WorldBounds.Left - incremental, _curPathNode.WorldBounds.Top - incremental);

			Vec2[] onUnit = new Vec2[]
			{
				new Vec2(0.5f, 0),
				new Vec2(0, 0.5f),
				new Vec2(-0.5f, 0),
				new Vec2(0, -0.5f),
			};

			//Top
			while (curNextLoc.X < _curPathNode.WorldBounds.Right)
			{
				CheckLoc(curNextLoc, _curPathNode, _mobileEntries, ref curNeighborPathNode, result);
				curNextLoc += onUnit[0];
			}
			
			//Right
			while (curNextLoc.Z < _curPathNode.WorldBounds.Bottom)
			{
				CheckLoc(curNextLoc, _curPathNode, _mobileEntries, ref curNeighborPathNode, result);
				curNextLoc += onUnit[1];
			}

			//Bottom
			while (curNextLoc.X > _curPathNode.WorldBounds.Left)
			{
				CheckLoc(curNextLoc, _curPathNode, _mobileEntries, ref curNeighborPathNode, result);
				curNextLoc += onUnit[2];
			}

			//Left
			while (curNextLoc.Z > _curPathNode.WorldBounds.Top)
			{
				CheckLoc(curNextLoc, _curPathNode, _mobileEntries, ref curNeighborPathNode, result);
				curNextLoc += onUnit[3];
			}
			return result;
		}

        /// <summary>
        /// Adds a node only when it differs from the previous sample's node, so one neighbour
        /// spanning several samples is listed once. Repeats that are not consecutive can still
        /// appear.
        /// </summary>
        void CheckLoc(Vec2 _nextLoc,
						  CollisionNode _curNode,
						  ref CollisionNode _curNeighborNode,
						  List<CollisionNode> _result)
		{
			CollisionNode cachedNode = null;
			foreach (var node in cachedNodes)
			{
				if (node != null && node.WorldBounds.Contains(_nextLoc))
				{
					cachedNode = node;
					break;
				}
			}

			if (cachedNode == null)
			{
				cachedNode = rootNode.FindLeafNode(_nextLoc);
			}

			if (cachedNode != _curNeighborNode)
			{
				_curNeighborNode = cachedNode;
				_result.Add(_curNeighborNode);
			}
		}

		List<CollisionNode> GetNeighbors(CollisionNode _curNode)
		{
			List<CollisionNode> result = new List<CollisionNode>();
			CollisionNode curNeighborNode = null;
			const float incremental = 0.25f;
			Vec2 curNextLoc = new Vec2(_curNode.WorldBounds.Left - incremental, _curNode.WorldBounds.Top - incremental);

			Vec2[] onUnit = new Vec2[]
			{
				new Vec2(0.5f, 0),
				new Vec2(0, 0.5f),
				new Vec2(-0.5f, 0),
				new Vec2(0, -0.5f),
			};

			//Top
			while (curNextLoc.X < _curNode.WorldBounds.Right)
			{
				CheckLoc(curNextLoc, _curNode, ref curNeighborNode, result);
				curNextLoc += onUnit[0];
			}

			//Right
			while (curNextLoc.Z < _curNode.WorldBounds.Bottom)
			{
				CheckLoc(curNextLoc, _curNode, ref curNeighborNode, result);
				curNextLoc += onUnit[1];
			}

			//Bottom
			while (curNextLoc.X > _curNode.WorldBounds.Left)
			{
				CheckLoc(curNextLoc, _curNode, ref curNeighborNode, result);
				curNextLoc += onUnit[2];
			}

			//Left
			while (curNextLoc.Z > _curNode.WorldBounds.Top)
			{
				CheckLoc(curNextLoc, _curNode, ref curNeighborNode, result);
				curNextLoc += onUnit[3];
			}
			return result;
		}

		/// <summary>
		/// Flood-fills outward from the start cell, queuing unseen neighbours whose bounds cross
		/// the segment or contain both ends. All visited cells are returned, including the start
		/// cell.
		/// </summary>
		HashSet<CollisionNode> GetIntersectingCollisionNodes(Vec2 _startPos, Vec2 _endPos, CollisionNode startNode = null)
		{
            if (startNode == null)
            {
                startNode = GetNodeAt(_startPos);
            }
			
			HashSet<CollisionNode> result = new HashSet<CollisionNode>();
			HashSet<CollisionNode> open = new HashSet<CollisionNode>() { startNode };

			while (open.Count > 0)
			{
				var enumerator = open.GetEnumerator();
				enumerator.MoveNext();
				CollisionNode curNode = enumerator.Current;
				open.Remove(curNode);
				result.Add(curNode);

				var neighbors = GetNeighbors(curNode);
				for (int i = 0; i < neighbors.Count; i++)
				{
					CollisionNode curNeighbor = neighbors[i];
					if (!result.Contains(curNeighbor) && !open.Contains(curNeighbor))
					{
						if (curNeighbor.WorldBounds.IntersectsLine(_startPos, _endPos) ||
							(curNeighbor.WorldBounds.Contains(_startPos) && curNeighbor.WorldBounds.Contains(_endPos)))
						{
							open.Add(curNeighbor);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Each pass sorts the whole open set to take the lowest g + h, closes that node and
		/// expands it. The search succeeds as soon as the end node appears among the created or
		/// relinked neighbours, and fails when the open set runs out.
		/// </summary>
		bool SearchB(AStarNode _currentNode, MobileCollisionEntry[] _mobileEntries)
		{
			while (openNodes.Count > 0)
			{
				_currentNode = openNodes.OrderBy(item => item.AStarCostG + item.AStarCostH).First();
				openNodes.Remove(_currentNode);
				_currentNode.Close();
				
				var neighbors = GetNeighbors(_currentNode, _mobileEntries);
				if (neighbors.Any(item => item == endPathNode))
				{
                    return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Depth-first variant that recurses into neighbours in order of g + h, counting closed
		/// nodes in closedCount.
		/// </summary>
		bool Search(AStarNode _currentNode, MobileCollisionEntry[] _mobileEntries)
		{
			_currentNode.Close();
			closedCount++;

			var neighbors = GetNeighbors(_currentNode, _mobileEntries);
			foreach (var item in neighbors.OrderBy(item => item.AStarCostG + item.AStarCostH))
			{
				if (item == endPathNode)
				{
                    return true;
                }

                if (Search(item, _mobileEntries))
                {
                    return true;
                }
			}

			return false;
		}
    }
}

/*
 * Sorts bounded objects into a tree of axis-aligned boxes. Each object is stored in the deepest
 * node whose box fully contains its aabb, up to the maximum level. Objects that straddle child
 * borders stay in the parent. Child nodes are created only when Add first tests them. Flat mode
 * splits each node into 4 x/z quarters that keep the full height, instead of 8 octants. Each
 * object remembers its node through obj.octive, so re-adding it moves it and it lives in one node
 * at a time. Collect and TestPlanesAABB walk down from this node, skipping any subtree whose box
 * fails the test.
 */
using System;
using System.Collections.Generic;
using pure.database;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.physic
{
	public class OctiveTree
	{
		private readonly bool _flatten;
		private readonly OctiveTree[] _children;

		/// <summary>
		/// Builds a root node at level 0. Deeper nodes are built only by child_at.
		/// </summary>
		public OctiveTree(Bounds box, int max, bool flat) : this(flat)
		{
			_box = box;
			_maxlevel = max;
			_flatten = flat;
		}

		private readonly UnorderedSet<IBoundsVo> _objects = new UnorderedSet<IBoundsVo>();

		/// <summary>
		/// Allocates the child slots, 4 when flat and 8 otherwise, but creates none of the
		/// children.
		/// </summary>
		private OctiveTree(bool flat)
		{
			_flatten = flat;
			var count = _flatten ? 4 : 8;
			_children = new OctiveTree[count];
		}

		/// <summary>
		/// Children are tried in index order and the first one that fully contains the aabb takes
		/// the object. At _maxlevel no child is tried, so the object stays in this node.
		/// </summary>
		public void Add(IBoundsVo obj)
		{
			// try add children.
			if (_level < _maxlevel)
				for (var i = 0; i < _children.Length; i++)
				{
					var child = child_at(i);
					if (child == this) throw new Exception("the obj from pool == this");
					if (BoundsMath.Contains(child._box, obj.aabb))
					{
						child.Add(obj);
						return;
					}
				}

			// not add self
			if (obj.octive == this)
				return;

			// if is in a outer octive, remove it
			if (obj.octive != null)
				obj.octive.Remove(obj);

			// bind it
			_objects.Add(obj);
			obj.octive = this;
		}

		/// <summary>
		/// Acts only when the object is bound to this exact node. It does not search the children,
		/// so callers pass the node from obj.octive.
		/// </summary>
		public void Remove(IBoundsVo obj)
		{
			if (obj.octive == this)
			{
				obj.octive = null;
				_objects.Remove(obj);
			}
		}

		public void Collect<T, TP>(in Bounds area, ICollection<T> to, ref TP predict)
			where T : IBoundsVo where TP : struct, IOctiveDectector<T>
		{
			collect(in area, to, ref predict);
		}

		/// <summary>
		/// Nodes whose box does not overlap the area are pruned with their subtrees. An object must
		/// lie fully inside the area, not just touch it, and must also pass predicate.Check.
		/// </summary>
		private void collect<T, TP>(in Bounds area, ICollection<T> to, ref TP predicate)
			where T : IBoundsVo where TP : struct, IOctiveDectector<T>
		{
			if (!BoundsMath.Overalp(area, in _box))
				return;

			foreach (var obj in _objects)
				if (obj is T objp)
					if (BoundsMath.Contains(area, obj.aabb))
						if (predicate.Check(objp))
							to.Add(objp);

			for (var i = 0; i < _children.Length; i++)
			{
				var child = _children[i];
				child?.collect(in area, to, ref predicate);
			}
		}

		private Bounds _box;

		public int countTest { get; private set; }
		private int _index;
		private int _level;
		private int _maxlevel;

		public int maxCntObjectInBlocks { get; private set; }

		/// <summary>
		///     获取本block可包围的objects。
		///     请勿修改其返回值
		/// </summary>
		/// <returns></returns>
		public ICollection<IBoundsVo> GetObjects()
		{
			return _objects;
		}

		/// <summary>
		/// Resets the stats and then culls against the planes. countTest ends as the number of
		/// plane tests made on node boxes and object boxes. maxCntObjectInBlocks ends as the
		/// largest object count of any visited node.
		/// </summary>
		public void TestPlanesAABB<T>(Plane[] planes, ICollection<T> to) where T : IBoundsVo
		{
			if (planes == null || planes.Length == 0) return;
			maxCntObjectInBlocks = 0;
			countTest = 0;
			internal_test(planes, to);
		}

		private bool test_box(Plane[] planes, in Bounds box)
		{
			countTest++;
			return GeometryUtility.TestPlanesAABB(planes, box);
		}

		private void internal_test<T>(Plane[] planes, ICollection<T> to) where T : IBoundsVo
		{
			if (!test_box(planes, in _box))
				return;

			if (maxCntObjectInBlocks < _objects.Count)
				maxCntObjectInBlocks = _objects.Count;

			foreach (var obj in _objects)
			{
				var box = obj.aabb;
				if (test_box(planes, in box))
					if (obj is T objp)
						to.Add(objp);
			}

			// Each child resets its own stats before it is tested, and the parent then sums
			// countTest and keeps the larger maximum.
			for (var i = 0; i < _children.Length; i++)
			{
				var child = _children[i];
				if (child == null) continue;
				child.countTest = 0;
				child.maxCntObjectInBlocks = 0;
				child.internal_test(planes, to);
				countTest += child.countTest;
				if (maxCntObjectInBlocks < child.maxCntObjectInBlocks)
					maxCntObjectInBlocks = child.maxCntObjectInBlocks;
			}
		}

		/// <summary>
		/// Index bit 2 picks the upper y half, bit 0 picks the x half and bit 1 picks the z half.
		/// For example, with a box from (0,0,0) to (8,8,8), at=5 gives n=1 and nY=1, so nPos is
		/// (4,4,0) and the size is (4,4,4), which centres the child at (6,6,2). In flat mode only 0
		/// to 3 exist, so nY stays 0 and the height is kept whole.
		/// </summary>
		private OctiveTree child_at(int at)
		{
			var child = _children[at];
			if (child != null) return child;

			var n = at;
			var nY = 0;
			if (n >= 4)
			{
				n -= 4;
				nY++;
			}

			var min_x = _box.min.x;
			var min_y = _box.min.y;
			var min_z = _box.min.z;
			var max_x = _box.max.x;
			var max_y = _box.max.y;
			var max_z = _box.max.z;
			var size_x = max_x - min_x;
			var diff_y = max_y - min_y;
			var diff_z = max_z - min_z;
			var h_x = size_x * .5f;
			var h_y = diff_y * .5f;
			var h_z = diff_z * .5f;

			var nSize = new Vector3(h_x, h_y, h_z);
			if (_flatten) nSize.y = max_y - min_y;
			// Get cell position
			var nPos = new Vector3(min_x + h_x * (n % 2), min_y + h_y * nY, min_z + h_z * (n >> 1));

			child = new OctiveTree(_flatten)
			{
				_box = new Bounds(nPos + nSize * .5f, nSize),
				_level = _level + 1,
				_maxlevel = _maxlevel,
				_index = at
			};


			_children[at] = child;

			return child;
		}

		public override string ToString()
		{
			return $"Otree {_index}, L:{_level}, B: {_box}";
		}
	}
}

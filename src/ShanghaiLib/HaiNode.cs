using UnityEngine;
using System.Collections.Generic;
using ShanghaiLib;

namespace ShanghaiLib
{
	/// <summary>
	/// This is a tree node for a tile. Depth is recomputed from the parent when the node is
	/// attached.
	/// </summary>
	public class HaiNode
	{
		HaiNode _parent = null;
		List<HaiNode> children = new List<HaiNode>();
		
		/// <summary>
		/// 牌のノードを構築する
		/// </summary>
		/// <param name="data">牌のデータ</param>
		public HaiNode(HaiObject data)
		{
			Data = data;
			_parent = null;
			Depth = 0;
		}
		//--------------
		//プロパティ
		/// <summary>
		/// 親ノード
		/// </summary>
		/// <value>The parent.</value>
		public HaiNode Parent
		{
			get
			{
				return _parent;
			}
			private set
			{
				_parent = value;
				// Depth is set from the parent's depth at the moment of attaching. Children
				// already attached below this node are not updated.
				Depth = _parent.Depth + 1;
			}
		}

		/// <summary>
		/// 牌のデータを取得
		/// </summary>
		/// <value>The data.</value>
		public HaiObject Data {
			get;
			set;
		}

		/// <summary>
		/// 階層の深さ
		/// </summary>
		/// <value>The depth.</value>
		public int Depth {
			get;
			private set;
		}

		//--------------
		//メソッド

		/// <summary>
		/// 子ノードを牌ノードに接続する
		/// </summary>
		/// <param name="child">子ノード。実際牌ノードへ接続する</param>
		public void addChild(HaiNode child)
		{
			// The parent is set before the child is added, so Depth is correct once the child is
			// in the list.
			child.Parent = this;
			children.Add(child);
		}

		/// <summary>
		/// この牌ノードと接続されている子ノードを取ってくる。参照用。変更不可。
		/// </summary>
		/// <returns>The children.</returns>
		public System.Collections.ObjectModel.ReadOnlyCollection<HaiNode> getChildren()
		{
			return children.AsReadOnly();
		}

		/// <summary>
		/// 子ノードを牌ノードから切り離す
		/// </summary>
		/// <returns><c>true</c>, if child was remoded, <c>false</c> otherwise.</returns>
		/// <param name="child">切り離す牌ノード</param>
		public bool remodeChild(HaiNode child){
			// Only this node's list changes. The child's Parent and Depth are left as they were.
			return children.Remove(child);
		}
	}
}

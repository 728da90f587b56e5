using UnityEngine;

namespace ShanghaiLib
{
	/// <summary>
	/// A tile type is a category plus a value within that category. Equality compares the combined
	/// ID, not the reference.
	/// </summary>
	public class HaiType
	{
		private HaiTypeCategory category;
		private ushort val;

		public HaiType(HaiTypeCategory category, ushort val)
		{
			this.category = category;
			this.val = val;
		}

		public HaiType(HaiType type)
		{
			this.category = type.category;
			this.val = type.val;
		}

		/// <summary>
		/// 牌のカテゴリ
		/// </summary>
		public HaiTypeCategory Category
		{
			get{ return category; }
		}

		/// <summary>
		/// カテゴリ内の牌の値
		/// </summary>
		public ushort Value
		{
			get{ return val; }
		}

		/// <summary>
		/// 牌ごとの固有ID
		/// </summary>
		public uint ID
		{
			get{
				unchecked
				{
					// The category goes in the high 16 bits and the value in the low 16. For
					// example, category 2 with value 5 gives 0x00020005.
					uint id = (ushort)category;
					id <<= 16;
					id |= Value;
					return id;
				}
			}
		}

		/// <summary>
		/// 比較メソッド
		/// </summary>
		public override bool Equals(object obj)
		{
			// Anything that is not a HaiType, null included, is not equal.
			return (this == (obj as HaiType));
		}

		/// <summary>
		/// ハッシュ値
		/// </summary>
		public override int GetHashCode()
		{
			// The hash uses only the category, so every value in a category shares one hash. This
			// matches equality, which always includes the category.
			return (ushort)category;
		}

		/// <summary>
		/// 文字列化
		/// </summary>
		public override string ToString()
		{
			return string.Format("[HaiType: Category={0}, Value={1}]", Category, Value);
		}

		/// <summary>
		/// ==演算子
		/// </summary>
		public static bool operator ==(HaiType x, HaiType y)
		{
			if ((object)x == null || (object)y == null)
			{
				return ((object)x == (object)y);
			}
			return (x.ID == y.ID);
		}

		/// <summary>
		/// !=演算子
		/// </summary>
		public static bool operator !=(HaiType x, HaiType y)
		{
			return !(x == y);
		}

	}
}

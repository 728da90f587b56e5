/*
 * Holds one tile's position, type data and neighbour links, and decides whether it can be picked.
 * Each getLinkCount method counts the linked tiles in one direction that are non-null and still
 * alive. updateIsSelectable combines them: a live tile is selectable when linkUp has no live entry
 * and at least one of its left or right sides has no live link.
 */
using UnityEngine;

namespace ShanghaiLib
{
	/// <summary>
	/// 牌のオブジェクト。id, x,y,z, type保持。とりあえず、格子状に置く配置なのでvector3のラッパーに近い。
	/// </summary>
	public class HaiObject
	{
		public int		id;
		public int	pairID;
		public int		x;
		public int		y;
		public int		z;
		public HaiType     type;
		public HaiType displayType;
		public bool isSelectable;
		public HaiObject[]	linkLeft = new HaiObject[2];
		public HaiObject[]	linkRight = new HaiObject[2];
		public HaiObject[]	linkTop = new HaiObject[2];
		public HaiObject[]	linkUp = new HaiObject[4];
		public HaiObject[]	linkDown = new HaiObject[4];
		public bool isAlive = true;
        
		public HaiObject()
		{
			for (int i=0;i<2;i++){
				linkLeft[i] = null;
				linkRight[i] = null;
			}
			for (int i=0;i<4;i++){
				linkUp[i] = null;
			}
		}
		
		public int getLinkCountTop(){
			int cnt = 0;
			for (int i=0;i<2;i++){
				if ((linkTop[i] != null)&&(linkTop[i].isAlive)){
					cnt++;
				}
			}
			return cnt;
		}
		public int getLinkCountLeft(){
			int cnt = 0;
			for (int i=0;i<2;i++){
				if ((linkLeft[i] != null)&&(linkLeft[i].isAlive)){
					cnt++;
				}
			}
			return cnt;
		}
		public int getLinkCountRight(){
			int cnt = 0;
			for (int i=0;i<2;i++){
				if ((linkRight[i] != null)&&(linkRight[i].isAlive)){
					cnt++;
				}
			}
			return cnt;
		}
		public int getLinkCountUp(){
			int cnt = 0;
			for (int i=0;i<4;i++){
				if ((linkUp[i] != null)&&(linkUp[i].isAlive)){
					cnt++;
				}
			}
			return cnt;
		}

		public int getLinkCountDown(){
			int cnt = 0;
			for (int i=0;i<4;i++){
				if ((linkDown[i] != null)&&(linkDown[i].isAlive)){
					cnt++;
				}
			}
			return cnt;
		}
		
		/// <summary>
		/// 上に牌がなく、左右のどちらかが空いていれば選択可能。
		/// </summary>
		public bool updateIsSelectable()
		{
			// The result is also stored in isSelectable, which nothing else here refreshes, so
			// this must be called again after a neighbour's isAlive changes; e.g. no live tile
			// above with left count 0 and right count 2 is selectable.
			if (isAlive){
				if (getLinkCountUp() <= 0){
					if ((getLinkCountLeft() <= 0)||(getLinkCountRight() <= 0)){
						isSelectable = true;
						return isSelectable;
					}
				}
				isSelectable = false;	
				return isSelectable;
			}else{
				isSelectable = false;	
				return isSelectable;
			}
		}
	}
}

/*
 * Fills child LoginBonusItemView entries from a login bonus list, remembers the hit index, and can
 * mark that entry or start a slide-in tween. UpdateView must run before ShowHitIcon.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Obnedor
{
	public class ToDayItemView : MonoBehaviour
	{
		private List<LoginBonusItemView> itemViews;
		
		private int hitNo;

		public void UpdateView(MainLoginBonus loginBonus)
		{
			LoginBonusItemView[] views = GetComponentsInChildren<LoginBonusItemView>();
			itemViews = new List<LoginBonusItemView>(views);
			
			// There must be at least as many child views as list entries.
			for(int i = 0; i < loginBonus.List.Count; i++)
			{
				itemViews[i].UpdateView(loginBonus.List[i]);
			}
			
			hitNo = loginBonus.HitNo;
		}
		
		public void ShowHitIcon()
		{
			itemViews[hitNo].ShowHitLabel();
		}
		
		public void Open()
		{
			TweenPosition tw = GetComponent<TweenPosition>();
			tw.enabled = true;
		}		
	}
}

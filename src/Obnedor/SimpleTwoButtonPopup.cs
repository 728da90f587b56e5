using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 2ボタンのポップアップ。 The left button (OnClickLeftButton) closes it and runs
	/// OnLeftButtonCloseFinish only; the close button (OnClose) runs OnCloseFinish.
	/// </summary>
	public class SimpleTwoButtonPopup : SimplePopup
	{
		public Action OnLeftButtonCloseFinish { get; set; }

		public virtual void OnClickLeftButton()
		{
			Close(() => {
				if (OnLeftButtonCloseFinish != null) { OnLeftButtonCloseFinish(); }
			});
		}
	}
}

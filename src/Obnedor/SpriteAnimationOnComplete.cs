using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// UISpriteAnimation の再生が終わったら onComplete を呼ぶ
	/// </summary>
	[RequireComponent(typeof(UISpriteAnimation))]
	public class SpriteAnimationOnComplete : MonoBehaviour
	{
		/// <summary>
		/// The animation's length: its frames are art, so its time is fixed here.
		/// </summary>
		private const float ANIMATION_TIME = 0.5f;

		public Action<UISpriteAnimation> onComplete;

		private float elapsed;

		void Update()
		{
			elapsed += Time.deltaTime;
			if (elapsed < ANIMATION_TIME) { return; }
			enabled = false;
			if (onComplete != null) { onComplete(GetComponent<UISpriteAnimation>()); }
		}
	}
}

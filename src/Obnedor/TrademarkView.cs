/*
 * Sets the title logo sprite on start and hides the text sprite unless the system language is
 * Japanese.
 */
using UnityEngine;
		
namespace Obnedor
{
	public class TrademarkView : MonoBehaviour
	{
		[SerializeField] private UISprite titleLogoSprite;
		[SerializeField] private UISprite textSprite;

		private void Start()
		{
			titleLogoSprite.spriteName = "common_title_rogo_shanghai_jp";

			if(!ObnedorTools.isSystemLanguageJapanese())
			{
				textSprite.gameObject.SetActive(false);
			}
		}
	}
}

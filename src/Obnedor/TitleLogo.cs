/*
 * Shows the logo at its final look without animating: the TweenAlpha is disabled so the fade
 * stops, and the sprite is set to opaque white.
 */
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// ロゴ画像
    /// </summary>
    [RequireComponent(typeof(TweenAlpha), typeof(UISprite))]
    public class TitleLogo : MonoBehaviour
    {
        public void DontPlayAnimation()
        {
            var alphaPoints = GetComponent<TweenAlpha>();
            var logoSprite = GetComponent<UISprite>();
            alphaPoints.enabled = false;
            logoSprite.color = Color.white;
        }
    }
}

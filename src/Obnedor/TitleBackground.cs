/*
 * Scrolls the title background texture vertically every frame, shifting its UV rect y by
 * addScrollSpeed per second.
 */
using UnityEngine;

namespace Obnedor
{
    [RequireComponent(typeof(UITexture))]
    public class TitleBackground : MonoBehaviour
    {
        [SerializeField]
        private float addScrollSpeed;

        private UITexture texture;
        private float uvY; //1ピクセルが0.00333ずつ増加する

        void Start()
        {
            texture = GetComponent<UITexture>();
        }

        void Update()
        {
            UpdateTextureUV();
        }

        private void UpdateTextureUV()
        {
            Rect uvRect = texture.uvRect;
            uvY -= addScrollSpeed * Time.deltaTime;
            // Wrapping keeps uvY within -1..0. For example, a value that reaches -1.0083 is
            // brought back to -0.0083.
            if (uvY < -1f)
            {
                uvY += 1;
            }
            uvRect.y = uvY;
            texture.uvRect = uvRect;
        }
    }
}

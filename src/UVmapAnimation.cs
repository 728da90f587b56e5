/*
 * Scrolls each WaterFall renderer's texture vertically. The offset is refreshed only after more
 * than 0.06 seconds have built up in frame, and it is computed from total game time times
 * scrollSpeed.
 */
using UnityEngine;


public class UVmapAnimation : MonoBehaviour
{
    //フォールテクスチャを操作できるよにする

    public bool sakura = false;


    [SerializeField]
    private MeshRenderer[] WaterFall = null;

    private float frame = 0;
    public float scrollSpeed = 4.0f;

    // Use this for initialization
    void Start () {
      
    }

    // Update is called once per frame
    void Update () {
        if (frame > 0.06)
        {

            float offset;
            if (sakura)
            {
                // With sakura set, scrollSpeed is forced to 0.02 on every refresh, replacing any
                // inspector value; at 10 seconds the offset is 0.2.
                scrollSpeed = 0.02f;
                offset = Time.time * scrollSpeed;
                foreach (MeshRenderer rend in WaterFall)
                {
                    rend.material.mainTextureOffset = new Vector2(0, offset);
                }
            }
            else
            {
                offset = Time.time * scrollSpeed;
                foreach (MeshRenderer rend in WaterFall)
                {
                    rend.material.mainTextureOffset = new Vector2(0, offset);
                }
            }
            // Resetting before the add means the next refresh needs another 0.06 seconds of
            // build-up.
            frame = 0;
        }
        frame += Time.deltaTime;
        
    }
}

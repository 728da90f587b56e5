/*
 * Controls a set of child objects for a boss animation. setInit stores the data manager,
 * GotoPlayAt and GotoPlayAll switch entries of AllGO on, and AnimationEnd hands control back to
 * the scene's ShanghaiSceneManager by message. SetTextures picks one texture from an asset bundle
 * and assigns it to both the character and the background UITextures.
 */
using UnityEngine;
using Obnedor;

public class BossAnimationControl : MonoBehaviour
{

    /// <summary>
    /// エクスペリエンス用
    /// </summary>

    [SerializeField]
    public GameObject[] AllGO;

    /// <summary>
    /// Character object; SetTextures reads its UITexture and DestroyScaleComponent destroys it, so
    /// SetTextures has to run before that destruction.
    /// </summary>
    [SerializeField]
    private GameObject chara;

    private DataManager dataManager;
    /// <summary>
    /// 各エリアの行動マネージャー設定
    /// </summary>
    /// <param name="data"></param>
    public void setInit(DataManager data)
    {
        dataManager = data;
        // Only the MOUSE case is listed and it does nothing, so for now this call just stores the
        // data manager.
        switch (dataManager.ShStatus.CurrentArea)
        {
            case SELECTED_AREA.MOUSE:
                break;

        }
    }
    /// <summary>
    /// 指定オブジェクト起動
    /// </summary>
    /// <param name="num"></param>
    public void GotoPlayAt(int num)
    {
        // num must be a valid index into AllGO.
        AllGO[num].gameObject.SetActive(true);
    }
    /// <summary>
    /// 全部起動
    /// </summary>
    public void GotoPlayAll()
    {
        foreach (GameObject obj in AllGO)
        {
            obj.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// 全部送りなので親を起動
    /// </summary>
    public void AnimationEnd()
    {
        // A ShanghaiSceneManager has to exist in the scene; DontRequireReceiver only tolerates a
        // missing setAcPare method on it.
        ShanghaiSceneManager shSceneManager = FindObjectOfType(typeof(ShanghaiSceneManager)) as ShanghaiSceneManager;
        shSceneManager.SendMessage("setAcPare", SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// アニメーション中にscaleのアニメを廃止
    /// </summary>
    public void DestroyScaleComponent()
    {
        Destroy(chara);
    }


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetTextures(int areaIndex, int stageIndex) {
        UITexture uiTexture = chara.GetComponent<UITexture>();
        // Expects a child named "BackGround" that carries a UITexture.
        UITexture bg = transform.FindChild("BackGround").GetComponent<UITexture>();
        AssetBundleManager abManager = AssetBundleManager.Instance;
        // The bundle is chosen by area and the asset by constellation, both one-based and two
        // digits: areaIndex 0 with constellation index 2 loads texture_03 from area_bg_01.
        int constellationIndex = StageDataUtil.GetConstellationIndex(stageIndex);
        string bundleName = string.Format("area_bg_{0:D2}", areaIndex + 1);
        string assetName = string.Format("texture_{0:D2}", constellationIndex + 1);
        // The same texture is assigned to both the character and the background.
        uiTexture.mainTexture = bg.mainTexture = abManager.GetAsset(bundleName, assetName) as Texture2D;
    }
}

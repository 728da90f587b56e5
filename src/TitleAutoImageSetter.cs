/*
 * Adjusts the title logo and start image once, at Start, to the screen size. A 1200x800 screen
 * gets a fixed enlargement and offset. Other sizes that don't match the reference widths or height
 * get a scale interpolated between 960x640 and 1200x800.
 */
using UnityEngine;

/// <summary>
/// タイトル用画面の、内部状態による動的な表示更新
/// </summary>
public class TitleAutoImageSetter : MonoBehaviour{

	[SerializeField] private UITexture mTitleBack;
	[SerializeField] private UISprite mTitleLogo;
	[SerializeField] private UISprite mStartImage;
	[SerializeField] private UITexture mUnderBar;
	[SerializeField] private UISprite mObnedorLogo;
	[SerializeField] private UISprite mCopyRight;

	private	float screenRate;
	private float mScreenW;
	private float mScreenH;
	private Vector3 getScaleLogoDef;
	private Vector3 getPosLogoDef;
	private Vector3 getScaleStartDef;


	//デフォルト画面サイズの設定
	private static int DEFAULT_SCREEN_WIDTH1 = 960;
	private static int DEFAULT_SCREEN_WIDTH2 = 1136;
	private static int DEFAULT_SCREEN_HEIGHT = 640;
	private static int DEFAULT_SCREEN_WIDTH3 = 1200;
	private static int DEFAULT_SCREEN_HEIGHT3 = 800;


	//最大拡大率
	private static float DEFAULT_MAX_RATE = 0.2f;


	//表中強調されているサイズ
	private static float DEFAULT_SCREEN_RATE1 = (float)DEFAULT_SCREEN_WIDTH1/DEFAULT_SCREEN_HEIGHT;
	private static float DEFAULT_SCREEN_RATE2 = (float)DEFAULT_SCREEN_WIDTH2/DEFAULT_SCREEN_HEIGHT;
	private static float DEFAULT_SCREEN_RATE3 = (float)DEFAULT_SCREEN_WIDTH3/DEFAULT_SCREEN_HEIGHT3;



	// Use this for initialization
	void Start () {

		// The default scale and position are saved before any change, so the interpolated case
		// works from the prefab values.
		getScaleStartDef = mStartImage.transform.localScale;
		getScaleLogoDef = mTitleLogo.transform.localScale;
		getPosLogoDef = mTitleLogo.transform.localPosition;


		bool isAdjusted = false;
		Vector3 vec_scale_grad1;
		Vector3 vec_scale_grad2;
		Vector3 vec_pos1;
		Vector3 vec_pos2;

		//画面サイズの取得
		mScreenW = Screen.width;
		mScreenH = Screen.height;

		float scale_grad = mScreenW / mScreenH;

		//ターゲットと合致していれば
		if( scale_grad == DEFAULT_SCREEN_RATE1 || scale_grad == DEFAULT_SCREEN_RATE2 || scale_grad == DEFAULT_SCREEN_RATE3 )
		{
			//微修正が入るのは、最大値のiPhoneのみ
			if( mScreenW == DEFAULT_SCREEN_WIDTH3 && mScreenH == DEFAULT_SCREEN_HEIGHT3 )
			{

				vec_scale_grad1 = mTitleLogo.transform.localScale;
				vec_pos1 = mTitleLogo.transform.localPosition;
				vec_scale_grad2 = mStartImage.transform.localScale;
				vec_pos2 = mStartImage.transform.localPosition;

				mTitleLogo.transform.localScale = new Vector3(vec_scale_grad1.x * 1.2f ,vec_scale_grad1.y * 1.2f, vec_scale_grad1.z);
				mStartImage.transform.localScale = new Vector3(vec_scale_grad2.x * 1.2f ,vec_scale_grad2.y * 1.2f, vec_scale_grad2.z);
				mTitleLogo.transform.localPosition = new Vector3(vec_pos1.x + 20 , vec_pos1.y - 40 , vec_pos1.z );
				mStartImage.transform.localPosition = new Vector3(vec_pos2.x + 50 , vec_pos2.y - 100 , vec_pos2.z );
				isAdjusted = true;
			}
		}
		if( !isAdjusted )
		{
			// All three conditions must hold, so any screen with width 960 or 1136, or with height
			// 640, keeps the prefab layout, e.g. 1280x640.
			if( mScreenW != DEFAULT_SCREEN_WIDTH1 && mScreenW != DEFAULT_SCREEN_WIDTH2 && mScreenH != DEFAULT_SCREEN_HEIGHT )
			{
				// The rates measure how far each side lies from 960x640 toward 1200x800. For
				// example, 1080x720 gives 0.5 for both and a scale of 1.1.
				float rate_def_width1 = (mScreenW - DEFAULT_SCREEN_WIDTH1)/(DEFAULT_SCREEN_WIDTH3 - DEFAULT_SCREEN_WIDTH1);
				float rate_def_height1 = (mScreenH - DEFAULT_SCREEN_HEIGHT)/(DEFAULT_SCREEN_HEIGHT3 - DEFAULT_SCREEN_HEIGHT);
				float scale_width = 1.0f + rate_def_width1*DEFAULT_MAX_RATE; 
				float scale_height = 1.0f + rate_def_height1*DEFAULT_MAX_RATE;
				float set_scale = 1.0f; 
				float rebase_rate = 1.0f; 

				//どっちの拡大率が大きいかを検査する
				if( scale_width < scale_height )
				{
					set_scale = scale_width;
					rebase_rate = rate_def_width1;
				}
				else
				{
					set_scale = scale_height;
					rebase_rate = rate_def_height1;
				}

				mTitleLogo.transform.localScale = new Vector3(getScaleLogoDef.x*set_scale, getScaleLogoDef.y*set_scale, getScaleLogoDef.z);
				mStartImage.transform.localScale = new Vector3(getScaleStartDef.x*set_scale, getScaleStartDef.y*set_scale, getScaleStartDef.z);
				mTitleLogo.transform.localPosition = new Vector3(getPosLogoDef.x + 20.0f * rebase_rate , getPosLogoDef.y - 40.0f * rebase_rate , getPosLogoDef.z );
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}

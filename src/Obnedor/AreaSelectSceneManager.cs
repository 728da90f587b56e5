/*
 * Builds the area-select screen: it fetches DataManager and BGMManager, starts the title BGM and
 * fades in. It then binds every area icon's press to SelectStage and enables only icons within the
 * saved area-open counter. Last, it enables the tutorial component while the cleared tutorial is
 * unfinished. Pressing an unlocked icon stores its area in the shared status and loads the
 * stage-select scene; Exit loads the same scene without setting an area.
 */
using UnityEngine;
using System.Collections;

namespace Obnedor
{
	/// <summary>
	/// エリアセレクトを管理する
	/// </summary>
	public class AreaSelectSceneManager : SceneBase 
	{
		BGMManager bgmManager;
		//仮素材に使う
		[SerializeField]
		GameObject[] AreaIcon;
		[SerializeField]
		GameObject AreaScale;
		
		DataManager dataManager;
		
		[SerializeField]
		GameObject Arrow;
		[SerializeField]
		GameObject Main;
		[SerializeField]
		AnimationCurve curve;
		bool isIconScale=true;
		float Rotation=65f;
		
		public string MessageWindow;
		
		/// <summary>
		/// Initialize.
		/// </summary>
		IEnumerator Start () 
		{
            dataManager = commonManager.GetOptionManager<DataManager>();
			int i = 0;
			bgmManager = commonManager.GetOptionManager<BGMManager>();
			bgmManager.StartBGM(BGMManager.BGMType.Title, true,true);
            commonManager.FadeIn();
			//エリアの有効化
		    SELECTED_AREA[] sa =(SELECTED_AREA[]) System.Enum.GetValues(typeof(SELECTED_AREA));
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();

			foreach(GameObject go in AreaIcon){
				  AreaIconCotrol aic =	go.GetComponent<AreaIconCotrol>();
				aic.onPress = SelectStage;	
			
				// Icon i gets enum value i+1, skipping the first value, so AreaIcon may hold at
				// most one entry fewer than SELECTED_AREA has values; with AreaOpenCounter 1,
				// icons 0 and 1 are enabled and the rest are shown locked with their scale effect
				// off.
				aic.MyArea  = sa[i+1];
				UIButtonScale2 uibs2 = go.GetComponent<UIButtonScale2>();
			
				if(status.AreaOpenCounter >= i){
					aic.OnIcon(true,MessageWindow);
					uibs2.enabled = true;
				}else{
					aic.OnIcon(false,MessageWindow);
					uibs2.enabled = false;
				}
				i++;
			}
			
			InitTutorial();
			
			yield return null;
		}
		
		void Awake(){
            commonManager.FadeIn();
		}
		
		void Update () {
			
		}
		
		/// <summary>
		/// tutorial表示判定
		/// </summary>
		void InitTutorial()
        {
            bool finished = PlayerPrefsManager.IsFinishTutorial(PlayerPrefsManager.TutorialType.Cleared);
            if ( !finished )
            {
                TutorialAreaSelect tutorial = GetComponent<TutorialAreaSelect>();
                tutorial.enabled = true;
            }
		}
		
		/// <summary>
		/// ステージを選択する
		/// </summary>

		bool SelectStage(AreaIconCotrol obj)
		{

			Debug.Log("OnClick = "+ obj.MyArea);

			dataManager.ShStatus.CurrentArea = obj.MyArea;
			SceneChange("StageSelectVer2",true,null);
			
			return true;
		}
		
		public void Exit(){
			SceneChange("StageSelectVer2",true,null);
		}
	}
}

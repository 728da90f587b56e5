/*
 * Menu window whose button handlers close it and, once closing finishes, forward a command to the
 * scene by SendMessage. Retries draw on bhManager.Counter, which Start also shows alongside the
 * limited-event text. HowToInit and setUndo adjust the window before use.
 */
using UnityEngine;
using UniLibInternal;

namespace Obnedor
{
	[RequireComponent (typeof(UIWindow))]
	public class StageBHMenuWindow : MonoBehaviour {

		public UICustomFontLabel LimitedNum;
		public GameObject LimitedWord;
		public UILabel LimitedDate;

		/// <summary>
		/// Set by HowToInit; when set, InfoEnd closes without asking the stage-select scene to open
		/// the black hole.
		/// </summary>
		private bool InitFlag = false;

		[SerializeField]
		GameObject UndoControl;
		
		public void HowToInit () {
			InitFlag = true;
		}

		// 「おまかせくん」の一時対応。画像が変更になったらこの処理は削除する。
		public void setUndo (bool on) {
			if ( on ) {
				// 何もしない
			}else {
				UndoControl.SetActive(false);
			}
		}

		void Start () {
			// A counter above -1 is shown only in the layout variant that has a word object and no
			// date label.
			if( CommonManager.GetInstance().bhManager.Counter > -1 && LimitedWord != null && LimitedDate == null ){
				LimitedWord.SetActive(true);
				LimitedNum.text = CommonManager.GetInstance().bhManager.Counter.ToString();
			}
			// Limited_Flag 0 or 1 writes the limited text into the date label; flag 1 also hides
			// the word object.
			if( CommonManager.GetInstance().bhManager.Limited_Flag == 0 || 
			   CommonManager.GetInstance().bhManager.Limited_Flag == 1){
				if( LimitedDate != null ) { 
					LimitedDate.text = CommonManager.GetInstance().bhManager.Limited_Word;
					if( CommonManager.GetInstance().bhManager.Limited_Flag == 1 ){
						LimitedWord.SetActive(false);
					}
				}
			}
		}
		
		void Update () {
		}

		void RetryStage ()	// 同じ盤面でやり直し
		{
			UIWindow window = GetComponent<UIWindow>();
			
			// Counter -1 retries without limit, a positive counter is spent one per retry, and 0
			// opens the limit window. Example: Counter 2 allows two retries, and the third press
			// shows the window.
			if( CommonManager.GetInstance().bhManager.Counter == -1 ){
				// The handler is attached before Close, so the scene runs RetryStage only after
				// the close finishes.
				window.onCloseFinish += (obj) => {
					SceneBase scene = ObnedorTools.FindObject<SceneBase>();
					scene.SendMessage( "RetryStage" , SendMessageOptions.DontRequireReceiver );
				};
				window.Close();
			}else if( CommonManager.GetInstance().bhManager.Counter > 0 ){
				CommonManager.GetInstance().bhManager.Counter--;
				window.onCloseFinish += (obj) => {
					SceneBase scene = ObnedorTools.FindObject<SceneBase>();
					scene.SendMessage( "RetryStage" , SendMessageOptions.DontRequireReceiver );
				};
				window.Close();

			}else{
				window.Close();
				ObnedorTools.CreateFromResourcePrefabInParent<UIWindow> ( "Prefabs/UI/StageBHLimitedWindow" , CommonManager.GetInstance().popupRoot.gameObject );
				CommonManager.GetInstance().bhManager.Counter = 0;   // データを残さないため
				// The format string has no placeholders, so the event name is logged unchanged.
				FlurryWrapper.LogEvent(string.Format("BlackHole_Replay_Limit", new object[0]));
			}
		}

		void NewGame ()
		{
			UIWindow window = GetComponent<UIWindow>();

			window.onCloseFinish += (obj) => {
				SceneBase scene = ObnedorTools.FindObject<SceneBase>();
				scene.SendMessage( "NewStage" , SendMessageOptions.DontRequireReceiver );
			};
			window.Close();

		}

		void SelectUndo ()
		{
			UIWindow window = GetComponent<UIWindow>();
			
			window.onCloseFinish += (obj) => {
				SceneBase scene = ObnedorTools.FindObject<SceneBase>();
				// Both messages go to the same scene, in this order, after the window has closed.
				scene.SendMessage( "UndoLastMinuteGetHaiBGM" , SendMessageOptions.DontRequireReceiver );
				scene.SendMessage( "TimeReplay" , SendMessageOptions.DontRequireReceiver );
			};
			window.Close();
		}

		void ReView ()
		{
			UIWindow window = GetComponent<UIWindow>();
			
			window.onCloseFinish += (obj) => {
				SceneBase scene = ObnedorTools.FindObject<SceneBase>();
				scene.SendMessage( "ReView" , SendMessageOptions.DontRequireReceiver );
				};

			window.Close();
		}

		void InfoEnd ()
		{
			UIWindow window = GetComponent<UIWindow>();
			
			if ( InitFlag == false ) {
				window.onCloseFinish += (obj) => {
					StageSelectVer2SceneManager scene = GameObject.FindObjectOfType( typeof(StageSelectVer2SceneManager) ) as StageSelectVer2SceneManager;
					scene.SendMessage( "OnClickBlackHole" , SendMessageOptions.DontRequireReceiver );
				};
			}

			window.Close();
		}

		void CloseWindows ()
		{
			UIWindow window = GetComponent<UIWindow>();
			window.Close();
		}

		void ToStageSelectScene ()
		{
			SceneBase scene = ObnedorTools.FindObject<SceneBase>();
			scene.SceneChange( "StageSelectVer2",true , null );
		}

	}
}

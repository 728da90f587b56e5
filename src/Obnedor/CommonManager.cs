using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// シーンをまたいで共通の管理。 Made from its prefab on first use and kept across scene loads:
	/// the popup root, the fade veil, the values handed to the next scene, the stamina recovery
	/// timer and the option managers (DataManager, BGMManager, ...), each on a child of its own.
	/// </summary>
	public class CommonManager : MonoBehaviour
	{
		private const string PREFAB_PATH = "Prefabs/CommonManager";
		private const float FADE_TIME = 0.5f;

		private static CommonManager instance;

		public PopupRoot popupRoot;
		public GameObject fadeInOutRoot;
		public UISprite fadeVeil;
		public TapjoyManager tapjoyManager;

		[SerializeField] private DataManager dataManager;
		[SerializeField] private BGMManager bgmManager;
		[SerializeField] private SEManager seManager;
		[SerializeField] private MobaFrameWorkConnection mobaFrameWorkConnection;
		[SerializeField] private Indicator indicator;
		[SerializeField] private CountDownTimer staminaTimer;
		[SerializeField] private CurrentTimeManager currentTimeManager;
		[SerializeField] private TouchEffectManager touchEffectManager;
		[SerializeField] private ResourceManager resourceManager;

		public Dictionary<string, object> nextSceneParm = new Dictionary<string, object>();
		public BlackHoleManager bhManager = new BlackHoleManager();

		public StageDataColumn SelectStageData { get; set; }
		public bool IsCurrentStageCleared { get; set; }
		public bool IsGiveUpMainGame { get; set; }
		public string UserInquiryCode { get; set; }

		public CurrentTimeManager CurrentTimeManager
		{
			get { return currentTimeManager; }
			set { currentTimeManager = value; }
		}

		public TouchEffectManager TouchEffectManager
		{
			get { return touchEffectManager; }
			set { touchEffectManager = value; }
		}

		public Action<CountDownTimer> OnFinishRecoverStaminaTimer { get; set; }

		/// <summary>
		/// 次のスタミナ回復までの残り時間 ("mm:ss")
		/// </summary>
		public string RecoverStaminaTime
		{
			get { return ObnedorTools.FormatTime((long)Mathf.Ceil(staminaTimer.timeCount)); }
		}

		public static CommonManager GetInstance()
		{
			if (instance == null) {
				// Awake sets instance while the copy is made, so the managers inside can use it.
				UnityEngine.Object.Instantiate(Resources.Load(PREFAB_PATH) as GameObject);
			}
			return instance;
		}

		private void Awake()
		{
			instance = this;
			gameObject.name = "CommonManager";
			DontDestroyOnLoad(gameObject);
			fadeVeil.alpha = 0.0f;
			fadeInOutRoot.SetActive(false);
			staminaTimer.onComplete = (timer) => {
				if (OnFinishRecoverStaminaTimer != null) { OnFinishRecoverStaminaTimer(timer); }
			};
		}

		public T GetOptionManager<T>() where T : Component
		{
			return GetComponentInChildren<T>();
		}

		/// <summary>
		/// 端末の言語に合わせてローカライズを設定する
		/// </summary>
		public void SetLocalize()
		{
			Localization.language = ObnedorTools.isSystemLanguageJapanese() ? "Japanese" : "English";
		}

		/// <summary>
		/// スタミナ回復タイマー開始 (the status's remaining seconds to the next point)
		/// </summary>
		public void SetRecoverStaminaTimer()
		{
			staminaTimer.TimerStart(UserDataUtil.GetShanghaiStatus().StaminaTime);
		}

		public void StopRecoverStaminaTimer()
		{
			staminaTimer.TimerStop(true);
		}

		public void FadeIn()
		{
			StartCoroutine(Fade(0.0f));
		}

		/// <summary>
		/// 画面を覆うベールの不透明度を alpha へ変える。 The veil is gone once a game scene removes it.
		/// </summary>
		public IEnumerator Fade(float alpha)
		{
			if (fadeVeil == null) { yield break; }
			fadeInOutRoot.SetActive(true);
			TweenAlpha.Begin(fadeVeil.gameObject, FADE_TIME, alpha);
			yield return new WaitForSeconds(FADE_TIME);
			if (alpha <= 0.0f && fadeVeil != null) {
				fadeInOutRoot.SetActive(false);
			}
		}
	}
}

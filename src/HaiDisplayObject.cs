/*
 * Draws one tile of a layered tile board with NGUI. Create builds a face sprite and four shadow
 * sprites under one parent and positions them from the tile's grid coordinates. MatViewMake
 * creates one object per HaiObject with rising depths. The first Create builds the static
 * sprite-name table and loads the tween data. Each frame CheckShadowFlag reads the live neighbour
 * links into the HaiShadowObject and reapplies alpha, which shows or hides each shadow by its
 * flag. A press goes to the onPress callback for selectable tiles and plays a colour-and-scale
 * refusal animation otherwise; Kill, Respone and the colour properties change state later, and
 * Kill waits for that animation to end.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ShanghaiLib;

public class HaiDisplayObject : MonoBehaviour
{
	public delegate bool InputCallback (HaiDisplayObject hai);
	/// <summary>
	/// Holds the shadow visibility flags: alpha reads shadowFlags[0..3] for shadows A–D, and
	/// CheckShadowFlag writes setTop, setRightA and setRightB. Create adds one when none is set.
	/// </summary>
	public HaiShadowObject shadowScript;
	/// <summary>
	/// Invoked by OnPress for selectable tiles; its bool result is ignored.
	/// </summary>
	public InputCallback    onPress;

	/// <summary>
	/// Board model for this tile: grid x/y/z, neighbour links, alive and selectable state, and the
	/// type that picks its sprite.
	/// </summary>
	public HaiObject    haiObject;

	/// <summary>
	/// Serialized record of the tile's id, pair id and shadow component, filled at the end of
	/// Create.
	/// </summary>
	[Serializable]
	public class HaiObjectParm
	{
    	public int ID;
    	public int pairID;
		public HaiShadowObject shadowScript;
	};

	// serialize
	[SerializeField]
	private HaiObjectParm haiObjectParm;
	
	private const string FUSE_SPRITE_NAME = "pai_c_043";

	private bool            _isHint = false;
	private bool            _isDontGet = false;
	public bool             isHint {
		get {
			return _isHint;
		}
		// Recolours only when the value changes, so assigning the same value leaves a red
		// selection colour in place.
		set {
			if (_isHint != value) {
				_isHint = value;
				if (_isHint) {
					m_color = Color.yellow;
				} else {
					m_color = Color.white;
				}
			}
		}
	}
	public bool isDontGet {
		get {
			return _isDontGet;
		}
		// Unlike isHint, recolours on every assignment: grey when set, otherwise white, which
		// replaces any hint or selection colour.
		set {
			_isDontGet = value;
			if ( _isDontGet ) {
				m_color = Light_Gray;
			}
			else {
				m_color = Color.white;
			}
		}
	}

	/// <summary>
	/// Face sprite size; SetPosition uses width and height minus the edge thickness as the grid
	/// step.
	/// </summary>
	private const float HAI_WIDTH = 86;
	private const float HAI_HEIGHT = 108;
	private const float HAI_WTHICK = 12;
	private const float HAI_HTHICK = 12;
	private const float HAI_WZURE = 3;
	private const float HAI_HZURE = 4;

	/// <summary>
	/// Scale that Respone gives each shadow sprite.
	/// </summary>
	private const float HAI_WIDTH2 = 93;
	private const float HAI_HEIGHT2 = 115;

	/// <summary>
	/// Base shadow offset; Create adds each SHADOW_*_POS, so shadow A sits at (8.5+1.3, -8.5-2.35)
	/// = (9.8, -10.85).
	/// </summary>
	private const float HAI_SHADOW_OFSET_X = 8.5f;
	private const float HAI_SHADOW_OFSET_Y = 8.5f;

	private const int SHADOW_A_ID = 0;
	private const int SHADOW_B_ID = 1;
	private const int SHADOW_C_ID = 2;
	private const int SHADOW_D_ID = 3;

	/// <summary>
	/// Lets LocalDatabaseInitialize build the static table and curve data once for all instances.
	/// </summary>
	private static bool isFirstCreate = true;

	/// <summary>
	/// Maps a tile type to its sprite number; LocalDatabaseInitialize fills it and GetSpriteName
	/// reads it.
	/// </summary>
	private static Dictionary<HaiType, int> spriteNameDictionary = null;

	Color Light_Gray = new Color(0.6f, 0.6f, 0.6f);

	// グローバルシャドーオフセット
	private static Vector3 SHADOW_A_POS = new Vector3(  1.3f, -2.35f, 0);
	private static Vector3 SHADOW_B_POS = new Vector3( 0.75f, -1.05f, 0);
	private static Vector3 SHADOW_C_POS = new Vector3( 0.75f, -0.95f, 0);
	private static Vector3 SHADOW_D_POS = new Vector3( 0.60f, -1.00f, 0);

	// グローバルシャドーオーバーサイズ
	private static Vector3 SHADOW_A_SIZE = new Vector3( 89, 18, 1 );
	private static Vector3 SHADOW_B_SIZE = new Vector3( 93, 61.5f, 1 );
	private static Vector3 SHADOW_C_SIZE = new Vector3( 93, 109.5f, 1 );
	private static Vector3 SHADOW_D_SIZE = new Vector3( 92, 115, 1 );






	private Color      _color = Color.white;
	public Color       m_color {
		get { return _color; }
		// Copies only RGB and takes alpha from the sprite, so a colour change keeps any fade; the
		// result goes to the face sprite.
		private set {
			_color.r = value.r;
			_color.g = value.g;
			_color.b = value.b;
			_color.a = sprite.alpha;
			_sprite.color = _color;
		}
	}
	
	private Vector3 _offset = Vector3.zero;
	public Vector3 offset {
		get { return _offset; }
		set {
			// Repositions only when the value differs, so assigning the current offset does
			// nothing.
			if (_offset != value) {
				_offset = value;
				SetPosition (this);
			}
		}
	}

	private UISprite _sprite = null;
	public UISprite sprite {
		get {
			// Looked up on first use when unset; Create assigns it directly.
			if (_sprite == null ) {
				_sprite = gameObject.GetComponent<UISprite>();
			}
			return _sprite;
		}
		private set { _sprite = value; }
	}

	private UISprite _sprite2 = null;
	public UISprite sprite2 { 
		get {
			// When the field is null, looks up a UISprite on this object; callers test the result
			// for null.
			if (_sprite2 == null ) {
				_sprite2 = gameObject.GetComponent<UISprite>();
			}
			return _sprite2;
		}
		private set { _sprite2 = value; }
	}

	private UISprite _sprite3 = null;
	public UISprite sprite3 { 
		get {
			if (_sprite3 == null ) {
				_sprite3 = gameObject.GetComponent<UISprite>();
			}
			return _sprite3;
		}
		private set { _sprite3 = value; }
	}

	private UISprite _sprite4 = null;
	public UISprite sprite4 { 
		get {
			if (_sprite4 == null ) {
				_sprite4 = gameObject.GetComponent<UISprite>();
			}
			return _sprite4;
		}
		private set { _sprite4 = value; }
	}

	private UISprite _sprite5 = null;
	public UISprite sprite5 { 
		get {
			if (_sprite5 == null ) {
				_sprite5 = gameObject.GetComponent<UISprite>();
			}
			return _sprite5;
		}
		private set { _sprite5 = value; }
	}

	private float      _alpha = 0.0f;
	public float       alpha {
		get { return _alpha; }
		set {
			// The face sprite takes the value. Each shadow sprite takes it only when its
			// shadowFlags entry is set and gets 0 otherwise, e.g. value 1 with flags
			// {true,false,…} shows A and hides B. Needs shadowScript whenever a shadow sprite
			// exists.
			_alpha = value;
			sprite.alpha = value;
			if (sprite2 != null) {
				if (shadowScript.shadowFlags[0])
					sprite2.alpha = value;
				else
					sprite2.alpha = 0;
			}

			if (sprite3 != null) {
				if (shadowScript.shadowFlags[1])
					sprite3.alpha = value;
				else
					sprite3.alpha = 0;
			}
			
			if (sprite4 != null) {
				if (shadowScript.shadowFlags[2])
					sprite4.alpha = value;
				else
					sprite4.alpha = 0;
			}
			
			if (sprite5 != null) {
				if (shadowScript.shadowFlags[3])
					sprite5.alpha = value;
				else
					sprite5.alpha = 0;
			}
		}
	}

	bool _isFuse = false;
	public bool isFuse {
		get { return _isFuse; }
		set {
			// Acts only on change: swaps to the face-down sprite, or back to the name derived from
			// displayType.
			if (_isFuse != value) {
				_isFuse = value;
				// sprite set
				if (sprite != null) {
					if (_isFuse == true) {
						sprite.spriteName = FUSE_SPRITE_NAME;
					} else {
						sprite.spriteName = GetSpriteName (haiObject.displayType, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// True while a tap animation runs; it blocks a second refusal animation and makes the kill
	/// coroutines wait.
	/// </summary>
	bool isAnimate = false;
	
	void Awake ()
	{
	}

	void Start ()
	{
	}

	void Update()
	{
		// Keeps the shadows in step with neighbours removed or restored since the last frame.
		CheckShadowFlag ();
	}
	
	/// <summary>
	/// Colour tween settings loaded once by LocalDatabaseInitialize; the refusal animation reads
	/// them.
	/// </summary>
	private static HaiDisplayObjectCurveData animationData = null;

	/// <summary>
	/// NGUI press handler: called with true on press and false on release.
	/// </summary>
	void OnPress (bool flag)
	{
		if (!flag) { // when Release
			return;
		}

		// Selectable tiles pass the press to the callback and play no animation here.
		if ( haiObject.isSelectable &&  onPress != null ) {
			onPress (this);
			return;
		}
		if (!haiObject.isSelectable && ! isAnimate) {
			// Resets scale first, so a half-finished pop can't shrink the base scale the animation
			// later reads.
			transform.localScale = new Vector3(1,1,1);

			StartCoroutine (TapAnimarionNotSelectable ());
		}
	}

	IEnumerator TapAnimarionNotSelectable()
	{
		// Removes existing colour and scale tweens, so a new tap restarts the animation instead of
		// stacking tweens.
		var tweens = GetComponents<Obnedor.TweenColorMultipleWithChildren> ();
		if (tweens != null && tweens.Length > 0) {
			foreach (var t in tweens) {
				Destroy (t);
			}
		}
		var tweens2 = GetComponents<TweenScale> ();
		if (tweens2 != null && tweens2.Length > 0) {
			foreach (var t in tweens2) {
				Destroy (t);
			}
		}
		
		// donttake anim
		isAnimate = true;
		// Counts unfinished tweens; each onFinished callback decrements it.
		int tweencount = 0;
		// Greyed tiles keep their grey.
		if ( ! isDontGet ) {
			m_color = Color.white;
		}
		yield return null;
		// Tweens colour across all children with the loaded duration, colour and curve.
		UITweener tw = Obnedor.TweenColorMultipleWithChildren.Begin (gameObject, animationData.time, animationData.color);
		tw.animationCurve = animationData.curve;
		tweencount += 1;
		EventDelegate.Add (tw.onFinished, LambdaCallback.Create (gameObject, () => {
			Destroy(tw);
			sprite.MakePixelPerfect();
			if (sprite2 != null) {
				sprite2.MakePixelPerfect();
			}
			if (sprite3 != null) {
				sprite3.MakePixelPerfect();
			}
			if (sprite4 != null) {
				sprite4.MakePixelPerfect();
			}
			if (sprite5 != null) {
				sprite5.MakePixelPerfect();
			}
			tweencount -= 1;
		}, true).Exec);
		sprite.MakePixelPerfect();
		if (sprite2 != null) {
			sprite2.MakePixelPerfect();
		}
		if (sprite3 != null) {
			sprite3.MakePixelPerfect();
		}
		if (sprite4 != null) {
			sprite4.MakePixelPerfect();
		}
		if (sprite5 != null) {
			sprite5.MakePixelPerfect();
		}
		
		// Read after the pixel-perfect pass, so the pop returns to the current scale.
		var base_scale = transform.localScale;
		yield return null;
		
		// tap anim
		transform.localScale = base_scale * 0.95f;
		// Starts at 95% and tweens back over 0.05s, e.g. base 1 begins at 0.95.
		var ts = TweenScale.Begin(gameObject, .05f, base_scale);

		tweencount += 1;
		EventDelegate.Add (ts.onFinished, LambdaCallback.Create (gameObject, () => {
			Destroy(ts);
			sprite.MakePixelPerfect();
			if (sprite2 != null) {
				sprite2.MakePixelPerfect();
			}
			if (sprite3 != null) {
				sprite3.MakePixelPerfect();
			}
			if (sprite4 != null) {
				sprite4.MakePixelPerfect();
			}
			if (sprite5 != null) {
				sprite5.MakePixelPerfect();
			}
			tweencount -= 1;
		}, true).Exec);
		// Waits for the tweens before clearing isAnimate.
		while(tweencount > 0) {
			yield return null;
		}
		isAnimate = false;
	}
	/// <summary>
	/// The same shrink-and-return pop without the colour tween. isAnimate is cleared only in the
	/// tween's finish callback.
	/// </summary>
	IEnumerator TapAnimationSelectable() 
	{
		sprite.MakePixelPerfect();
		if (sprite2 != null) {
			sprite2.MakePixelPerfect();
		}
		if (sprite3 != null) {
			sprite3.MakePixelPerfect();
		}
		if (sprite4 != null) {
			sprite4.MakePixelPerfect();
		}
		if (sprite5 != null) {
			sprite5.MakePixelPerfect();
		}
	
	
		// tap anim
		isAnimate = true;
		var base_scale = transform.localScale;
		transform.localScale = base_scale * 0.95f;
		yield return null;
	
		var ts = TweenScale.Begin(gameObject, .05f, base_scale);
		
		EventDelegate.Add (ts.onFinished, LambdaCallback.Create (gameObject, () => {
			Destroy (ts);
			sprite.MakePixelPerfect ();
			if (sprite2 != null) {
				sprite2.MakePixelPerfect ();
			}
			if (sprite3 != null) {
				sprite3.MakePixelPerfect ();
			}
			if (sprite4 != null) {
				sprite4.MakePixelPerfect ();
			}
			if (sprite5 != null) {
				sprite5.MakePixelPerfect ();
			}
			isAnimate = false;
		}, true).Exec);
	}
	
	/// <summary>
	/// Marks the model dead at once so neighbours' shadow checks ignore it; with delay,
	/// deactivation waits for any tap animation.
	/// </summary>
	public void Kill(bool delay = true) {
		haiObject.isAlive = false;
		if (delay) {
			StartCoroutine (KillDelay ());
		}
		else {
			gameObject.SetActive(false);
		}
	}

	// 下記官舎が同時不可タップ直後はSetActiveがうまく作動しないためのDelay
	IEnumerator KillDelay() {
		while (isAnimate) {
			yield return null;
		}
		gameObject.SetActive (false);
	}
	
	/// <summary>
	/// Hides the tile through alpha at once, then restores alpha to 1 before deactivating, so a
	/// later Respone shows it.
	/// </summary>
	IEnumerator KillDelayAlphaZero() {
		alpha = 0;
		haiObject.isAlive = false;
		while (isAnimate) {
			yield return null;
		}
		alpha = 1;
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Restores a killed tile: removes all tweens, clears selection, resets scales and offset, and
	/// reactivates it.
	/// </summary>
	public void Respone() {
		var tweens = GetComponents <UITweener> ();
		foreach (var t in tweens) {
			Destroy(t);
		}
		isAnimate = false;


		SetSelect (false);
		haiObject.isAlive = true;
		sprite.transform.localScale = new Vector3 (HAI_WIDTH, HAI_HEIGHT, 1);
		if (sprite2 != null) {
			sprite2.transform.localScale = new Vector3 (HAI_WIDTH2, HAI_HEIGHT2, 1);
		}
		if (sprite3 != null) {
			sprite3.transform.localScale = new Vector3 (HAI_WIDTH2, HAI_HEIGHT2, 1);
		}
		if (sprite4 != null) {
			sprite4.transform.localScale = new Vector3 (HAI_WIDTH2, HAI_HEIGHT2, 1);
		}
		if (sprite5 != null) {
			sprite5.transform.localScale = new Vector3 (HAI_WIDTH2, HAI_HEIGHT2, 1);
		}

		transform.localScale = new Vector3 (1, 1, 1);
		
		// Moves the tile back only if the offset was nonzero.
		offset = Vector3.zero;
		
		sprite.MakePixelPerfect();
		if (sprite2 != null) {
			sprite2.MakePixelPerfect();
		}
		if (sprite3 != null) {
			sprite3.MakePixelPerfect();
		}
		if (sprite4 != null) {
			sprite4.MakePixelPerfect();
		}
		if (sprite5 != null) {
			sprite5.MakePixelPerfect();
		}
		
		gameObject.SetActive(true);
}
	
	/// <summary>
	/// Selected shows red. Deselecting falls back to hint yellow or white and doesn't restore the
	/// grey of isDontGet.
	/// </summary>
	public void SetSelect(bool flg) {
		if (flg) {
			m_color = Color.red;
		}
		else {
			if (isHint) {
				m_color = Color.yellow;
			}
			else {
				m_color = Color.white;
			}
		}
	}
	
	/// <summary>
	/// Numbers the sprites in order: NUMBER 1–9 → 1–9, CIRCLE → 10–18, WAN → 19–27, EWNS 28–31,
	/// HAKU 32–34, FLOWER 35–38, SOUZOU 39–42.
	/// </summary>
	static void LocalDatabaseInitialize()
	{
		if (isFirstCreate) {
			isFirstCreate = false;
			
			//デハート型からスプライト名への辞書
			if (spriteNameDictionary == null) {

				spriteNameDictionary = new Dictionary<HaiType, int>();
				for (ushort num = 1; num <= 9; num++) {
					spriteNameDictionary.Add(new HaiType(HaiTypeCategory.NUMBER, num), num);
					spriteNameDictionary.Add(new HaiType(HaiTypeCategory.CIRCLE, num), num + 9);
					spriteNameDictionary.Add(new HaiType(HaiTypeCategory.WAN, num), num + 18);
				}
				
				// Each later group starts after the current count, so the numbers stay
				// consecutive.
				var count = spriteNameDictionary.Count;
				for (ushort num = 1; num <= 4; num++) {
					spriteNameDictionary.Add(new HaiType(HaiTypeCategory.EWNS, num), num + count);
				}
				
				count = spriteNameDictionary.Count;
				for (ushort num = 1; num <= 3; num++) {
					spriteNameDictionary.Add(new HaiType(HaiTypeCategory.HAKU, num), num + count);
				}
				
				count = spriteNameDictionary.Count;
				for (ushort num = 1; num <= 4; num++) {
					spriteNameDictionary.Add(new HaiType(HaiTypeCategory.FLOWER, num), num + count);
				}
				
				count = spriteNameDictionary.Count;
				for (ushort num = 1; num <= 4; num++) {
					spriteNameDictionary.Add(new HaiType(HaiTypeCategory.SOUZOU, num), num + count);
				}

			}

			animationData = Resources.Load("Prefabs/Shanghai/HaiDisplayObjectCurveData") as HaiDisplayObjectCurveData;
		}
	}

	/// <summary>
	/// Shared flag that each Create sets from whether the tile has anything below it.
	/// </summary>
	private static bool notShadow = true;
	
	/// <summary>
	/// Builds the tile under panel: a face sprite at depth, four shadow sprites at depth-1 offset
	/// down-right, a collider, and this component wired to them.
	/// </summary>
	private static HaiDisplayObject Create(HaiObject hai, GameObject panel, UIAtlas atlas, int depth) {
		GameObject newObject = NGUITools.AddChild(panel);
		newObject.gameObject.name = string.Format("autoNewHaiObject{0:000}", depth);
		newObject.transform.localScale = new Vector3(1, 1, 1);
		
		LocalDatabaseInitialize();
		string spriteName;
		spriteName = GetSpriteName(hai.displayType, false);
		
		// 表スプライト
		UISprite haBCSprite = NGUITools.AddSprite (newObject, atlas, spriteName);
		haBCSprite.MarkAsChanged ();
		haBCSprite.MakePixelPerfect ();
		haBCSprite.gameObject.name = string.Format ("hai{0:000}({1}:{2})", depth, hai.type.Category, hai.type.Value);
		haBCSprite.depth = depth;
		
		// The widget collider lets NGUI deliver OnPress to this object.
		NGUITools.AddWidgetCollider (newObject);
		
		// グローバルシャドウ (A)
		UISprite haBCSprite1 = NGUITools.AddSprite (newObject, atlas, "pai_shadow_a");
		haBCSprite1.MarkAsChanged ();
		haBCSprite1.MakePixelPerfect();
		haBCSprite1.transform.localPosition = new Vector3 (HAI_SHADOW_OFSET_X + SHADOW_A_POS.x, -HAI_SHADOW_OFSET_Y + SHADOW_A_POS.y, haBCSprite.transform.localPosition.z);
		haBCSprite1.gameObject.name = string.Format("haishadowA{0:000}({1}:{2})", depth - 1, hai.type.Category, hai.type.Value);
		haBCSprite1.depth = depth - 1;
		
		// グローバルシャドウ (B)
		UISprite haBCSprite2 = NGUITools.AddSprite (newObject, atlas, "pai_shadow_b");
		haBCSprite2.MarkAsChanged ();
		haBCSprite2.MakePixelPerfect();
		haBCSprite2.transform.localPosition = new Vector3 (HAI_SHADOW_OFSET_X + SHADOW_B_POS.x, -HAI_SHADOW_OFSET_Y + SHADOW_B_POS.y, haBCSprite.transform.localPosition.z);
		haBCSprite2.gameObject.name = string.Format("haishadowB{0:000}({1}:{2})", depth - 1, hai.type.Category, hai.type.Value);
		haBCSprite2.depth = depth - 1;
		
		// グローバルシャドウ (C)
		UISprite haBCSprite3 = NGUITools.AddSprite (newObject, atlas, "pai_shadow_c");
		haBCSprite3.MarkAsChanged ();
		haBCSprite3.MakePixelPerfect();
		haBCSprite3.transform.localPosition = new Vector3 (HAI_SHADOW_OFSET_X + SHADOW_C_POS.x, -HAI_SHADOW_OFSET_Y + SHADOW_C_POS.y, haBCSprite.transform.localPosition.z);
		haBCSprite3.gameObject.name = string.Format("haishadowC{0:000}({1}:{2})", depth - 1, hai.type.Category, hai.type.Value);
		haBCSprite3.depth = depth - 1;
		
		// グローバルシャドウ (D)
		UISprite haBCSprite4 = NGUITools.AddSprite (newObject, atlas, "pai_shadow_d");
		haBCSprite4.MarkAsChanged ();
		haBCSprite4.MakePixelPerfect();
		haBCSprite4.transform.localPosition = new Vector3 (HAI_SHADOW_OFSET_X + SHADOW_D_POS.x, -HAI_SHADOW_OFSET_Y + SHADOW_D_POS.y, haBCSprite.transform.localPosition.z);
		haBCSprite4.gameObject.name = string.Format("haishadowD{0:000}({1}:{2})", depth - 1, hai.type.Category, hai.type.Value);
		haBCSprite4.depth = depth - 1;
		
		// 牌オブジェクト生成
		HaiDisplayObject obj = newObject.AddComponent<HaiDisplayObject>();
		if (obj.shadowScript == null) {
			obj.shadowScript = newObject.AddComponent<HaiShadowObject>();
		}
		// Every shadow starts visible until CheckShadowFlag runs.
		for (int i = 0; i < 4; i++)
			obj.shadowScript.shadowFlags[i] = true;
		obj.haiObject = hai;
		obj.sprite = haBCSprite;
		obj.sprite2 = haBCSprite1;
		obj.sprite3 = haBCSprite2;
		obj.sprite4 = haBCSprite3;
		obj.sprite5 = haBCSprite4;
		
		// 影処理
		if (hai.linkDown [0] == null)
			notShadow = true;
		else
			notShadow = false;
		
		// 牌表示位置設定
		SetPosition (obj);
		
		// グローバルシャドウ消去
		if (notShadow) {
			// A tile with nothing below loses all four shadow sprites and their references.
			obj.sprite2 = null;
			UnityEngine.Object.Destroy(haBCSprite1);
			obj.sprite3 = null;
			UnityEngine.Object.Destroy(haBCSprite2);
			obj.sprite4 = null;
			UnityEngine.Object.Destroy(haBCSprite3);
			obj.sprite5 = null;
			UnityEngine.Object.Destroy(haBCSprite4);
		}
		obj.gameObject.layer = panel.layer;
		obj.haiObjectParm = new HaiObjectParm ();
		obj.haiObjectParm.ID = hai.id;
		obj.haiObjectParm.pairID = hai.pairID;
		obj.haiObjectParm.shadowScript = obj.shadowScript;
		// Reapplies the face alpha so the shadow sprites pick up the initial flags.
		obj.alpha = obj.sprite.alpha;
		
		return obj;
	}

	/*
	 * 各牌に対してグローバルシャドウの可視非可視を設定する。
	 * 牌のリンクを見て判定。
	 *
	 */
	public void CheckShadowFlag () {
		// The flags are recomputed from scratch on every call.
		shadowScript.setTop = false;
		shadowScript.setRightA = false;
		shadowScript.setRightB = false;
		
		// 上面の牌にリンクがある場合は影を見せない。
		if ((haiObject.linkTop [0] != null && haiObject.linkTop [0].isAlive) 
		    || 
		    (haiObject.linkTop [1] != null && haiObject.linkTop [1].isAlive)) {
			// When only linkTop[0] is alive, the top shadow is set only if that tile is not left
			// of this one.
			if ((haiObject.linkTop [1] != null && haiObject.linkTop [1].isAlive) || haiObject.linkTop [0].x >= haiObject.x)
				shadowScript.setTop = true;
		}
		
		// 右がリンクしていて、リンクしている牌左に影あり。
		if (haiObject.linkRight [0] != null && haiObject.linkRight [0].isAlive) {
			HaiObject RightHaiObject = haiObject.linkRight[0];
			// Coordinates are in quarter-tile steps. A right neighbour exactly 4 rows up sets the
			// top shadow, 1–3 rows up sets right A, and the same row sets right B; e.g. this y=8
			// and neighbour y=6 gives right A.
			if (RightHaiObject.x >= haiObject.x && RightHaiObject.y == haiObject.y - 4) {
				shadowScript.setTop = true;
			}
			else if (RightHaiObject.x > haiObject.x && RightHaiObject.y >= haiObject.y - 3 && RightHaiObject.y < haiObject.y) {
				shadowScript.setRightA = true;
			}
			else if (RightHaiObject.y == haiObject.y) {
				shadowScript.setRightB = true;
			}
		}
		
		// グローバルシャドウフラグ - ユニーク牌右側牌リンクチェック
		if (haiObject.linkRight [0] != null && haiObject.linkRight [0].isAlive && haiObject.linkRight [1] != null && haiObject.linkRight [1].isAlive) {
			// Two live right neighbours set right B whatever the branch above chose.
			shadowScript.setRightB = true;
		}
		
		// Reapplies alpha so shadow visibility follows the shadowFlags.
		alpha = sprite.alpha;
	}

	/// <summary>
	/// Throws KeyNotFoundException for a type missing from the table; e.g. CIRCLE 3 maps to 12 and
	/// gives pai_c_012.
	/// </summary>
	private static string GetSpriteName(HaiType type, bool is_mono)
	{
		int spinum = spriteNameDictionary[type];

		return string.Format("{0}{1:D3}", "pai_c_", spinum);
	}
	
	/// <summary>
	/// The grid step is 18.5 across and 24 down, and each z level shifts 15 left and 16 up. E.g.
	/// x=4, y=4, z=1 gives x = 74-15+43 = 102 and y = -96+16-54 = -134, before the offset is added.
	/// </summary>
	private static void SetPosition(HaiDisplayObject hdo) {
		Vector3 pos;
		pos = new Vector3();
		HaiObject hai = hdo.haiObject;
		
		pos.x = hai.x * (HAI_WIDTH - HAI_WTHICK) / 4 - hai.z * 15f + 43;
		pos.y = -hai.y * (HAI_HEIGHT - HAI_HTHICK) / 4 + hai.z * 16f - 54;
		pos.z = 0;
		pos += hdo.offset;
		hdo.gameObject.transform.localPosition = new Vector3 (pos.x, pos.y, 0);
	}
	
	/// <summary>
	/// Depth starts at 2 and rises by 2, so each tile's shadows at depth-1 sit between it and the
	/// previous tile. Later tiles in hailist draw above earlier ones.
	/// </summary>
	public static HaiDisplayObject[] MatViewMake(GameObject root, HaiObject[] hailist, UIAtlas atlas) {
		int depth = 2;
		List<HaiDisplayObject> matlist = new List<HaiDisplayObject> ();
		notShadow = true;
		foreach (HaiObject hai in hailist) {
			HaiDisplayObject m = Create(hai, root, atlas, depth);
			matlist.Add (m);
			depth += 2;
		}
		return matlist.ToArray ();
	}

	/// <summary>
	/// Clones the face sprite into a new holder under panel, 10 units nearer in z, and fades it
	/// out. The fade takes 0.3s while growing to 2x, or 0.6s without scaling. Both objects are
	/// destroyed when the fade ends.
	/// </summary>
	public void SelectScalAnimation(GameObject panel, bool scale = true) {
		Color orgColor = sprite.color;

		GameObject newObject = NGUITools.AddChild(panel);
		newObject.gameObject.name = string.Format("effHai{0:000}", sprite.depth);
		// The clone is made from opaque white, and then the original colour is restored.
		sprite.color = new Color (1, 1, 1, 1);
		GameObject effect1 = NGUITools.AddChild (newObject, sprite.gameObject);
		sprite.color = orgColor;
		effect1.transform.localScale = sprite.transform.localScale;
		newObject.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z - 10);
		Vector3 targetscale = new Vector3 (2.0f, 2.0f, 1);
		if (scale) {
			TweenScale.Begin (newObject, .3f, targetscale);
		}

		float time = 0.6f;
		if (scale) {
			time = 0.3f;
		}
		var ta = TweenAlpha.Begin (newObject, time, 0);
		EventDelegate.Add (ta.onFinished, LambdaCallback.Create (gameObject, () => {
			if (scale) {
				Destroy(ta);
			}
			Destroy(effect1);
			Destroy(newObject);
		}, true).Exec);
	}
}

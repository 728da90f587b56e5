// Stand-in for the NGUI user-interface library (global namespace): widgets hold their state, tweens
// run on simulated time and fire onFinished, UICamera's fall-through target takes the taps that hit
// nothing, Localization.Get reads the game's text table, NGUITools works on the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A callback, or a message to an object as a prefab's or scene's inspector wiring sends it (that
// part is serialized, so a copy sends to the copy).
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	readonly Callback callback;
	[SerializeField] GameObject target;
	[SerializeField] string message;

	EventDelegate() { }

	public EventDelegate(Callback call) { callback = call; }

	internal EventDelegate(GameObject target, string message)
	{
		this.target = target;
		this.message = message;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		var d = new EventDelegate(callback);
		list.Add(d);
		return d;
	}

	internal static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray())
		{
			d.callback?.Invoke();
			if (d.target) d.target.SendMessage(d.message, null, SendMessageOptions.RequireReceiver);
		}
	}
}

// The game's text table, Resources/Localization.txt in NGUI's CSV form: a "KEY,<language>,..."
// header, then a line a key with its text in each language. A key it lacks is given back.
public class Localization
{
	static string[][] rows;

	public static string language { get; set; } = "Japanese";

	public static string Get(string key)
	{
		if (rows == null)
		{
			var asset = Resources.Load("Localization") as TextAsset;
			string text = asset == null ? "" : System.Text.Encoding.UTF8.GetString(asset.bytes);
			rows = text.Split('\n').Select(line => line.TrimEnd('\r').Split(',')).ToArray();
		}
		int column = Array.IndexOf(rows[0], language);
		string[] row = rows.FirstOrDefault(r => r[0] == key);
		return row != null && column > 0 && column < row.Length ? row[column] : key;
	}
}

public class UIRect : MonoBehaviour
{
	public virtual float alpha { get; set; } = 1f;
}

public class UIWidget : UIRect
{
	Color widgetColor = Color.white;

	public Color color { get { return widgetColor; } set { widgetColor = value; } }
	public override float alpha { get { return widgetColor.a; } set { widgetColor.a = value; } }
	public virtual int depth { get; set; }
	public int width { get; set; } = 100;
	internal int height { get; set; } = 100;
	public virtual Texture mainTexture { get; set; }
	public virtual Shader shader { get; set; }

	public virtual void MakePixelPerfect() { }
	public virtual void MarkAsChanged() { }

	// What the Player's dump shows of this widget.
	internal virtual string Shown { get { return null; } }
}

public class UIBasicSprite : UIWidget
{
}

public class UISprite : UIBasicSprite
{
	internal UIAtlas atlas { get; set; }
	public string spriteName { get; set; } = "";

	/// <summary>
	/// Does nothing here, while NGUI resizes the sprite to its size in the atlas.
	/// </summary>
	public override void MakePixelPerfect() { }
	public override void MarkAsChanged() { }

	internal override string Shown { get { return "sprite " + spriteName; } }
}

public class UITexture : UIBasicSprite
{
	public Rect uvRect { get; set; }
	public override Texture mainTexture { get; set; }
	public override Shader shader { get; set; }
}

public class UILabel : UIWidget
{
	public string text { get; set; } = "";

	internal override string Shown { get { return "\"" + text + "\""; } }
}

public class UIAtlas : MonoBehaviour
{
}

public class UIRoot : MonoBehaviour
{
}

// A button whose click sends the messages its inspector wiring gives (a prefab description's "send").
public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick() { EventDelegate.Execute(onClick); }
}

public class UICamera : MonoBehaviour
{
	public static GameObject fallThrough;
}

public class UIWidgetContainer : MonoBehaviour
{
}

public class UIGrid : UIWidgetContainer
{
	internal float cellHeight = 200f;

	// Lays the active children out in one column, in hierarchy order.
	public virtual void Reposition()
	{
		// Always one column spaced by cellHeight, while NGUI's grid also honours its arrangement,
		// per-line limit, cell width and sorting, none of which exist here.
		int i = 0;
		for (int c = 0; c < transform.childCount; c++)
		{
			Transform child = transform.GetChild(c);
			if (!child.gameObject.activeInHierarchy) continue;
			child.localPosition = new Vector3(0f, -cellHeight * i++, child.localPosition.z);
		}
	}
}

public class UIProgressBar : UIWidgetContainer
{
	public float value { get; set; }
}

public class UISlider : UIProgressBar
{
}

public class UIToggle : UIWidgetContainer
{
	public bool value { get; set; }

	void OnClick() { value = !value; }
}

public class UIInput : MonoBehaviour
{
	public string value { get; set; } = "";

	// Typed text, as NGUI delivers it to the selected input.
	void OnInput(string text) { value += text; }
}

public class UIScrollView : MonoBehaviour
{
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UIDraggableCamera : MonoBehaviour
{
	public Vector2 scale = new Vector2(1f, 1f);
}

public class UIViewport : MonoBehaviour
{
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;
}

public class UISpriteAnimation : MonoBehaviour
{
}

// ---- tweens ----

public abstract class UITweener : MonoBehaviour
{
	public AnimationCurve animationCurve = new AnimationCurve();
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public float delay;
	public float duration = 1f;

	float factor;
	float direction = 1f;
	float startTime = -1f;

	public Transform cachedTransform { get { return transform; } }

	void OnEnable()
	{
		startTime = -1f;
	}

	void Update()
	{
		if (startTime < 0f) startTime = Time.time + delay;
		if (Time.time < startTime) return;
		factor += duration > 0f ? direction * Time.deltaTime / duration : direction;
		bool done = direction > 0f ? factor >= 1f : factor <= 0f;
		factor = Math.Clamp(factor, 0f, 1f);
		// The raw linear factor goes to OnUpdate: animationCurve is never sampled, and every tween
		// plays once. NGUI shapes the factor by the curve and the tween's method, and can loop or
		// ping-pong by style.
		OnUpdate(factor, done);
		if (!done) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public virtual void Play(bool forward)
	{
		direction = forward ? 1f : -1f;
		enabled = true;
		startTime = -1f;
	}

	public void PlayForward() { Play(true); }

	public void ResetToBeginning()
	{
		factor = direction > 0f ? 0f : 1f;
		startTime = -1f;
		OnUpdate(factor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		onFinished.Clear();
		EventDelegate.Add(onFinished, del);
	}

	internal static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = go.GetComponent<T>() ?? go.AddComponent<T>();
		tween.duration = duration;
		tween.factor = 0f;
		tween.direction = 1f;
		tween.startTime = -1f;
		tween.delay = 0f;
		tween.enabled = true;
		return tween;
	}

	internal void Finish()
	{
		OnUpdate(1f, true);
		enabled = false;
		EventDelegate.Execute(onFinished);
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value
	{
		get { UIRect r = GetComponent<UIRect>(); return r != null ? r.alpha : 1f; }
		set { UIRect r = GetComponent<UIRect>(); if (r != null) r.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha, float delay = 0f)
	{
		var tween = Begin<TweenAlpha>(go, duration);
		tween.from = tween.value;
		tween.to = alpha;
		tween.delay = delay;
		// A zero or negative duration jumps to the end value and runs onFinished at once. NGUI's
		// zero-length Begin sets the end value and disables the tween without calling onFinished.
		if (duration <= 0f) tween.Finish();
		return tween;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished) { cachedTransform.localPosition = from + (to - from) * factor; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		var tween = Begin<TweenPosition>(go, duration);
		tween.from = go.transform.localPosition;
		tween.to = pos;
		if (duration <= 0f) tween.Finish();
		return tween;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished) { cachedTransform.localScale = from + (to - from) * factor; }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		var tween = Begin<TweenScale>(go, duration);
		tween.from = go.transform.localScale;
		tween.to = scale;
		if (duration <= 0f) tween.Finish();
		return tween;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished) { cachedTransform.localRotation = Quaternion.Euler(from + (to - from) * factor); }
}

// ---- helpers ----

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent)
	{
		var go = new GameObject("GameObject");
		Attach(go, parent);
		return go;
	}

	public static GameObject AddChild(this GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab);
		Attach(go, parent);
		return go;
	}

	public static T AddChild<T>(this GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	static void Attach(GameObject go, GameObject parent)
	{
		if (parent == null) return;
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T found = t.GetComponent<T>();
			if (found != null) return found;
		}
		return null;
	}

	public static UISprite AddSprite(this GameObject go, UIAtlas atlas, string spriteName, int depth = int.MaxValue)
	{
		UISprite sprite = AddChild<UISprite>(go);
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		// An unset depth becomes 0 here, while NGUI picks the next depth above the widgets already
		// under go.
		sprite.depth = depth == int.MaxValue ? 0 : depth;
		return sprite;
	}

	public static int RandomRange(int min, int max)
	{
		return UnityEngine.Random.Range(min, max + 1);
	}

	public static void AddWidgetCollider(GameObject go)
	{
		// Only adds an unsized BoxCollider if there is none, while NGUI also fits the collider to
		// the widget's bounds.
		if (go.GetComponent<Collider>() == null) go.AddComponent<BoxCollider>();
	}

	public static void Destroy(UnityEngine.Object obj)
	{
		if (obj is GameObject go) go.transform.parent = null;
		UnityEngine.Object.Destroy(obj);
	}
}

public static class NGUIMath
{
	// The box around the widgets under trans, in trans's own space.
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		Vector3 min = Vector3.zero, max = Vector3.zero;
		bool any = false;
		foreach (UIWidget w in trans.gameObject.GetComponentsInChildren<UIWidget>())
		{
			// Each widget counts as a width-by-height box centred on its position, with pivot,
			// scale and rotation ignored, while NGUI uses the widget's actual corners.
			Vector3 p = w.transform.position - trans.position;
			Vector3 half = new Vector3(w.width / 2f, w.height / 2f, 0f);
			Vector3 lo = p - half, hi = p + half;
			min = any ? new Vector3(Math.Min(min.x, lo.x), Math.Min(min.y, lo.y), Math.Min(min.z, lo.z)) : lo;
			max = any ? new Vector3(Math.Max(max.x, hi.x), Math.Max(max.y, hi.y), Math.Max(max.z, hi.z)) : hi;
			any = true;
		}
		return new Bounds { center = (min + max) * 0.5f, size = max - min };
	}
}

// ---- the UI library's inventory example, which three scripts in the game copy ----

public class InvBaseItem
{
	public enum Slot { None, Weapon, Shield, Body, Shoulder, Bracers, Boots, Trinket }

	public int id16;
	public Slot slot;
	public int minItemLevel = 1;
	public int maxItemLevel = 50;
}

public class InvGameItem
{
	public enum Quality { Broken, Cursed, Damaged, Worn, Sturdy, Polished, Improved, Crafted, Superior, Enchanted, Epic, Legendary }

	internal readonly InvBaseItem baseItem;
	public Quality quality = Quality.Sturdy;
	public int itemLevel = 1;

	/// <summary>
	/// The id is dropped here, while NGUI's example item keeps it as its base item ID.
	/// </summary>
	public InvGameItem(int id, InvBaseItem bi) { baseItem = bi; }
}

public class InvDatabase : MonoBehaviour
{
	static readonly List<InvDatabase> all = new List<InvDatabase>();

	public List<InvBaseItem> items = new List<InvBaseItem>();

	public static InvDatabase[] list { get { all.RemoveAll(d => d == null); return all.ToArray(); } }

	void Awake() { all.Add(this); }

	// The database id is in the high 16 bits, the item's id16 in the low 16.
	public static InvBaseItem FindByID(int id32)
	{
		int db = id32 >> 16, id = id32 & 0xFFFF;
		InvDatabase[] dbs = list;
		if (db >= dbs.Length) return null;
		return dbs[db].items.Find(i => i.id16 == id);
	}
}

public class InvEquipment : MonoBehaviour
{
	readonly Dictionary<InvBaseItem.Slot, InvGameItem> equipped = new Dictionary<InvBaseItem.Slot, InvGameItem>();

	public InvGameItem Equip(InvGameItem item)
	{
		return item == null ? null : Replace(item.baseItem.slot, item);
	}

	public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item)
	{
		InvGameItem previous = GetItem(slot);
		if (item == null) equipped.Remove(slot);
		else equipped[slot] = item;
		return previous;
	}

	public InvGameItem GetItem(InvBaseItem.Slot slot)
	{
		return equipped.TryGetValue(slot, out InvGameItem item) ? item : null;
	}
}

public abstract class UIItemSlot : MonoBehaviour
{
	protected abstract InvGameItem observedItem { get; }
	protected abstract InvGameItem Replace(InvGameItem item);
}

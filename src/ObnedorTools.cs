using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ShanghaiLib;

/// <summary>
/// 共通ツール。 Conversions of values read from JSON (MiniJSON gives long, double, string, bool,
/// Dictionary and List), prefab creation under a parent, and small math helpers.
/// </summary>
public static class ObnedorTools
{
	public static int ToInt(this object obj)
	{
		return Convert.ToInt32(obj);
	}

	public static float ToFloat(this object obj)
	{
		return Convert.ToSingle(obj);
	}

	public static bool ToBool(this object obj)
	{
		if (obj is bool) return (bool)obj;
		if (obj is string) return (string)obj == "1" || ((string)obj).ToLower() == "true";
		return Convert.ToInt64(obj) != 0;
	}

	/// <summary>
	/// A dictionary as it is; a list (a keyed list sent as a JSON array) keyed "0", "1", ...;
	/// anything else null.
	/// </summary>
	public static Dictionary<string, object> ToSimpleDictionary(this object obj)
	{
		if (obj is Dictionary<string, object>) return (Dictionary<string, object>)obj;

		IList list = obj as IList;
		if (list == null) return null;

		var dic = new Dictionary<string, object>();
		for (int i = 0; i < list.Count; i++) {
			dic.Add(i.ToString(), list[i]);
		}
		return dic;
	}

	public static List<T> ToList<T>(object obj)
	{
		var list = new List<T>();
		foreach (object o in (IList)obj) {
			list.Add((T)o);
		}
		return list;
	}

	public static bool isSystemLanguageJapanese()
	{
		return Application.systemLanguage == SystemLanguage.Japanese;
	}

	/// <summary>
	/// 秒を "mm:ss" にする
	/// </summary>
	public static string FormatTime(long seconds)
	{
		return string.Format("{0:D2}:{1:D2}", seconds / 60, seconds % 60);
	}

	public static T FindObject<T>() where T : Component
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	/// <summary>
	/// Resourcesのプレハブを parent の子として生成する。 The copy keeps the prefab's local position,
	/// rotation and scale, and takes the parent's layer.
	/// </summary>
	public static GameObject CreateFromResourcePrefabInParent(string path, GameObject parent)
	{
		GameObject prefab = Resources.Load(path) as GameObject;
		if (prefab == null) {
			Debug.LogError("Prefab not found : " + path);
			return null;
		}

		GameObject go = UnityEngine.Object.Instantiate(prefab);
		go.transform.parent = parent.transform;
		go.transform.localPosition = prefab.transform.localPosition;
		go.transform.localRotation = prefab.transform.localRotation;
		go.transform.localScale = prefab.transform.localScale;
		go.layer = parent.layer;
		return go;
	}

	public static T CreateFromResourcePrefabInParent<T>(string path, GameObject parent) where T : Component
	{
		GameObject go = CreateFromResourcePrefabInParent(path, parent);
		return go == null ? null : go.GetComponent<T>();
	}

	public static void DestroyChildren(GameObject parent)
	{
		for (int i = parent.transform.childCount - 1; i >= 0; i--) {
			UnityEngine.Object.Destroy(parent.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// from の子を全て to の子へ移す (local position and scale are kept)
	/// </summary>
	public static void ChildMoveObject(GameObject from, GameObject to)
	{
		while (from.transform.childCount > 0) {
			Transform child = from.transform.GetChild(0);
			Vector3 pos = child.localPosition;
			Vector3 scale = child.localScale;
			child.parent = to.transform;
			child.localPosition = pos;
			child.localScale = scale;
		}
	}

	/// <summary>
	/// 重複しない乱数。 result[0..count-1] gets distinct values from offset .. offset + max - 1.
	/// </summary>
	public static void NoDoubleRand(int[] result, int count, int max, MyRandom rand, int offset)
	{
		var pool = new List<int>();
		for (int i = 0; i < max; i++) {
			pool.Add(offset + i);
		}
		for (int i = 0; i < count && pool.Count > 0; i++) {
			int index = rand.Next(pool.Count);
			result[i] = pool[index];
			pool.RemoveAt(index);
		}
	}

	/// <summary>
	/// 0 から range までの乱数 (1/10000 刻み)
	/// </summary>
	public static float random10000(float range)
	{
		return UnityEngine.Random.Range(0, 10000) * range / 10000.0f;
	}

	public static Vector3 copyVector3(Vector3 v)
	{
		return new Vector3(v.x, v.y, v.z);
	}

	public static float Degree2Radian(float degree)
	{
		return degree * (float)Math.PI / 180.0f;
	}
}

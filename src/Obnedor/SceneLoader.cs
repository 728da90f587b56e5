using System;
using System.Collections;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// シーン読み込み。 Additive adds the scene to the one open; Change replaces it. onFinished runs
	/// once the scene is loaded, then the loader removes itself.
	/// </summary>
	public class SceneLoader : MonoBehaviour
	{
		public enum LoadType
		{
			Additive,
			Change,
		}

		public Action onFinished;

		public static SceneLoader Create(string sceneName, LoadType type)
		{
			SceneLoader loader = new GameObject("SceneLoader", typeof(SceneLoader)).GetComponent<SceneLoader>();
			DontDestroyOnLoad(loader.gameObject);
			loader.StartCoroutine(loader.Load(sceneName, type));
			return loader;
		}

		private IEnumerator Load(string sceneName, LoadType type)
		{
			if (type == LoadType.Additive) {
				Application.LoadLevelAdditive(sceneName);
			} else {
				Application.LoadLevel(sceneName);
			}
			// The scene is in place from the next frame.
			yield return null;
			if (onFinished != null) { onFinished(); }
			Destroy(gameObject);
		}
	}
}

// Stand-in for Unity's WWW, AssetBundle and Caching. WWW makes the real HTTP request (POST body and
// headers as given) without blocking the frame loop; the host starts the next frame once it is
// answered. Downloaded bundles are kept in Cache/ in the data folder. An asset bundle file is a JSON
// object mapping each asset's name to its description in the Resources format; the first is the main
// asset.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		readonly string requestUrl;
		byte[] data;
		string failure;
		volatile bool finished;
		AssetBundle bundle;
		readonly int cacheVersion;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, headers, -1)
		{
		}

		WWW(string url, byte[] postData, Hashtable headers, int cacheVersion)
		{
			requestUrl = url;
			this.cacheVersion = cacheVersion;
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
			{
				foreach (DictionaryEntry h in headers)
				{
					string key = h.Key.ToString(), value = h.Value?.ToString();
					if (!request.Headers.TryAddWithoutValidation(key, value) && request.Content != null)
					{
						request.Content.Headers.Remove(key);
						request.Content.Headers.TryAddWithoutValidation(key, value);
					}
				}
			}
			Engine.Track(Send(request));
		}

		WWW(string url, byte[] cached)
		{
			requestUrl = url;
			cacheVersion = -1;
			data = cached;
			finished = true;
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
				{
					data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					else if (cacheVersion >= 0) File.WriteAllBytes(Caching.PathOf(requestUrl, cacheVersion), data);
				}
			}
			catch (Exception e)
			{
				failure = e.InnerException?.Message ?? e.Message;
			}
			finally
			{
				finished = true;
			}
		}

		public bool isDone { get { return finished; } }
		/// <summary>
		/// Only 0 or 1, where Unity reports partial download progress.
		/// </summary>
		public float progress { get { return finished ? 1f : 0f; } }
		public string url { get { return requestUrl; } }
		public string error { get { return finished ? failure : null; } }
		public byte[] bytes { get { return finished && data != null ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && finished && failure == null) bundle = AssetBundle.Read(bytes);
				return bundle;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			if (Caching.IsVersionCached(url, version)) return new WWW(url, File.ReadAllBytes(Caching.PathOf(url, version)));
			return new WWW(url, null, null, version);
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		/// <summary>
		/// Does nothing, while Unity's Dispose stops a running request.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class AssetBundle : Object
	{
		JsonElement assets;

		internal static AssetBundle Read(byte[] bytes)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(bytes))
				{
					return new AssetBundle { assets = doc.RootElement.Clone() };
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public Object mainAsset
		{
			get
			{
				foreach (JsonProperty first in assets.EnumerateObject()) return Resources.Describe(first.Value, first.Name);
				return null;
			}
		}

		public bool Contains(string name)
		{
			return assets.TryGetProperty(name, out _);
		}

		public Object Load(string name)
		{
			return assets.TryGetProperty(name, out JsonElement e) ? Resources.Describe(e, name) : null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			// The flag is ignored: Unity destroys the assets loaded from the bundle when it is
			// true, but here they stay.
			destroyed = true;
		}
	}

	public class Caching
	{
		static string Folder { get { return Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Cache")).FullName; } }

		internal static string PathOf(string url, int version)
		{
			return Path.Combine(Folder, Uri.EscapeDataString(url) + "." + version);
		}

		public static bool ready { get { return true; } }

		public static bool IsVersionCached(string url, int version)
		{
			return File.Exists(PathOf(url, version));
		}

		public static bool CleanCache()
		{
			foreach (string f in Directory.GetFiles(Folder)) File.Delete(f);
			return true;
		}
	}
}

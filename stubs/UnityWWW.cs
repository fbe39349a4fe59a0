// Stand-in for Unity's WWW downloads, textures, audio clips, asset bundles and Resources (namespace
// UnityEngine). WWW is a real HTTP GET running in the background; textures are decoded with
// StbImageSharp. A real asset bundle can't be read here, so this stand-in reads its own plain format:
// a text file with one asset name a line, where a line starting with '*' names the main asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient http = new HttpClient();
		static readonly List<WWW> all = new List<WWW>();
		static readonly Dictionary<string, WWW> cache = new Dictionary<string, WWW>();
		readonly string url;
		readonly Task<byte[]> request;
		public string error { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			request = Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage response = await http.GetAsync(url);
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					return await response.Content.ReadAsByteArrayAsync();
				}
				catch (Exception e)
				{
					error = e.Message;
					return new byte[0];
				}
			});
			lock (all) all.Add(this);
		}

		/// <summary>True while any download has not finished.</summary>
		public static bool Loading
		{
			get { lock (all) return all.Any(w => !w.isDone); }
		}

		public bool isDone => request.IsCompleted;
		public byte[] bytes => request.Result;
		public string text => Encoding.UTF8.GetString(bytes);
		public Texture2D texture => Texture2D.Decode(bytes, url);
		public AssetBundle assetBundle => new AssetBundle(text);
		public AudioClip GetAudioClip(bool threeD, bool stream) => new AudioClip { name = url, data = bytes };

		// Keeps a download by url and version for the session, and asks again only for another version.
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string key = version + " " + url;
			if (!cache.TryGetValue(key, out WWW www) || (www.isDone && www.error != null)) cache[key] = www = new WWW(url);
			return www;
		}

		internal static void Reset()
		{
			lock (all) all.Clear();
			cache.Clear();
		}
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		internal static Texture2D Decode(byte[] data, string name)
		{
			ImageResult image = ImageResult.FromMemory(data);
			return new Texture2D(image.Width, image.Height) { name = name };
		}
	}

	public class Font : Object { }

	public class AudioClip : Object
	{
		public byte[] data;
	}

	public class AssetBundle : Object
	{
		List<string> assets;
		readonly string main;

		internal AssetBundle(string text)
		{
			assets = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
			main = assets.FirstOrDefault(a => a.StartsWith("*"))?.Substring(1);
			assets = assets.Select(a => a.TrimStart('*')).ToList();
		}

		public Object mainAsset => main == null ? null : Load(main);

		// An asset is a prefab with a Renderer and a Collider, kept out of the scene until instantiated.
		public Object Load(string name)
		{
			if (assets == null || !assets.Contains(name)) return null;
			GameObject asset = new GameObject(name);
			Engine.objects.Remove(asset);
			asset.AddComponent<Renderer>();
			asset.AddComponent<Collider>();
			return asset;
		}

		// Frees the bundle; what was loaded from it stays.
		public void Unload(bool unloadAllLoadedObjects)
		{
			assets = null;
		}
	}

	public static class Resources
	{
		// A texture from the Resources folder beside the program, or null when the file is absent.
		public static Object Load(string path, Type systemTypeInstance = null)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			return file == null ? null : Texture2D.Decode(File.ReadAllBytes(file), path);
		}
	}

	public static class Caching
	{
		public static bool ready => true;
	}
}

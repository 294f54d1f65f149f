// Stand-in for the Unity engine (Resources, assets, textures, materials, Graphics, attributes): state only, nothing drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		// Resources/<path>.* next to the program, read as a TextAsset.
		public static Object Load(string path)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			if (files.Length == 0) return null;
			Array.Sort(files, StringComparer.Ordinal);
			// Whatever the file holds, the result is a TextAsset made from the alphabetically
			// first match, while Unity returns an asset of its imported type, such as a Texture2D
			// for an image.
			TextAsset asset = new TextAsset(File.ReadAllBytes(files[0]));
			asset.name = Path.GetFileName(full);
			return asset;
		}

		public static Object GetBuiltinResource(Type type, string path)
		{
			Object o = (Object)Activator.CreateInstance(type);
			o.name = Path.GetFileNameWithoutExtension(path);
			return o;
		}

		// Every live object of that type, inactive ones and assets included.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Engine.objects)
				if (o is T) list.Add((T)o);
			return list.ToArray();
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(byte[] bytes) { data = bytes; }

		public string text
		{
			get
			{
				int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, bom, data.Length - bom);
			}
		}
	}

	public class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// Takes the size from a PNG header; other data gives Unity's 8x8 placeholder and false.
		public bool LoadImage(byte[] data)
		{
			// JPG data, which Unity also decodes, counts as other data here and leaves the 8x8
			// size.
			byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			bool png = data != null && data.Length >= 24;
			for (int i = 0; png && i < sig.Length; i++) png = data[i] == sig[i];
			width = png ? BigEndian(data, 16) : 8;
			height = png ? BigEndian(data, 20) : 8;
			return png;
		}

		internal static Texture2D FromPng(byte[] data)
		{
			Texture2D t = new Texture2D(8, 8);
			t.LoadImage(data);
			return t;
		}

		static int BigEndian(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
		{
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp) { DestroyImmediate(temp); }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public class Shader : Object
	{
		// Any name gives a placeholder shader of that name.
		public static Shader Find(string name) { return new Shader { name = name }; }
		public bool isSupported { get { return true; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Material(Shader shader)
		{
			if (shader == null) throw new ArgumentNullException("shader");
			this.shader = shader;
		}

		public Shader shader { get; set; }
		public Vector2 mainTextureOffset { get; set; }

		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetInt(string name, int value) { floats[name] = value; }

		public float GetFloat(string name)
		{
			float v;
			return floats.TryGetValue(name, out v) ? v : 0f;
		}
	}

	public class Renderer : Component
	{
		Material shared;

		// Made on first use when none was set.
		public Material material
		{
			get
			{
				// Every read returns this same Material with no copy made, while Unity's material
				// getter gives the renderer its own copy of the shared material.
				if (shared == null) shared = new Material(Shader.Find("Standard"));
				return shared;
			}
			set { shared = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public static class Graphics
	{
		public static Rendering.GraphicsTier activeTier { get; set; } = Rendering.GraphicsTier.Tier3;

		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
	}

	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string itemName) { }
	}

	public sealed class ExecuteInEditMode : Attribute
	{
	}

	public sealed class HideInInspector : Attribute
	{
	}

	public sealed class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsTier { Tier1 = 0, Tier2 = 1, Tier3 = 2 }
}

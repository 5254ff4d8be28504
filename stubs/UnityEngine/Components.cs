// Stand-in for the Unity engine's cameras, lights, materials, textures, audio and UI. Graphics is
// the stand-in renderer: it records on the destination what was drawn and through which material.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera: Behaviour
	{
		public RenderTexture targetTexture;
		internal RenderTexture view;

		public static Camera main
		{
			get { return Engine.objects.Where(o => o.activeInHierarchy && o.tag == "MainCamera").SelectMany(o => o.components.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.destroyed); }
		}
	}

	public class Light: Behaviour
	{
	}

	public class Texture: Object
	{
	}

	public class RenderTexture: Texture
	{
		public Texture drawn;
		public Material material;
	}

	public class Material: Object
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public void SetFloat(string property, float value)
		{
			floats[property] = value;
		}

		public float GetFloat(string property)
		{
			return floats.GetValueOrDefault(property);
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat = null)
		{
			dest.drawn = source;
			dest.material = mat;
		}
	}

	public class AudioClip: Object
	{
	}

	public class AudioSource: Behaviour
	{
		public AudioClip clip;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	/// <summary>
	/// Here a RectTransform is a plain component added beside the object's Transform; in Unity it
	/// derives from Transform and takes the Transform's place.
	/// </summary>
	public class RectTransform: Component
	{
		public Vector2 anchorMax;
	}

	public class HeaderAttribute: Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}
}

namespace UnityEngine.UI
{
	public class Text: Behaviour
	{
		public string text = "";
	}

	public class Image: Behaviour
	{
		public Color color;
	}
}

// Stand-in for the game engine's UI: canvases, groups, images and texts. Nothing is drawn; each
// keeps what the scripts set so the host can show the screen as text. Written from the calls in
// src/.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public float scaleFactor = 1f;
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1f;
	}

	/// <summary>
	/// Holds the material and mesh it was last given.
	/// </summary>
	public class CanvasRenderer : Component
	{
		public Material material;
		public Mesh mesh;

		public void Clear()
		{
			material = null;
			mesh = null;
		}

		public void SetMaterial(Material newMaterial, Texture texture)
		{
			material = newMaterial;
		}

		public void SetMesh(Mesh newMesh)
		{
			mesh = newMesh;
		}
	}
}

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class Text : Behaviour
	{
		public string text = string.Empty;
	}
}

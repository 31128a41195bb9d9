// Stand-in for the Unity engine's rendering types (UnityEngine.Camera, Light, Renderer, MeshRenderer,
// MeshFilter, Mesh, Material, Shader, Texture2D, Graphics, ParticleEmitter, Animation): only the members
// the game calls. Nothing is rendered: these keep what the game sets, and the camera's projection
// is real.
using System.Collections.Generic;

namespace UnityEngine {
	public enum RenderingPath { VertexLit, Forward }
	public enum TransparencySortMode { Default, Orthographic }
	public enum LightType { Directional, Point }
	public enum LightShadows { None, Hard, Soft }
	public enum LightRenderMode { Auto, ForcePixel }
	public enum WrapMode { Default, Once, Loop, ClampForever }
	public enum AnimationBlendMode { Blend }

	public sealed class Camera : Behaviour {
		public float fieldOfView { get; set; } = 60f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; }
		public RenderingPath renderingPath { get; set; }
		public TransparencySortMode transparencySortMode { get; set; }

		public static Camera main {
			get {
				foreach (var gameObject in PlayerLoop.SceneObjects()) {
					if (gameObject.tag == "MainCamera" && gameObject.activeInHierarchy) {
						var camera = gameObject.GetComponent<Camera>();
						if (camera != null && camera.enabled) return camera;
					}
				}
				return null;
			}
		}

		// half the height and half the width of the view at the given depth
		Vector2 HalfView(float depth) {
			float halfHeight = orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfView(local.z);
			return new Vector3((local.x / half.x + 1f) / 2f * Screen.width, (local.y / half.y + 1f) / 2f * Screen.height, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) {
			Vector2 half = HalfView(position.z);
			var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return transform.rotation * local + transform.position;
		}
	}

	public sealed class Light : Behaviour {
		public LightType type { get; set; }
		public Color color { get; set; }
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; }
		public LightRenderMode renderMode { get; set; }
		public int cullingMask { get; set; } = -1;
	}

	public class Renderer : Component {
		internal Material[] _materials = new Material[0];
		bool _instanced;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }

		// Like Unity, the renderer's own copies of its materials are made the first time they are asked for.
		public Material[] materials {
			get {
				if (!_instanced) {
					for (int i = 0; i < _materials.Length; i++) _materials[i] = new Material(_materials[i]);
					_instanced = true;
				}
				return _materials;
			}
			set { _materials = value; _instanced = true; }
		}

		public Material material {
			get { return materials.Length > 0 ? materials[0] : null; }
			set {
				if (_materials.Length == 0) _materials = new Material[1];
				_materials[0] = value;
			}
		}

		internal override Component CloneComponent() {
			var copy = (Renderer)base.CloneComponent();
			copy._materials = (Material[])_materials.Clone();
			copy._instanced = false;
			return copy;
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class MeshFilter : Component {
		public Mesh mesh { get; set; }
	}

	public sealed class Mesh : Object {
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];

		public void RecalculateBounds() { }
		/// <summary>
		/// This stub fills the normals with zero vectors, whereas Unity computes them from the
		/// triangles.
		/// </summary>
		public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
		public void Optimize() { }
	}

	public sealed class Shader : Object {
		/// <summary>
		/// Any name gives a new shader here, whereas Unity returns null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { _name = name }; }
	}

	public sealed class Material : Object {
		Dictionary<string, object> _properties = new Dictionary<string, object>();

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture2D mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

		public Material(Shader shader) { this.shader = shader; _name = shader != null ? shader.name : string.Empty; }

		public Material(Material source) {
			_name = source._name;
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
			_properties = new Dictionary<string, object>(source._properties);
		}

		public bool HasProperty(string propertyName) {
			// Here _Color and _MainTex always count, and so does any property set earlier, whereas
			// Unity checks the properties that the shader declares.
			return propertyName == "_Color" || propertyName == "_MainTex" || _properties.ContainsKey(propertyName);
		}

		public void SetFloat(string propertyName, float value) { _properties[propertyName] = value; }
		public float GetFloat(string propertyName) { object value; return _properties.TryGetValue(propertyName, out value) ? (float)value : 0f; }
		public void SetVector(string propertyName, Vector4 vector) { _properties[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { object value; return _properties.TryGetValue(propertyName, out value) ? (Vector4)value : new Vector4(); }
		public void SetTexture(string propertyName, Texture2D texture) { _properties[propertyName] = texture; }
	}

	public sealed class Texture2D : Object {
		int _width, _height;

		public Texture2D(int width, int height) { _width = width; _height = height; }

		public int width { get { return _width; } }
		public int height { get { return _height; } }

		/// <summary>
		/// Pixel writes are dropped here, whereas Unity stores them and uploads them on Apply.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { }
		public void SetPixels(Color[] colors) { }
		public void Apply() { }
	}

	public static class Graphics {
		public static void DrawTexture(Rect screenRect, Texture2D texture) { GUI.DrawTexture(screenRect, texture); }
		/// <summary>
		/// The material is ignored here, whereas Unity draws the texture with it.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture2D texture, Material material) { GUI.DrawTexture(screenRect, texture); }
	}

	public sealed class ParticleEmitter : Component {
		public void Emit() { }
	}

	public sealed class AnimationClip : Object {
		/// <summary>
		/// Every clip lasts 1 s here, unlike Unity, where this is the clip's real length.
		/// </summary>
		public float length { get { return 1f; } }
	}

	public sealed class AnimationState {
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float weight { get; set; }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public AnimationClip clip { get; } = new AnimationClip();
	}

	public sealed class Animation : Behaviour {
		Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name] {
			get {
				AnimationState state;
				// An unknown name creates a new state here, whereas Unity returns null.
				if (!_states.TryGetValue(name, out state)) _states[name] = state = new AnimationState();
				return state;
			}
		}

		public void Play(string animation) { this[animation].enabled = true; }
		/// <summary>
		/// The fade length is ignored and the animation just plays at once, unlike Unity, which
		/// blends into it over that time.
		/// </summary>
		public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }

		internal override Component CloneComponent() {
			var copy = (Animation)base.CloneComponent();
			copy._states = new Dictionary<string, AnimationState>();
			return copy;
		}
	}
}

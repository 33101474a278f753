// Stand-in for the engine's UnityEngine.Renderer, SpriteRenderer and ParticleSystemRenderer: keep what is set on them, draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // Sorting layers by name, with made-up ids; "Default" is id 0 as in the engine.
        static readonly List<string> s_SortingLayers = new List<string> { "Default" };

        Material m_Material;
        int m_SortingLayerId;

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get => m_SortingLayerId >= 0 && m_SortingLayerId < s_SortingLayers.Count ? s_SortingLayers[m_SortingLayerId] : "Default";
            set
            {
                string n = value ?? "Default";
                int id = s_SortingLayers.IndexOf(n);
                if (id < 0) { s_SortingLayers.Add(n); id = s_SortingLayers.Count - 1; }
                m_SortingLayerId = id;
            }
        }

        public int sortingLayerID { get => m_SortingLayerId; set => m_SortingLayerId = value; }

        public Material sharedMaterial
        {
            get
            {
                if (m_Material == null) m_Material = new Material(Shader.Find("Sprites/Default"));
                return m_Material;
            }
            set => m_Material = value;
        }

        public Material material { get => sharedMaterial; set => sharedMaterial = value; }

        // Box in the object's own space, before scale: 1x1 unless a subclass knows better.
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Vector3 s = transform.lossyScale;
                Vector3 scale = new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z));
                return new Bounds(transform.position + Vector3.Scale(local.center, s), Vector3.Scale(local.size, scale));
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        internal override Bounds LocalBounds => sprite != null ? sprite.bounds : base.LocalBounds;
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}

// Stand-in for the engine's standard-assets UnityStandardAssets.ImageEffects.ImageEffectBase: keeps the shader and a blank material; renders nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;
        private Material m_Material;

        protected Material material
        {
            get
            {
                if (m_Material == null)
                    m_Material = new Material(shader);
                return m_Material;
            }
        }

        protected virtual void OnDisable()
        {
            m_Material = null;
        }
    }
}

using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Caches one material per shader name. Dispose destroys every material this factory created.
    /// </summary>
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        /// <summary>
        /// The first call for a name builds the material and throws ArgumentException if the shader
        /// is missing. Later calls return that same instance.
        /// </summary>
        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);
                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                // The name keeps only the text after the last slash, e.g. "Hidden/Post FX/Bloom"
                // gives "PostFX - Bloom". With no slash, LastIndexOf gives -1 and the whole name
                // is kept.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            foreach (var mat in m_Materials.Values)
                GraphicsUtils.Destroy(mat);

            // Clearing the cache lets a later Get build fresh materials instead of returning
            // destroyed ones.
            m_Materials.Clear();
        }
    }
}

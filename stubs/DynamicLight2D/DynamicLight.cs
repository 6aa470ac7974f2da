// Stand-in for the 2D dynamic lighting library (DynamicLight2D): DynamicLight, a light whose mesh
// is cast around 2D colliders. No mesh is built; the light keeps its material for its colour.
namespace DynamicLight2D
{
    using UnityEngine;

    public class DynamicLight : MonoBehaviour
    {
        public Material LightMaterial { get; set; } = new Material();

        /// <summary>Would recast the light's mesh against the colliders around it; nothing to do here.</summary>
        public void Rebuild()
        {
        }
    }
}

// Stand-in for the Unity engine (UnityEngine 2D physics): BoxCollider2D and a Physics2D.Raycast
// that, with a zero direction, finds the collider under a point, tested in the collider's own
// rotated and scaled frame. Layers are named by the host.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        internal virtual bool Contains(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool Contains(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return System.Math.Abs(local.x - offset.x) <= size.x / 2f && System.Math.Abs(local.y - offset.y) <= size.y / 2f;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>Host: the layer number a layer name stands for, added on first use.</summary>
        public static int NameToLayer(string layerName)
        {
            int index = names.IndexOf(layerName);
            if (index < 0)
            {
                names.Add(layerName);
                index = names.Count - 1;
            }
            return index;
        }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Aggregate(0, (mask, n) => mask | (1 << NameToLayer(n)));
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Only a zero-length cast is modelled: the hit is the last-added enabled collider in the
        /// mask that contains the origin.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = ~0)
        {
            var hit = EngineHost.FindAll<Collider2D>()
                .Where(c => c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Contains(origin))
                .LastOrDefault();
            return new RaycastHit2D { collider = hit, point = origin };
        }
    }
}

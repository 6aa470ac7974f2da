// Stand-in for the Unity engine (UnityEngine rendering types): Sprite, Texture2D, Material, the
// sprite, trail and text renderers, Camera, ParticleSystem, Animator and AnimationClip. Nothing is
// drawn or animated; each keeps the state scripts set and read. Texture sizes come from PNG headers.
using System.IO;

namespace UnityEngine
{
    public enum TransparencySortMode
    {
        Orthographic
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>A texture decoded from image bytes: the size of a PNG, else 1x1.</summary>
        internal static Texture2D FromBytes(byte[] data)
        {
            var texture = new Texture2D { width = 1, height = 1 };
            if (PngSize(data, out int w, out int h))
            {
                texture.width = w;
                texture.height = h;
            }
            return texture;
        }

        /// <summary>Width and height from a PNG's IHDR chunk, which follows the 8-byte signature.</summary>
        static bool PngSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            return width > 0 && height > 0;
        }

        static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect };
        }

        /// <summary>A sprite for an image file, named after it and covering the whole image.</summary>
        internal static Sprite FromFile(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            byte[] head = new byte[24];
            using (var stream = File.OpenRead(path))
            {
                int read = stream.Read(head, 0, head.Length);
                if (read < head.Length)
                {
                    head = null;
                }
            }
            var texture = Texture2D.FromBytes(head);
            texture.name = name;
            return new Sprite { name = name, texture = texture, rect = new Rect(0, 0, texture.width, texture.height) };
        }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        internal Material()
        {
        }
    }

    /// <summary>Base of the components that would draw something.</summary>
    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient { get; set; } = new Gradient();
        public float startWidth { get; set; } = 1f;

        /// <summary>Drops the trail drawn so far; nothing is kept here.</summary>
        public void Clear()
        {
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = Color.black;
        public TransparencySortMode transparencySortMode { get; set; }
    }

    public class ParticleSystem : Component
    {
        float lifetime = 5f;
        Color tint = Color.white;
        bool collides;

        /// <summary>A view onto the system's main settings; setting through a copy changes the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float startLifetime
            {
                get => system.lifetime;
                set => system.lifetime = value;
            }

            public Color startColor
            {
                get => system.tint;
                set => system.tint = value;
            }
        }

        /// <summary>A view onto the system's collision settings.</summary>
        public struct CollisionModule
        {
            readonly ParticleSystem system;

            internal CollisionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.collides;
                set => system.collides = value;
            }
        }

        public MainModule main => new MainModule(this);
        public CollisionModule collision => new CollisionModule(this);

        /// <summary>No particles are simulated, so playing, stopping and emitting change nothing.</summary>
        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Emit(int count)
        {
        }
    }

    public class AnimationClip : Object
    {
        /// <summary>Seconds; set by the host when it builds a clip.</summary>
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        /// <summary>There is no state machine, so a trigger changes nothing.</summary>
        public void SetTrigger(string name)
        {
        }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>Present so the scripts' "using UnityEngine.U2D" resolves; they use nothing in it.</summary>
    public class SpriteAtlas : Object
    {
    }
}

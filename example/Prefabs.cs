/*
 * Builds the prefab objects the game spawns. Each starts from EngineHost.CreatePrefab, and its
 * component's fields are filled with child nodes, sprites, colliders and particles, wired the same
 * way MainScene wires scene objects. Map assembles one tile holding nine child variants; the other
 * methods each build a single smaller effect, character, trail, list entry or toast.
 */
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs the game's scripts spawn: map tiles, characters and trails, effects, the stage
/// list entry and the perfect toast.
/// </summary>
static class Prefabs
{
    /// <summary>
    /// One unit square, the size used by every full tile collider here.
    /// </summary>
    static readonly Vector2 tile = Vector2.one;

    static SpriteRenderer Sprite(string name, Transform parent)
    {
        return Ui.Add<SpriteRenderer>(name, parent);
    }

    /// <summary>
    /// A map tile, named "Map 0" as MapRegenaration clears its pool by that name. Turn tiles are
    /// centred on their point; roads start at it and grow along their length.
    /// </summary>
    public static MapChild Map()
    {
        var root = EngineHost.CreatePrefab("Map 0");
        var map = root.AddComponent<MapChild>();
        // The action sprite starts inactive; the star is left as built.
        map.action = Sprite("action", root.transform).gameObject;
        map.action.SetActive(false);
        map.star = Sprite("star", root.transform).gameObject;

        // Start and end nodes each hold a base collider tagged "start map", centred on the point,
        // and a sprite.
        GameObject Ends(string name)
        {
            var node = Ui.Node(name, root.transform, false);
            Ui.Collider(Ui.Node("base", node.transform), "start map", tile, Vector2.zero);
            Sprite("sprite", node.transform);
            return node;
        }
        // bodyIndex is the body's position among the node's children. With 1, a sprite is added
        // first, so small ends up [sprite, body]. With 0, a slide follows, so normal ends up
        // [body, slide].
        GameObject Road(string name, int bodyIndex, float width)
        {
            var node = Ui.Node(name, root.transform, false);
            if (bodyIndex == 1)
            {
                Sprite("sprite", node.transform);
            }
            var body = Ui.Node("body", node.transform);
            // On a 1 by 1 box, offset (0, 0.5) spans y 0 to 1, so the road begins at its point.
            // Scaling only x by width narrows it, to 0.5 for small, without shortening it.
            Ui.Collider(body, "map", tile, new Vector2(0, 0.5f));
            body.transform.localScale = new Vector3(width, 1, 1);
            if (bodyIndex == 0)
            {
                Sprite("slide", node.transform);
            }
            return node;
        }
        GameObject Turn(string name, string tag, float diagonal, out GameObject tap)
        {
            var node = Ui.Node(name, root.transform, false);
            Ui.Collider(node, tag, tile, Vector2.zero);
            Sprite("sprite", node.transform);
            // The tap object is a TextMesh, returned through out into the matching tap field of
            // MapChild.
            tap = Ui.Add<TextMesh>("tap", node.transform, false).gameObject;
            if (diagonal != 0)
            {
                // The corner of both headings: a second tile turned to the diagonal, so a tap a
                // few frames off the turn still leads onto the road.
                var corner = Ui.Node("corner", node.transform);
                corner.transform.localRotation = Quaternion.Euler(0, 0, diagonal);
                Ui.Collider(corner, tag, tile, Vector2.zero);
            }
            return node;
        }

        var start = Ends("start");
        var end = Ends("end");
        var normal = Road("normal", 0, 1);
        var small = Road("small", 1, 0.5f);
        // jump passes diagonal 0 and gets no corner tile; the turns pass 45 or -45.
        var jump = Turn("jump", "jump", 0, out map.jumpTap);
        var leftup = Turn("leftup", "map", 45, out map.leftupTap);
        var rightup = Turn("rightup", "map", -45, out map.rightupTap);
        var upleft = Turn("upleft", "map", 45, out map.upleftTap);
        var upright = Turn("upright", "map", -45, out map.uprightTap);
        // The order is start, end, normal, jump, leftup, rightup, upleft, upright, small, so small
        // sits at index 8 although it was built fourth.
        map.allChildren = new[] { start, end, normal, jump, leftup, rightup, upleft, upright, small };
        return map;
    }

    /// <summary>The narrowing at both ends of a small road.</summary>
    public static MapCorner Corner()
    {
        var root = EngineHost.CreatePrefab("Corner");
        var corner = root.AddComponent<MapCorner>();
        corner.bottom = Ui.Node("bottom", root.transform).transform;
        // Each half is a 1 by 0.5 box on its own node. The bottom's offset 0.25 covers y 0 to 0.5
        // and the top's offset -0.25 covers -0.5 to 0, so the halves meet at the centre.
        Ui.Collider(Sprite("sprite", corner.bottom).gameObject, "map", new Vector2(1, 0.5f), new Vector2(0, 0.25f));
        corner.top = Ui.Node("top", root.transform).transform;
        Ui.Collider(Sprite("sprite", corner.top).gameObject, "map", new Vector2(1, 0.5f), new Vector2(0, -0.25f));
        return corner;
    }

    /// <summary>The landing after a jump.</summary>
    public static MapJumpBorder JumpBorder()
    {
        var root = EngineHost.CreatePrefab("JumpBorder");
        var border = root.AddComponent<MapJumpBorder>();
        border.child = Sprite("sprite", root.transform).transform;
        Ui.Collider(border.child.gameObject, "jump", tile, Vector2.zero);
        return border;
    }

    public static TrashChild Trash(string name)
    {
        var root = EngineHost.CreatePrefab(name);
        var trash = root.AddComponent<TrashChild>();
        trash.child = Ui.Node("child", root.transform).transform;
        trash.pieces = new[] { Sprite("piece 1", trash.child), Sprite("piece 2", trash.child), Sprite("piece 3", trash.child) };
        return trash;
    }

    public static CircleEfx Circle(string name)
    {
        var root = EngineHost.CreatePrefab(name);
        var efx = root.AddComponent<CircleEfx>();
        efx.sprite = Sprite("sprite", root.transform);
        return efx;
    }

    public static ObjectMoveEfx MoveEfx()
    {
        // The effect gets a single empty clip named Zoom and 0.3 seconds each to stay and to fade.
        var root = EngineHost.CreatePrefab("MoveEfx", typeof(Animator), typeof(TrailRenderer));
        var efx = root.AddComponent<ObjectMoveEfx>();
        efx.zoomClips = new[] { new AnimationClip { name = "Zoom" } };
        efx.star = Sprite("star", root.transform);
        efx.circle = Sprite("circle", root.transform);
        efx.timeStandOnScene = 0.3f;
        efx.timeFadeOut = 0.3f;
        return efx;
    }

    public static GameObject Character(string name)
    {
        var root = EngineHost.CreatePrefab(name, typeof(Animator));
        var character = root.AddComponent<DefaultCharacter>();
        // The Animator is fetched back with GetComponent, so it must be among the types passed to
        // CreatePrefab.
        character.animator = root.GetComponent<Animator>();
        character.playerMain = Sprite("main", root.transform).transform;
        character.playerEfx = Sprite("efx", root.transform).transform;
        character.moveParticle = Ui.Particles("move", root.transform);
        character.jumpParticle = Ui.Particles("jump", root.transform);
        character.deadParticle = Ui.Particles("dead", root.transform);
        return root;
    }

    public static PlayerTrail Trail(string name)
    {
        var root = EngineHost.CreatePrefab(name, typeof(TrailRenderer));
        var trail = root.AddComponent<DefaultTrail>();
        trail.trail = root.GetComponent<TrailRenderer>();
        return trail;
    }

    /// <summary>A stage list entry: texts on both sides, its state icons, and its button.</summary>
    public static StageViewSnap StageView()
    {
        // Both UI prefabs, this and the toast, ask CreatePrefab for a RectTransform.
        var root = EngineHost.CreatePrefab("StageView", typeof(RectTransform));
        var view = root.AddComponent<StageViewSnap>();
        var t = root.transform;
        view.imageBackground = Ui.Image("background", t);
        view.imageGroup = Ui.Panel("group", t).gameObject;
        var group = view.imageGroup.transform;
        view.imageGradient = Ui.Image("gradient", group);
        // The UIGradient sits on the gradient image, and both are kept on the view.
        view.imageUIGradient = view.imageGradient.gameObject.AddComponent<UnityEngine.UI.Extensions.UIGradient>();
        view.imageInSide = Ui.Image("inside", group);
        view.imageRank = Ui.Image("rank", group);
        view.numbText = Ui.Label("number", group);
        view.isLockedIcon = Ui.Label("lock", group);
        view.scaleOnBeat = group;
        view.titleTextLeft = Ui.Label("title left", t);
        view.statusTextLeft = Ui.Label("status left", t);
        view.noteObjLeft = Ui.Panel("note left", t).gameObject;
        view.noteTextLeft = Ui.Label("text", view.noteObjLeft.transform);
        view.titleTextRight = Ui.Label("title right", t);
        view.statusTextRight = Ui.Label("status right", t);
        view.noteObjRight = Ui.Panel("note right", t).gameObject;
        view.noteTextRight = Ui.Label("text", view.noteObjRight.transform);
        view.line = Ui.Add<LineRectScript>("line", t);
        view.button = root.AddComponent<Button>();
        // The entry's own Button calls view.Click through a persistent listener, so clicking
        // anywhere on the root reaches it.
        UnityEventTools.AddPersistentListener(view.button.onClick, view.Click);
        return view;
    }

    public static ToastPerfect Toast()
    {
        var root = EngineHost.CreatePrefab("ToastPerfect", typeof(RectTransform));
        var toast = root.AddComponent<ToastPerfect>();
        toast.message = Ui.Label("message", root.transform);
        return toast;
    }
}

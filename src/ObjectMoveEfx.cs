/*
 * Flies a star or circle sprite along a curved path from one point to another, then holds it and
 * fades it out. Run picks which sprite shows, resets position and scale, stores the callback and
 * restarts the MoveEffect coroutine. The coroutine plays the chosen animator clip and moves along
 * a quadratic Bezier curve for that clip's length. It then waits timeStandOnScene, fades over
 * timeFadeOut, invokes the callback and recycles the object.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
public class ObjectMoveEfx : MonoBehaviour
{
    public AnimationClip[] zoomClips;
    public SpriteRenderer star;
    public SpriteRenderer circle;

    public float timeStandOnScene = 1f;
    public float timeFadeOut = 1f;

    private TrailRenderer trail;
    private Animator anim;
    private Action onCompleted;
    private ObjectMoveType currType;
    
    void Awake()
    {
        anim = GetComponent<Animator>();
        trail = GetComponent<TrailRenderer>();
    }

    public void Run(ObjectMoveType type, Vector3 from, Vector3 to, float rotate, int clipIndex, Vector3 dir, Action onComplete = null)
    {
        // A NaN target would spread NaN through every Bezier position, so the object is recycled
        // at once and onComplete is never invoked.
        if (float.IsNaN(to.x) || float.IsNaN(to.y))
        {
            gameObject.Recycle();
            return;
        }

        currType = type;

        star.gameObject.SetActive(currType == ObjectMoveType.STAR);
        circle.gameObject.SetActive(currType == ObjectMoveType.CIRCLE);

        from.z = 0;
        to.z = 0;
        transform.SetScale(1);
        transform.localPosition = from;

        onCompleted = onComplete;
        // Stops any earlier MoveEffect on a reused object so two runs never move it at the same
        // time.
        StopAllCoroutines();

        StartCoroutine(MoveEffect(from, to, rotate, clipIndex, dir));
    }

    IEnumerator MoveEffect(Vector3 from, Vector3 to, float rotate, int clipIndex, Vector3 dir)
    {
        // Clamping maps an out-of-range index to the first or last clip; for example 7 with three
        // clips uses index 2. The trigger is named after the clip.
        var animClip = zoomClips[Mathf.Clamp(clipIndex, 0, zoomClips.Length - 1)];
        anim.SetTrigger(animClip.name);

        float t = 0;
        float progress = 0;
        while (t < animClip.length)
        {
            // For clips named with "Idle" the object stays put and hidden for the clip's length.
            if (!animClip.name.Contains("Idle"))
            {
                star.SetAlpha(1);
                circle.SetAlpha(1);

                t += Time.deltaTime;
                progress = t / animClip.length;
                // The control point from + dir bends the path. With from (0,0), to (4,0) and dir
                // (0,4), the point at progress 0.5 is (2,2).
                transform.localPosition = CalculateQuadraticBezierPoint(progress, from, from + dir, to);
                transform.SetRotation2D(Mathf.Lerp(0, rotate, progress), Space.World);
                trail.startWidth = 0.25f * transform.GetScaleX();
            }
            else
            {
                star.SetAlpha(0);
                circle.SetAlpha(0);
                t += Time.deltaTime;
            }

            yield return null;
        }

        // The last frame can overshoot progress 1, so the end point is set exactly.
        transform.localPosition = to;

        yield return new WaitForSeconds(timeStandOnScene);

        t = 0;
        while (t < timeFadeOut)
        {
            t += Time.deltaTime;
            progress = t / timeFadeOut;

            if (currType == ObjectMoveType.STAR)
                star.SetAlpha(Mathf.Lerp(1, 0, progress));

            if (currType == ObjectMoveType.CIRCLE)
                circle.SetAlpha(Mathf.Lerp(1, 0, progress));

            yield return null;
        }

        onCompleted?.Invoke();
        gameObject.Recycle();
    }

    Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
    {
        float u = 1 - t;
        float tt = t * t;
        Vector3 p = u * u * p0;
        p += 2 * u * t * p1;
        p += tt * p2;

        // Snaps to the end point once t reaches 0.95 while still more than 0.05 away from it.
        if (Vector3.Magnitude(p - p2) > 0.05f && t >= 0.95f)
            p = p2;

        return p;
    }

    public static Vector3 RandomDir()
    {
        // Integer Range excludes 4, so one of the four cases is always taken. Left offsets are
        // shorter, at 2.5 to 4.
        switch (UnityEngine.Random.Range(0, 4))
        {
            case 0: return Vector3.up * UnityEngine.Random.Range(2.5f, 6);
            case 1: return Vector3.down * UnityEngine.Random.Range(2.5f, 6);
            case 2: return Vector3.right * UnityEngine.Random.Range(2.5f, 6);
            case 3: return Vector3.left * UnityEngine.Random.Range(2.5f, 4);
            default: return Vector3.up;
        }
    }
}

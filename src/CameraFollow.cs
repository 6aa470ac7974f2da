/*
 * Keeps the camera at a fixed offset from the player and plays timed rotation and zoom
 * transitions. SetRotate and SetZoom only record a start, a target and a duration; LateUpdate
 * interpolates them each frame. While a transition is running, new requests are ignored unless
 * they are resets. Init loads a behaviour sequence from the game config, and each Change call
 * takes the next entry in turn to pick a zoom or a rotation.
 */
using UnityEngine;
using DG.Tweening;

public class CameraFollow : MonoBehaviour
{
    public static CameraFollow instance;

    public PlayerController target;
    public float[] zoomSizes;

    bool isRotating;
    bool isZooming;

    /// <summary>
    /// Captured in Start from the initial camera–player separation and kept for the whole session.
    /// </summary>
    Vector3 offset;
    Vector3 velocity;

    float currRotate;
    float newRotate;

    float zoomVel;
    float currZoom;
    float nextZoom;
    bool isZoomOut;

    int[] cameraBehaviour;
    int cameraBehaviourCount;

    Camera cam;

    float totalTimeRotate;
    float elapsedTimeRotate;

    float totalTimeZoom;
    float elapsedTimeZoom;
    private void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
        nextZoom = cam.orthographicSize;
        currZoom = nextZoom;

        newRotate = 0;
        totalTimeRotate = 0;
        elapsedTimeRotate = 0;
        totalTimeZoom = 1;
        elapsedTimeZoom = 0;

        isZoomOut = false;
    }

    // Start is called before the first frame update
    private void Start()
    {
        offset = transform.position - target.transform.position;


        cam.transparencySortMode = TransparencySortMode.Orthographic;
    }

    void LateUpdate()
    {
        Vector3 currentPos = transform.position;
        Vector3 destination = target.transform.position + offset;
        // A smoothTime equal to the frame time makes the follow catch up almost at once.
        transform.position = Vector3.SmoothDamp(currentPos, destination, ref velocity, Time.deltaTime);

        // Rotation stops once time runs out or the gap drops to 2 degrees or less, leaving the
        // camera at its last lerped angle.
        if (elapsedTimeRotate < totalTimeRotate && Mathf.Abs(currRotate - newRotate) > 2)
        {
            isRotating = true;
            elapsedTimeRotate += Time.deltaTime;
            float rotate = Mathf.Lerp(currRotate, newRotate, elapsedTimeRotate / totalTimeRotate);
            transform.SetRotation2D(rotate, Space.World);
        }
        else
        {
            isRotating = false;
        }


        // elapsedTimeZoom is advanced after the lerp, so the first frame of a zoom uses t = 0;
        // zooming stops once the gap is 0.1 or less.
        if (elapsedTimeZoom < totalTimeZoom && Mathf.Abs(currZoom - nextZoom) > 0.1)
        {
            isZooming = true;
            float newZoom = Mathf.Lerp(currZoom, nextZoom, elapsedTimeZoom / totalTimeZoom);
            cam.orthographicSize = newZoom;
            elapsedTimeZoom += Time.deltaTime;
        }
        else
        {
            isZooming = false;
        }
    }

    public void Init()
    {
        cameraBehaviourCount = 0;
        cameraBehaviour = GameUIManager.GameConfig.cameraBehaviour;
        if (cameraBehaviour == null)
            cameraBehaviour = new int[3] { 0, 1, 2 };
    }

    public void Change(float time, float value)
    {
        int index = cameraBehaviourCount % cameraBehaviour.Length;
        switch (cameraBehaviour[index])
        {
            case 0:
                SetZoom(time);
                break;
            case 1:
                SetRotate(value, time);
                break;
            // Values other than 0 and 1 rotate only while GameLevelHelper.Active is true. The
            // counter still advances, so a skipped slot uses up its turn.
            default:
                if (GameLevelHelper.Active)
                {
                    SetRotate(value, time);
                }
                break;
        }
        cameraBehaviourCount++;
    }

    public void SetRotate(float rotate, float time = 1.0f)
    {
        // -1 bypasses the in-progress guard and targets world angle 0. Other values are relative:
        // a current angle of 30 with rotate 90 gives a target of 120.
        if (!isRotating || rotate == -1)
        {
            currRotate = transform.GetRotation2D(Space.World);
            newRotate = rotate == -1 ? 0 : rotate + currRotate;

            elapsedTimeRotate = 0;
            totalTimeRotate = time;
        }
    }

    /// <summary>
    /// Alternates between the base size zoomSizes[0] and a random other entry. The int Random.Range
    /// excludes its upper bound, so the index is 1 to Length-1, which means zoomSizes needs at
    /// least two entries. A reset always returns to the base size.
    /// </summary>
    public void SetZoom(float time = 2, bool isReset = false)
    {
        if (!isZooming || isReset)
        {
            currZoom = cam.orthographicSize;
            if (isReset || isZoomOut)
            {
                nextZoom = zoomSizes[0];
                isZoomOut = false;

            }
            else
            {
                nextZoom = zoomSizes[Random.Range(1, zoomSizes.Length)];
                isZoomOut = true;
            }

            elapsedTimeZoom = 0;
            totalTimeZoom = time;
        }
    }
}

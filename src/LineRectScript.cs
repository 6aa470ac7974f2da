using UnityEngine;

/// <summary>
/// The line drawn between stage entries; the entries only keep a reference to it.
/// </summary>
public class LineRectScript : MonoBehaviour
{
}

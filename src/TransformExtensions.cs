/*
 * Shorthand extension methods that read or write one part of a Transform's position, scale or
 * rotation. Setters for one component copy the vector, change that component and assign it back,
 * because Transform properties return copies. The 2D rotation helpers use the z angle only.
 */
using UnityEngine;

public static class TransformExtensions
{

	public static Vector3 GetPosition(this Transform tf)
	{
		return tf.position;
	}

	public static float GetPosX(this Transform tf)
	{
		return tf.position.x;
	}

	public static float GetPosY(this Transform tf)
	{
		return tf.position.y;
	}

	public static float GetLocalPosY(this Transform tf)
	{
		return tf.localPosition.y;
	}

	public static void SetPosition(this Transform tf, Vector3 pos, Space space = Space.World)
	{
		if (space == Space.World)
		{
			tf.position = pos;
		}
		else
		{
			tf.localPosition = pos;
		}
	}

	public static void SetPosition(this Transform tf, float x, float y, float z = 0)
	{
		// All three components are written, so z becomes 0 unless given.
		Vector3 n = tf.position;
		n.x = x;
		n.y = y;
		n.z = z;
		tf.position = n;
	}

	public static void SetX(this Transform tf, float x)
	{
		Vector3 n = tf.position;
		n.x = x;
		tf.position = n;
	}

	public static void SetY(this Transform tf, float y)
	{
		Vector3 n = tf.position;
		n.y = y;
		tf.position = n;
	}

	public static void SetLocalPosition(this Transform tf, Vector3 pos)
	{
		tf.localPosition = pos;
	}

	public static void SetLocalY(this Transform tf, float y)
	{
		Vector3 n = tf.localPosition;
		n.y = y;
		tf.localPosition = n;
	}

	public static void SetLocalZ(this Transform tf, float z)
	{
		Vector3 n = tf.localPosition;
		n.z = z;
		tf.localPosition = n;
	}

	public static Vector3 GetScale(this Transform tf)
	{
		return tf.localScale;
	}

	public static float GetScaleX(this Transform tf)
	{
		return tf.localScale.x;
	}

	public static float GetScaleY(this Transform tf)
	{
		return tf.localScale.y;
	}

	public static void SetScale(this Transform tf, float scale)
	{
		// Scales all three axes alike, z included.
		tf.localScale = Vector3.one * scale;
	}

	public static void SetScale(this Transform tf, Vector3 scale)
	{
		tf.localScale = scale;
	}

	public static void SetScaleX(this Transform tf, float x)
	{
		Vector3 n = tf.localScale;
		n.x = x;
		tf.localScale = n;
	}

	public static void SetScaleY(this Transform tf, float y)
	{
		Vector3 n = tf.localScale;
		n.y = y;
		tf.localScale = n;
	}

	public static void SetScale(this Transform tf, float x, float y)
	{
		// z scale is set to 1, replacing any earlier value.
		tf.localScale = new Vector3(x, y, 1);
	}

	public static Vector3 GetRotation(this Transform tf)
	{
		return tf.rotation.eulerAngles;
	}

	public static void SetRotation(this Transform tf, Vector3 rot, Space space = Space.World)
	{
		// Space.Self sets the local rotation; any other value sets the world rotation.
		if (space == Space.Self)
		{
			tf.localRotation = Quaternion.Euler(rot);
		}
		else
		{
			tf.rotation = Quaternion.Euler(rot);
		}
	}

	public static float GetRotation2D(this Transform tf, Space space = Space.World)
	{
		float r = 0;
		if (space == Space.World)
		{
			r = tf.rotation.eulerAngles.z;
		}
		else
		{
			r = tf.localRotation.eulerAngles.z;
		}

		// Euler z comes back from 0 to 360; angles of 180 and up shift down by 360, so 315 reads
		// as -45 and results lie from -180 to below 180.
		if (r >= 180)
		{
			r -= 360;
		}
		return r;
	}

	public static void SetRotation2D(this Transform tf, float rot, Space space = Space.World)
	{
		if (space == Space.Self)
		{
			// The whole rotation is replaced by one about z, so any x or y tilt is cleared.
			tf.localRotation = Quaternion.Euler(Vector3.forward * rot);
		}
		else
		{
			tf.rotation = Quaternion.Euler(Vector3.forward * rot);
		}
	}
}

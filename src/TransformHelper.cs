/*
 * Static helpers that move a transform along one of its local axes at a speed given per second,
 * multiplying by Time.deltaTime so the step follows frame time.
 */
using UnityEngine;

public class TransformHelper
{
	public TransformHelper()
	{
	}
	public static void TranslateElementRight(Transform transform, float speed)
	{
		// At speed 200 and a 0.02 s frame, the step is 4 units.
		Vector3 helpVector3 = Vector3.right * speed * Time.deltaTime;
		transform.Translate(helpVector3);
	}

	public static void TranslateElementLeft(Transform transform, float speed)
	{
		Vector3 helpVector3 = Vector3.left * speed * Time.deltaTime;
		transform.Translate(helpVector3);
	}

	public static void TranslateElementUp(Transform transform, float speed)
	{
		Vector3 helpVector3 = Vector3.up * speed * Time.deltaTime;
		transform.Translate(helpVector3);
	}

	public static void TranslateElementDown(Transform transform, float speed)
	{
		Vector3 helpVector3 = Vector3.down * speed * Time.deltaTime;
		transform.Translate(helpVector3);
	}
}

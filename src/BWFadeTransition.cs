/*
 * Plays the fade animation and first moves the fade sphere's renderer onto the FadeOut sorting
 * layer. A call made while the animation is playing does nothing.
 */
using UnityEngine;

public class BWFadeTransition : TransitionBase {
	public GameObject FadeSphere;

	public override void StartIt (float speed = 0.5f)
	{
		if (Animation && !Animation.isPlaying) {
			DefaultTransitionSpeed = speed;
            SetSortingLayer();
			Animation.Play ();
		}
	}

    private void SetSortingLayer()
    {
        if (FadeSphere != null)
        {
            Renderer render = FadeSphere.GetComponent<Renderer>();
            // The layer is assigned only when it differs from FadeOut.
            if (render != null && render.sortingLayerName.Equals("FadeOut") == false)
            {
                render.sortingLayerName = "FadeOut";
            }
        }
    }
}

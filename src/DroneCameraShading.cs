/*
 * Post-processes the drone camera. While render is set, it blits through mat using the active
 * drone's colorfulness and darkness, and single-shot mode clears render after one frame. Until the
 * first render it shows the noSignal texture.
 */
using UnityEngine;

public class DroneCameraShading: MonoBehaviour
{
	public Material mat;
	public Texture noSignal;

	public bool singleShotOnly;
	public bool render;
	private bool renderedAlready;

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (render)
		{
			renderedAlready = true;
			DroneController dc = DroneController.active;
			if (dc != null)
			{
				mat.SetFloat("_Colorfulness", dc.colorfulness);
				mat.SetFloat("_BlackNoise", dc.darkness);
			}
			Graphics.Blit(source, destination, mat);
			if (singleShotOnly)
			{
				render = false;
			}
		}

		if (!renderedAlready)
		{
			Graphics.Blit(noSignal, destination);
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

public class FadeIn: MonoBehaviour
{
	public Image img;
	public float time;

	void Update()
	{
		var c = img.color;
		// Alpha stops rising once near opaque; time is the seconds to fade from zero to full.
		// Unscaled, since AC stops timeScale before it shows the fade.
		if (c.a < .99f)
		{
			c.a += (1f/time) * Time.unscaledDeltaTime;
		}
		img.color = c;
	}
}

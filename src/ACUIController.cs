/*
 * Redraws the central pool every frame from AC.instance: the joule count as text, a bar whose
 * width is clamped to full at maxJoules, and both countdowns rounded up and split into minutes and
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ACUIController: MonoBehaviour
{
	public RectTransform batteryBar;
	public Text batteryText;
	public Text summary;
	public int maxJoules;

	void Update()
	{
		int joules = AC.instance.joules;
		batteryText.text = joules + "kJ";
		batteryBar.anchorMax = new Vector2(
			Mathf.Min(((float)joules)/maxJoules, 1f),
			batteryBar.anchorMax.y
		);

		int secondsRem = Mathf.CeilToInt(AC.instance.secondsRemaining);
		int minutesLeft = secondsRem / 60;
		// For example, 125.2 seconds rounds up to 126 and shows as 2m 6s.
		secondsRem %= 60;

		int answerSeconds = Mathf.CeilToInt(AC.instance.secondsUntilAnswer);
		int answerMinutes = answerSeconds / 60;
		answerSeconds %= 60;
		summary.text = "Time until Last Question Answered: " + answerMinutes + "m " + answerSeconds + "s. Entropy used up in: " + minutesLeft + "m " + secondsRem + "s.";
	}
}

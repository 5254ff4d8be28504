/*
 * Shows the active drone's joules as text and sets the bar's right anchor to joules divided by
 * capacity; it does nothing while no drone is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class BatteryDisplayController: MonoBehaviour
{
	public RectTransform batteryBar;
	public Text text;

	void Update()
	{
		var dc = DroneController.active;
		if (dc == null)
		{
			return;
		}
		var j = dc.joules;
		this.text.text = j + "kJ";
		this.batteryBar.anchorMax = new Vector2((float)j/dc.jouleCapacity, this.batteryBar.anchorMax.y);
	}
}

using UnityEngine;
using UnityEngine.UI;

public class OutputController: MonoBehaviour
{
	public enum MessageType
	{
		Output,
		Error
	}

	public static OutputController instance;

	public Text text;

	void Awake()
	{
		instance = this;
	}

	public void Log(string message, MessageType type)
	{
		// Errors are shown in red rich text so they stand apart from the output.
		if (type == MessageType.Error)
		{
			message = "<color=red>" + message + "</color>";
		}
		this.text.text += message + "\n";
	}
}

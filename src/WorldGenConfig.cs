using UnityEngine;

public class WorldGenConfig: MonoBehaviour
{
	// Hyper-jumps cost the square of the difference between two worlds' distances.
	public int distanceFromCore;
}

using UnityEngine;

public class Interactible: MonoBehaviour
{
	public bool pickupable;
	public int joules;
	public bool cableUser;
	public bool crushable;
	public GameObject crushedPrefab;

	void Start()
	{
		// Registers this object on its tile so actions find it on the tile ahead of a drone.
		int worldIndex = World.GetWorldIndex(this.transform.position);
		World world = Game.instance.worlds[worldIndex].world;
		world.interactableMap[world.GetIndex(this.transform.position)] = this;
	}
}

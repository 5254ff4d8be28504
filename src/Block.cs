/*
 * On Start, ORs its blockMask into the blocked bits of the tile it sits on, in whichever world
 * contains that position.
 */
using UnityEngine;

public class Block: MonoBehaviour
{
	public World.BlockMask blockMask;

	void Start()
	{
		int worldIndex = World.GetWorldIndex(this.transform.position);
		World world = Game.instance.worlds[worldIndex].world;
		world.blocked[world.GetIndex(this.transform.position)] |= blockMask;
	}
}

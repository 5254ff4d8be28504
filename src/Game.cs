using System;
using System.Collections.Generic;
using UnityEngine;

public enum GameView
{
	DroneControl,
	WarpSelection
}

public class Game: MonoBehaviour
{
	/// <summary>
	/// A world and the settings it was generated from.
	/// </summary>
	[Serializable]
	public class WorldEntry
	{
		public WorldGenConfig config;
		public World world;
	}

	public static Game instance;

	public WorldEntry[] worlds;
	public int droneSpawnWorldIndex;
	public GameView currentView;
	public List<DroneController> drones = new List<DroneController>();

	void Awake()
	{
		instance = this;
	}

	public World GetWorld(int index)
	{
		if (index < 0 || index >= worlds.Length)
		{
			return null;
		}
		return worlds[index].world;
	}

	public void OnDroneSelect(DroneController prev, DroneController current)
	{
		// The view's current world follows the controlled drone.
		if (current != null)
		{
			World.currentWorldIndex = current.worldIndex;
		}
	}

	/// <summary>
	/// A free warp tile of the spawn world, or -1 when drones stand on all of them.
	/// </summary>
	public int GetDronePlacementTile()
	{
		World world = GetDronePlacementWorld();
		foreach (int tile in world.warpTiles)
		{
			if (!world.IsOccupied(tile))
			{
				return tile;
			}
		}
		return -1;
	}

	public World GetDronePlacementWorld()
	{
		return GetWorld(droneSpawnWorldIndex);
	}
}

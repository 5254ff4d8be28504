using System;
using System.Linq;
using UnityEngine;

public class World: MonoBehaviour
{
	[Flags]
	public enum BlockMask
	{
		Impassable = 1,
		ImpassableWithClaw = 2,
		CannotDrop = 4
	}

	/// <summary>
	/// Told the previous and the new index whenever the view's current world changes.
	/// </summary>
	public static event System.Action<int, int> currentWorldChanged;

	private static int _currentWorldIndex = 0;

	// A square of size by size tiles of 1 m, counted from this object's position along x, then z.
	public int size;
	public int[] warpTiles;

	public BlockMask[] blocked;
	public Interactible[] interactableMap;

	public static int currentWorldIndex
	{
		get { return _currentWorldIndex; }
		set
		{
			int prev = _currentWorldIndex;
			_currentWorldIndex = value;
			if (prev != value && currentWorldChanged != null)
			{
				currentWorldChanged(prev, value);
			}
		}
	}

	void Awake()
	{
		// Allocated before any Start, when Blocks and Interactibles register themselves.
		this.blocked = new BlockMask[size * size];
		this.interactableMap = new Interactible[size * size];
	}

	public static int GetWorldIndex(Vector3 position)
	{
		var worlds = Game.instance.worlds;
		for (int i = 0; i < worlds.Length; i++)
		{
			if (worlds[i].world.IsValid(position))
			{
				return i;
			}
		}
		return -1;
	}

	public bool IsValid(Vector3 position)
	{
		Vector3 local = position - this.transform.position;
		int x = Mathf.RoundToInt(local.x);
		int z = Mathf.RoundToInt(local.z);
		return x >= 0 && x < size && z >= 0 && z < size;
	}

	public int GetIndex(Vector3 position)
	{
		Vector3 local = position - this.transform.position;
		return Mathf.RoundToInt(local.x) + Mathf.RoundToInt(local.z) * size;
	}

	public Vector3 GetPosition(int index)
	{
		return this.transform.position + new Vector3(index % size, 0f, index / size);
	}

	public bool IsOccupied(int index)
	{
		return Game.instance.drones.Any(d => d.world == this && GetIndex(d.transform.position) == index);
	}

	public void AddPrefab(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		// The copy's Interactible registers itself on its Start.
		GameObject go = GameObject.Instantiate(prefab);
		go.transform.SetParent(this.transform);
		go.transform.position = position;
		go.transform.rotation = rotation;
	}

	public void RemoveObject(GameObject go)
	{
		int index = GetIndex(go.transform.position);
		if (interactableMap[index] != null && interactableMap[index].gameObject == go)
		{
			interactableMap[index] = null;
		}
		GameObject.Destroy(go);
	}
}

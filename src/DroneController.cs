/*
 * Defines the drone configuration enums and the drone component, which runs its queued Actions one
 * at a time. When idle, Update dequeues the next action, takes its cost from the battery and
 * starts its Execute coroutine; the action's FinishAction or FailAction clears isDoing so the next
 * one can start. Create pays for a new drone from the AC pool, places it on a free tile and
 * attaches the tool prefab. The static active property tracks the drone under control and tells
 * Game whenever it changes.
 */
using System.Collections.Generic;
using UnityEngine;

// Tool is the index into DroneController.toolPrefabs.
public enum Tool
{
	Grabbers,
	Wires,
	Hammer,
	FusionReactor,
	Refueler
}

public enum CPUClass
{
	Basic,
	Advanced
}

public enum CameraClass
{
	Single,
	BlackWhite,
	Color
}

public class DroneController: MonoBehaviour
{
	[Header("Creation")]
	public CPUClass cpu;
	public CameraClass camClass;
	public Tool tool;

	public int jouleCapacity;
	public int joules;

	public GameObject[] toolPrefabs;

	public float speed = .2f;
	public float turnSpeed = 20f;

	/// <summary>
	/// Created in Start, so Enqueue needs Start to have run first.
	/// </summary>
	public Queue<Action> actionQueue;

	private Interactible _holding = null; 

	private static DroneController _active = null;

	/// <summary>
	/// The coroutine handle that StopAction uses to halt the current action.
	/// </summary>
	private Coroutine running;

	public bool canStopActions
	{
		get { return this.cpu == CPUClass.Advanced; }
	}

	public bool canPickup
	{
		get { return this.tool == Tool.Grabbers; }
	}

	public bool canToggleLight
	{
		get { return this.cpu == CPUClass.Advanced; }
	}

	/// <summary>
	/// Read together with darkness by DroneCameraShading to tint the camera feed.
	/// </summary>
	public float colorfulness
	{
		get {
			switch (camClass)
			{
				case CameraClass.Single:
					return .25f;
				case CameraClass.BlackWhite:
					return 0f;
				case CameraClass.Color:
					return .4f;
				default:
					return 0f;
			}
		}
	}

	public float darkness
	{
		get {
			switch (camClass)
			{
				case CameraClass.Single:
					return .3f;
				case CameraClass.BlackWhite:
					return .7f;
				case CameraClass.Color:
					return .5f;
				default:
					return 0f;
			}
		}
	}

	public bool stutteredRender
	{
		get { return this.camClass == CameraClass.Single; }
	}

	public bool isDoing { get; private set; }
	/// <summary>
	/// Setting this first puts any held object back into the world one unit ahead and half a unit
	/// lower. It then raises the new object half a unit and pulls it one unit back onto the drone,
	/// undoing the offset of the tile it came from.
	/// </summary>
	public Interactible holding
	{
		get { return _holding; }
		set {
			if (_holding != null)
			{
				_holding.transform.SetParent(world.transform);
				_holding.transform.position += transform.rotation * Vector3.forward;
				_holding.transform.position -= new Vector3(0f,.5f,0f);
			}
			if (value != null)
			{
				value.transform.SetParent(this.transform);
				value.transform.position -= transform.rotation * Vector3.forward;
				value.transform.position += new Vector3(0f,.5f,0f);
			}

			_holding = value;
		}
	}

	public static DroneController active
	{
		get { return _active; }
		set
		{
			// Returning early on the same drone avoids a duplicate log and a repeat call to
			// OnDroneSelect.
			if (_active == value)
			{
				return;
			}

			var prev = _active;
			_active = value;
			if (value != null && OutputController.instance != null)
			{
				OutputController.instance.Log("now controlling " + value.gameObject.name, OutputController.MessageType.Output);
			}
			Game.instance.OnDroneSelect(prev, value);
		}
	}

	public World world
	{
		// Looked up from the position on every read, so a HyperJump move changes it with no extra
		// bookkeeping.
		get { return Game.instance.worlds[World.GetWorldIndex(transform.position)].world; }
	}

	public int worldIndex
	{
		get { return World.GetWorldIndex(transform.position); }
	}

	void Start()
	{
		this.isDoing = false;
		this.actionQueue = new Queue<Action>();
	}

	public static DroneController Create(GameObject prefab, string name, CameraClass camClass, CPUClass cpu, Tool tool, int batteryCapacity, int batteryFill)
	{
		// Checked before a tile or any objects are used, so a refusal leaves nothing behind.
		int cost = GetCost(camClass, cpu, tool, batteryCapacity, batteryFill);
		if (cost > AC.instance.joules)
		{
			OutputController.instance.Log("Not enough entropy available", OutputController.MessageType.Error);

			return null;
		}

		int tile = Game.instance.GetDronePlacementTile();
		if (tile == -1)
		{
			OutputController.instance.Log("All spaces for drones occupied", OutputController.MessageType.Error);
			return null;
		}
		var world = Game.instance.GetDronePlacementWorld();
		var pos = world.GetPosition(tile);
		GameObject go = GameObject.Instantiate(prefab);
		go.transform.position = pos;
		go.name = name;
		var drone = go.GetComponentInChildren<DroneController>();

		drone.camClass = camClass;
		drone.cpu = cpu;
		drone.tool = tool;
		drone.jouleCapacity = batteryCapacity;
		drone.joules = batteryFill;

		// The Tool value doubles as the index into toolPrefabs.
		GameObject toolPrefab = drone.toolPrefabs[(int) tool];
		GameObject instance = GameObject.Instantiate(toolPrefab);
		instance.transform.SetParent(drone.transform);
		instance.transform.localPosition = Vector3.zero;

		// The pool is charged only once the drone has been created.
		AC.instance.joules -= cost;
		Game.instance.drones.Add(drone);

		return drone;
	}

	public static int GetCost(CameraClass camClass, CPUClass cpu, Tool tool, int batteryCapacity, int batteryFill)
	{
		// Only the battery figures count; for example, capacity 100 filled to 40 costs 50 + 40 =
		// 90. Integer halving means capacity 101 also adds 50.
		return (batteryCapacity/2) + batteryFill;
	}

	void Update()
	{
		if (!this.isDoing && this.actionQueue.Count > 0)
		{
			this.isDoing = true;
			var action = this.actionQueue.Dequeue();
			// An action that cannot be paid for is already dequeued, so it is dropped rather than
			// retried.
			if (action.cost > this.joules)
			{
				OutputController.instance.Log("Local entropy too high to act. More joules required.", OutputController.MessageType.Error);
				this.isDoing = false;
				return;
			}
			this.joules -= action.cost;
			this.running = StartCoroutine(action.Execute(this));
		}
	}

	public void StopAction()
	{
		if (!this.canStopActions)
		{
			OutputController.instance.Log("This drone cannot interrupt its actions.", OutputController.MessageType.Error);
			return;
		}

		this.actionQueue.Clear();
		// Only a busy action is stopped, so a finished Render still hands the view back.
		if (this.isDoing)
		{
			// running is set only when an action starts, so it is stopped only while one is in
			// progress.
			StopCoroutine(this.running);
		}
		this.FinishAction();
	}

	public void FinishAction()
	{
		this.isDoing = false;
	}

	public void FailAction(Action action, string error, int refund = -1)
	{
		// -1 means refund the action's cost, read again now; any other value, including 0, is
		// refunded exactly as given.
		if (refund == -1)
		{
			refund = action.cost;
		}
		joules += refund;
		OutputController.instance.Log(error, OutputController.MessageType.Error);
		FinishAction();
	}

	public void Enqueue(Action action)
	{
		this.actionQueue.Enqueue(action);
	}
}

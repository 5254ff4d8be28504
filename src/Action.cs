/*
 * Defines each drone command as an Action. DroneController takes an action's cost from the battery
 * before starting Execute as a coroutine. Each Execute inspects or changes the drone, the tile in
 * front of it (through the world's IsValid, GetIndex, blocked and interactableMap), or shared Game
 * and AC state. Every path then ends with FinishAction, or with FailAction, which refunds the cost
 * unless a refund amount is passed. Moves and turns advance a little each frame and clamp the last
 * step, so the total comes out exact.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// One queued drone command: its cost is paid before Execute runs as a coroutine, which ends with
/// the drone's FinishAction or FailAction.
/// </summary>
public interface Action
{
	/// <summary>
	/// FailAction reads this again at failure to work out the default refund, so it is computed at
	/// both points.
	/// </summary>
	int cost { get; }

	IEnumerator Execute(DroneController dc);
}

public class Move: Action
{
	/// <summary>
	/// Whole units, since the drone's x and z are rounded to integers when the move ends or halts.
	/// </summary>
	public float distance;

	public Move(float distance)
	{
		this.distance = distance;
	}

	/// <summary>
	/// Costs one joule per metre, rounded, so 2.5 metres costs 2 by banker's rounding of
	/// RoundToInt.
	/// </summary>
	public int cost => Mathf.RoundToInt(this.distance);

	public IEnumerator Execute(DroneController dc)
	{
		OutputController.instance.Log("advancing " + distance + " meters", OutputController.MessageType.Output);
		float totalDistanceMoved = 0f;
		while (totalDistanceMoved < distance)
		{
			// frac is the part of a tile already covered. The tile ahead is tested only at the
			// start (frac 0) and during the last fifth of each tile.
			float frac = totalDistanceMoved - (int)totalDistanceMoved;
			if (frac > .8 || frac == 0f)
			{
				// The test is skipped when half a unit or less remains, so the final short stretch
				// never halts.
				if ((distance - totalDistanceMoved) > .5f)
				// We're assuming it's safe to abort here
				{
					// see if target grid is free
					Vector3 nextPos = dc.transform.position + dc.transform.rotation * Vector3.forward;
					// The tile counts as blocked if it is off the grid, or if its mask shares bits
					// with Impassable; drones carrying grabbers are tested against
					// ImpassableWithClaw instead.
					if (!dc.world.IsValid(nextPos) || (dc.world.blocked[dc.world.GetIndex(nextPos)] & (dc.tool == Tool.Grabbers ? World.BlockMask.ImpassableWithClaw : World.BlockMask.Impassable)) != 0)
					{
						// Snaps x and z to whole numbers so a halt partway through a step leaves
						// the drone on a tile.
						dc.transform.position = new Vector3(Mathf.Round(dc.transform.position.x), dc.transform.position.y, Mathf.Round(dc.transform.position.z));
						var message = "Path Blocked. Halting";
						// If the grabber mask would have let the drone through, the error says so
						// instead.
						if (dc.world.IsValid(nextPos) && dc.tool != Tool.Grabbers && (dc.world.blocked[dc.world.GetIndex(nextPos)] & World.BlockMask.ImpassableWithClaw) == 0)
						{
							message = "Need grabber to traverse.";
						}
						// Refunds only the distance not yet covered, rounded; for example, a
						// 5-unit move halted after 2 units refunds 3 of the 5 joules paid.
						dc.FailAction(this, message, Mathf.RoundToInt(distance - totalDistanceMoved));
						yield break;
					}
				}
			}

			float delta = dc.speed * Time.deltaTime;
			// For example, with distance 3, 2.95 covered and a delta of .1, the delta becomes .05,
			// so the total reaches exactly 3 and the loop ends.
			if (totalDistanceMoved + delta > this.distance)
			{
				delta = this.distance - totalDistanceMoved;
			}

			totalDistanceMoved += delta;
			// Turns the local forward step into world space, so the drone moves the way it faces.
			Vector3 offset = dc.transform.rotation * new Vector3(0, 0, delta);
			dc.transform.position += offset;

			yield return new WaitForEndOfFrame();
		}

		dc.transform.position = new Vector3(Mathf.Round(dc.transform.position.x), dc.transform.position.y, Mathf.Round(dc.transform.position.z));
		dc.FinishAction();
	}
}

public class Turn: Action
{
	/// <summary>
	/// A magnitude only; clockwise supplies the sign in Execute.
	/// </summary>
	public float degrees;
	public bool clockwise;

	public Turn(float degrees, bool clockwise)
	{
		this.degrees = degrees;
		this.clockwise = clockwise;
	}

	public int cost => 1;

	public IEnumerator Execute(DroneController dc)
	{
		OutputController.instance.Log("turning " + (clockwise ? "right" : "left"), OutputController.MessageType.Output);
		float totalDegreesTurned = 0f;
		while (totalDegreesTurned < degrees)
		{
			float delta = dc.turnSpeed * Time.deltaTime;
			// Same clamp as Move, so the last frame's step makes the total equal degrees exactly.
			if (totalDegreesTurned + delta > degrees)
			{
				delta = degrees - totalDegreesTurned;
			}

			totalDegreesTurned += delta;
			if (!clockwise)
			{
				delta *= -1;
			}
			// A positive angle about world up turns clockwise as seen from above, which matches
			// the "right" in the log.
			dc.transform.Rotate(Vector3.up, delta);

			yield return new WaitForEndOfFrame();
		}
		dc.FinishAction();
	}
}

public class Pickup: Action
{
	public int cost => 1;

	public IEnumerator Execute(DroneController dc)
	{
		Vector3 targetPos = dc.transform.position + dc.transform.rotation * Vector3.forward;
		// Off-grid positions count as having nothing there.
		Interactible target = dc.world.IsValid(targetPos) ? dc.world.interactableMap[dc.world.GetIndex(targetPos)] : null;
		if (target == null)
		{
			dc.FailAction(this, "No matter to pickup.");
			yield break;
		}

		if (!dc.canPickup)
		{
			dc.FailAction(this, "Unable to pickup any matter.");
			yield break;
		}

		if (!target.pickupable)
		{
			dc.FailAction(this, "Cannot detach these baryons from current bonds.");
			yield break;
		}

		OutputController.instance.Log("now holding " + target.name, OutputController.MessageType.Output);
		// The holding setter reparents the object onto the drone and puts any held one on this tile.
		dc.world.interactableMap[dc.world.GetIndex(targetPos)] = dc.holding;
		dc.holding = target;
		dc.FinishAction();
	}
}

public class Drop: Action
{
	public int cost => 0;

	public IEnumerator Execute(DroneController dc)
	{
		Vector3 targetPos = dc.transform.position + dc.transform.rotation * Vector3.forward;
		var world = dc.world;
		// The index is used only once IsValid has passed in the condition below.
		int index = world.GetIndex(targetPos);
		if (dc.holding == null)
		{
			dc.FailAction(this, "No matter held.");
			yield break;
		}

		// The tile must be on the grid, empty, and clear of the CannotDrop bit.
		if (!world.IsValid(targetPos) || world.interactableMap[index] != null || (world.blocked[index] & World.BlockMask.CannotDrop) != 0)
		{
			dc.FailAction(this, "Cannot drop matter here.");
			yield break;
		}

		world.interactableMap[index] = dc.holding;
		// The holding setter moves the object from the drone back onto the tile ahead and half a
		// unit lower.
		dc.holding = null;
		dc.FinishAction();
	}
}

public class Process: Action
{
	/// <summary>
	/// Paid before the battery check below, which is why that check adds it back.
	/// </summary>
	public int cost => 20;

	public IEnumerator Execute(DroneController dc)
	{
		if (dc.holding == null)
		{
			dc.FailAction(this, "No matter held.");
			yield break;
		}

		Interactible target = dc.holding;
		// The full-battery check adds back the cost already paid, and applies only when the held
		// matter carries energy, so empty matter can still be consumed.
		if (dc.joules + this.cost >= dc.jouleCapacity && target.joules > 0)
		{
			dc.FailAction(this, "Battery bank cannot hold more energy.");
			yield break;
		}

		// Clearing holding first runs the setter, which reparents the object to the world before
		// it is destroyed.
		dc.holding = null;

		dc.joules += target.joules;
		// For example, with capacity 100, 70 joules after paying and a target worth 50, the total
		// of 120 is clamped to 100 and the extra 50 is lost.
		if (dc.joules > dc.jouleCapacity)
		{
			dc.joules = dc.jouleCapacity;
		}

		GameObject.Destroy(target.gameObject);

		dc.FinishAction();
	}
}

public class Inspect: Action
{
	public int cost => 1;

	public IEnumerator Execute(DroneController dc)
	{
		Vector3 targetPos = dc.transform.position + dc.transform.rotation * Vector3.forward;
		// The validity check comes first, because the map lookup needs a valid index.
		if (!dc.world.IsValid(targetPos))
		{
			dc.FailAction(this, "No matter in range.");
			yield break;
		}

		Interactible target = dc.world.interactableMap[dc.world.GetIndex(targetPos)];
		if (target == null)
		{
			dc.FailAction(this, "No matter in range.");
			yield break;
		}

		OutputController.instance.Log(target.name, OutputController.MessageType.Output);
		OutputController.instance.Log(target.joules + "kJ", OutputController.MessageType.Output);
		if (target.cableUser)
		{
			OutputController.instance.Log("can be drained", OutputController.MessageType.Output);
		}

		if (target.crushable)
		{
			OutputController.instance.Log("can be destroyed", OutputController.MessageType.Output);
		}

		dc.FinishAction();
	}
}

public class LightToggle: Action
{
	public int cost => 0;

	public IEnumerator Execute(DroneController dc)
	{
		if (!dc.canToggleLight)
		{
			dc.FailAction(this, "CPU does not allow toggling light");
			yield break;
		}

		// Searches inactive children too and keeps only lights tagged Headlight; each light flips
		// on its own and logs its new state.
		var lights = dc.GetComponentsInChildren<Light>(true).Where(l => l.CompareTag("Headlight"));
		foreach (Light l in lights)
		{
			l.enabled = !l.enabled;
			OutputController.instance.Log("headlamp turned " + (l.enabled ? "on" : "off"), OutputController.MessageType.Output);
		}
		dc.FinishAction();
	}
}

public class HyperJump: Action
{
	private int destinationIndex;

	/// <summary>
	/// Both configs are captured when the jump is created, so the cost reflects the worlds as they
	/// were when the jump was queued.
	/// </summary>
	private WorldGenConfig destConfig;
	private WorldGenConfig curConfig;

	public HyperJump(int destinationIndex, int currentWorldIndex)
	{
		this.destinationIndex = destinationIndex;
		this.destConfig = Game.instance.worlds[destinationIndex].config;
		this.curConfig = Game.instance.worlds[currentWorldIndex].config;
	}

	/// <summary>
	/// The square of the change in distanceFromCore; for example, going from 3 to 7 costs 16, and
	/// so does the return trip. A missing current config counts as distance zero, and a missing
	/// destination costs nothing.
	/// </summary>
	public int cost
	{
		get {
			if (this.destConfig == null)
			{
				return 0;
			}

			if (this.curConfig == null)
			{
				return (int)Math.Pow(this.destConfig.distanceFromCore, 2);
			}

			return (int)Math.Pow(this.destConfig.distanceFromCore - this.curConfig.distanceFromCore, 2);
		}
	}

	public IEnumerator Execute(DroneController dc)
	{
		World destination = Game.instance.GetWorld(destinationIndex);
		if (destination == null)
		{
			dc.FailAction(this, "No destination selected");
			yield break;
		}

		// wait 3 frames for GameInit stuff to happen
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// This y value is a sentinel meaning no free warp tile was found; the first unoccupied
		// warp tile in list order replaces it.
		var targetPos = new Vector3(0f, -1997f, 0f);
		foreach (int i in destination.warpTiles)
		{
			if (!destination.IsOccupied(i))
			{
				targetPos = destination.GetPosition(i);
				break;
			}
		}

		if (targetPos.y == -1997f)
		{
			OutputController.instance.Log("Target blocked by drones", OutputController.MessageType.Error);
			// The specific error is logged just above, so the failure message is left empty while
			// the cost is still refunded.
			dc.FailAction(this, string.Empty);
			yield break;
		}

		OutputController.instance.Log("moving " + dc.name + " to " + destination.name, OutputController.MessageType.Output);

		dc.transform.position = targetPos;

		// Only the drone under control moves the shared current-world index along with it.
		if (dc == DroneController.active)
		{
			World.currentWorldIndex = this.destinationIndex;
		}
		Game.instance.currentView = GameView.DroneControl;
		dc.FinishAction();
	}
}

public class JumpUI: Action
{
	public int cost => 0;

	public IEnumerator Execute(DroneController dc)
	{
		// Makes this drone active, switches to warp selection and drops the rest of its queue.
		DroneController.active = dc;
		Game.instance.currentView = GameView.WarpSelection;
		dc.actionQueue.Clear();
		dc.FinishAction();
		yield break;
	}
}

public class Render: Action
{
	public int cost => 1;

	public IEnumerator Execute(DroneController dc)
	{
		var camera = dc.GetComponentInChildren<Camera>();
		// Switches the view to the drone's child camera and turns off the main camera if there is
		// one.
		camera.enabled = true;
		var mainCam = Camera.main;
		if (mainCam != null)
		{
			mainCam.enabled = false;
		}
		var shading = dc.GetComponentInChildren<DroneCameraShading>();
		// Single-class cameras render one frame and then stop, through singleShotOnly in
		// DroneCameraShading.
		shading.singleShotOnly = dc.stutteredRender;
		shading.render = true;
		// Finishing before the wait frees the queue while the feed stays on screen.
		dc.FinishAction();

		if (dc.camClass == CameraClass.Color)
		{
			// color camera is always on
			yield break;
		}

		// For non-color cameras the main camera comes back after four seconds.
		yield return new WaitForSeconds(4f);
		camera.enabled = false;

		if (mainCam != null)
		{
			mainCam.enabled = true;
		}
	}
}

public class Deposit: Action
{
	public int amount;

	public Deposit(int amount)
	{
		this.amount = amount;
	}

	public int cost => amount;

	public IEnumerator Execute(DroneController dc)
	{
		// Works only in the world where drones spawn; the amount was already taken as the cost, so
		// a failure here refunds it.
		if (dc.worldIndex != Game.instance.droneSpawnWorldIndex)
		{
			dc.FailAction(this, "Must be in Forge to interface with Cosmic AC");
			yield break;
		}

		OutputController.instance.Log("transferring " + amount + " kJ to Cosmic AC", OutputController.MessageType.Output);
		AC.instance.joules += this.amount;
		dc.FinishAction();
	}
}

public class Drain: Action
{
	public int cost => 0;

	public IEnumerator Execute(DroneController dc)
	{
		Vector3 targetPos = dc.transform.position + dc.transform.rotation * Vector3.forward;
		Interactible target = dc.world.IsValid(targetPos) ? dc.world.interactableMap[dc.world.GetIndex(targetPos)] : null;
		if (target == null)
		{
			dc.FailAction(this, "No matter in range.");
			yield break;
		}

		// Fails when the target holds no energy, or when it is not a cable user and the drone has
		// no fusion reactor.
		if (target == null || (!target.cableUser && dc.tool != Tool.FusionReactor || target.joules == 0))
		{
			dc.FailAction(this, "This matter does not possess electrical energy.");
			yield break;
		}

		// Only wires or a fusion reactor can drain.
		if (dc.tool != Tool.Wires && dc.tool != Tool.FusionReactor)
		{
			dc.FailAction(this, "A cable is required to drain electrical energy.");
			yield break;
		}

		int amount = target.joules;
		// Limited to the free room in the battery; for example, with capacity 100, 90 joules and a
		// 30-joule target, 10 are drained and the target keeps 20.
		if (amount > dc.jouleCapacity - dc.joules)
		{
			amount = dc.jouleCapacity - dc.joules;
		}

		OutputController.instance.Log("draining...", OutputController.MessageType.Output);
		// The amount is fixed before this one-second wait.
		yield return new WaitForSeconds(1f);

		OutputController.instance.Log("drained " + amount + " kJ from " + target.name, OutputController.MessageType.Output);
		dc.joules += amount;
		target.joules -= amount;

		dc.FinishAction();
	}
}

public class Crush: Action
{
	public int cost => 5;

	public IEnumerator Execute(DroneController dc)
	{
		Vector3 targetPos = dc.transform.position + dc.transform.rotation * Vector3.forward;
		Interactible target = dc.world.IsValid(targetPos) ? dc.world.interactableMap[dc.world.GetIndex(targetPos)] : null;
		if (target == null)
		{
			dc.FailAction(this, "No matter in range.");
			yield break;
		}

		if (!target.crushable)
		{
			dc.FailAction(this, "This matter cannot be destroyed");
			yield break;
		}

		if (dc.tool != Tool.Hammer)
		{
			dc.FailAction(this, "A hammer is required to randomize matter.");
			yield break;
		}

		OutputController.instance.Log("crushing...", OutputController.MessageType.Output);
		yield return new WaitForSeconds(1f);

		OutputController.instance.Log("destroyed " + target.name, OutputController.MessageType.Output);
		// Spawns the crushed prefab at the target's position and rotation, then removes the
		// original through the world.
		dc.world.AddPrefab(target.crushedPrefab, target.transform.position, target.transform.rotation);
		dc.world.RemoveObject(target.gameObject);

		dc.FinishAction();
	}
}

public class Refuel: Action
{
	int amount;
	public Refuel(int amount)
	{
		this.amount = amount;
	}

	public int cost => this.amount;

	public IEnumerator Execute(DroneController dc)
	{
		Vector3 targetPos = dc.transform.position + dc.transform.rotation * Vector3.forward;
		// -1 marks that there is no valid tile ahead.
		int targetTile = dc.world.IsValid(targetPos) ? dc.world.GetIndex(targetPos) : -1;
		// Looks for a drone in the same world standing on the tile ahead.
		DroneController target = Game.instance.drones.FirstOrDefault(d => d.worldIndex == dc.worldIndex && d.world.GetIndex(d.transform.position) == targetTile);

		if (dc.tool != Tool.Refueler)
		{
			dc.FailAction(this, "A refueler is required to transfer energy.");
			yield break;
		}

		if (target == null)
		{
			dc.FailAction(this, "No drone in range.");
			yield break;
		}

		// The full amount, already paid by this drone as the cost, goes to the target drone.
		target.joules += this.amount;
		OutputController.instance.Log("transfered " + this.amount + " kJ to " + target.name, OutputController.MessageType.Output);

		dc.FinishAction();
	}
}

/*
 * Drives the game through the engine stub: each test builds the scene, places drones with Drone,
 * queues actions and pumps frames with Run or Frames, then checks the log, positions, joules and
 * tile maps. Tile indices follow World.GetIndex, x + z·5 in the Forge, so the Battery at (0,1) is
 * index 5. Errors are matched through the red rich-text wrapper OutputController adds.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game's classes share static state (instances, Time), as in Unity: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test starts from a freshly built scene;
	/// Engine.Reset in Build destroys the previous test's objects and rewinds the clock.
	/// </summary>
	private readonly GameScene scene = GameScene.Build();

	private static string log => OutputController.instance.text.text;
	private static World forge => Game.instance.worlds[0].world;

	// A drone moved to (x, z), facing +z; the first one of the scene is the controlled one.
	private DroneController Drone(Tool tool = Tool.Grabbers, float x = 0f, float z = 0f, CPUClass cpu = CPUClass.Advanced, CameraClass cam = CameraClass.Color, int capacity = 100, int fill = 60)
	{
		var d = DroneController.Create(scene.dronePrefab, "Drone" + Game.instance.drones.Count, cam, cpu, tool, capacity, fill);
		d.transform.position = new Vector3(x, 0f, z);
		if (Game.instance.drones.Count == 1)
		{
			DroneController.active = d;
		}
		// The closing frame runs the new drone's Start before any action is queued.
		Engine.RunFrame();
		return d;
	}

	private static void Run(DroneController d, params Action[] actions)
	{
		foreach (Action a in actions)
		{
			d.Enqueue(a);
		}
		// Bounded, so an action that dies without finishing fails the test instead of hanging it.
		int frames = 0;
		// At least one frame runs even with nothing queued; the cap of 2000 frames is 100 s at .05
		// s each.
		do
		{
			Engine.RunFrame();
		}
		while ((d.isDoing || d.actionQueue.Count > 0) && ++frames < 2000);
	}

	private static void Frames(float seconds)
	{
		for (float t = 0f; t < seconds; t += Engine.frameLength)
		{
			Engine.RunFrame();
		}
	}

	private static void AssertError(string message)
	{
		// The closing tag and newline make this match only the whole message.
		Assert.Contains("<color=red>" + message + "</color>\n", log);
	}

	private static void AssertAt(DroneController d, float x, float z)
	{
		Assert.Equal((x, z), (d.transform.position.x, d.transform.position.z));
	}

	[Fact]
	public void CreateTakesItsCostAndPlacesTheDroneWithItsTool()
	{
		var d = DroneController.Create(scene.dronePrefab, "Scout", CameraClass.Color, CPUClass.Advanced, Tool.Hammer, 100, 40);
		// This drone takes 90 joules of the AC's 1000; it keeps its 40 and stands on warp tile 0,
		// (0,0).
		Assert.Equal(910, AC.instance.joules);
		Assert.Equal(40, d.joules);
		AssertAt(d, 0f, 0f);
		Assert.Contains(d, Game.instance.drones);
		Assert.Contains(d.GetComponentsInChildren<Transform>(true), t => t.name == "Hammer");
	}

	[Fact]
	public void CreateRefusesWithoutEntropyOrFreeWarpTile()
	{
		// 89 is one short of the 90 a drone costs, and the refusal leaves the AC untouched.
		AC.instance.joules = 89;
		Assert.Null(DroneController.Create(scene.dronePrefab, "A", CameraClass.Color, CPUClass.Basic, Tool.Wires, 100, 40));
		AssertError("Not enough entropy available");
		Assert.Equal(89, AC.instance.joules);

		AC.instance.joules = 1000;
		DroneController.Create(scene.dronePrefab, "A", CameraClass.Color, CPUClass.Basic, Tool.Wires, 100, 40);
		DroneController.Create(scene.dronePrefab, "B", CameraClass.Color, CPUClass.Basic, Tool.Wires, 100, 40);
		// A and B take Forge's two warp tiles, so C is refused, and only two costs come off: 1000
		// − 2·90 = 820.
		Assert.True(DroneController.Create(scene.dronePrefab, "C", CameraClass.Color, CPUClass.Basic, Tool.Wires, 100, 40) == null);
		AssertError("All spaces for drones occupied");
		Assert.Equal(820, AC.instance.joules);
	}

	[Fact]
	public void TakingControlMovesTheViewToTheDronesWorld()
	{
		Drone();
		// (100, 2) lies in Ruins, world 1, so taking control moves the view there from 0.
		var d = Drone(Tool.Grabbers, 100f, 2f);
		World.currentWorldIndex = 0;
		DroneController.active = d;
		Assert.Contains("now controlling Drone1\n", log);
		Assert.Equal(1, World.currentWorldIndex);
	}

	[Fact]
	public void QueueRunsOneActionAtATimePayingFirst()
	{
		var d = Drone();
		d.Enqueue(new Move(1f));
		d.Enqueue(new Turn(90f, true));
		Engine.RunFrame();
		Assert.True(d.isDoing);
		Assert.Single(d.actionQueue);
		// After one frame the Move has started and been paid, 1 joule, while the Turn waits; the
		// Turn then costs 1 more.
		Assert.Equal(59, d.joules);
		Run(d);
		Assert.Equal(58, d.joules);
	}

	[Fact]
	public void UnaffordableActionIsDropped()
	{
		var d = Drone(fill: 0);
		Run(d, new Turn(90f, true), new Drop());
		AssertError("Local entropy too high to act. More joules required.");
		// w = 1 is the identity rotation: the unaffordable Turn never ran.
		Assert.Equal(1f, d.transform.rotation.w);
	}

	[Fact]
	public void StopActionClearsTheQueueOnlyForAdvancedCPU()
	{
		var advanced = Drone();
		var basic = Drone(cpu: CPUClass.Basic, x: 3f);
		foreach (var d in new[] { advanced, basic })
		{
			d.Enqueue(new Move(3f));
			d.Enqueue(new Turn(90f, true));
		}
		Engine.RunFrame();
		advanced.StopAction();
		basic.StopAction();
		Vector3 stoppedAt = advanced.transform.position;
		Assert.Empty(advanced.actionQueue);
		Assert.False(advanced.isDoing);
		Frames(1f);
		Assert.Equal(stoppedAt, advanced.transform.position);
		Assert.Single(basic.actionQueue);
		AssertError("This drone cannot interrupt its actions.");
	}

	[Fact]
	public void MoveAdvancesAndGrabbersCrossRubble()
	{
		var d = Drone();
		Run(d, new Move(4f));
		// Rubble at (0,3) yields to grabbers, so this drone drives through; four metres cost 4
		// joules.
		AssertAt(d, 0f, 4f);
		Assert.Equal(56, d.joules);
	}

	[Theory]
	[InlineData(Tool.Hammer, 0f, 0f, "Need grabber to traverse.")]
	[InlineData(Tool.Grabbers, 1f, 0f, "Path Blocked. Halting")]
	[InlineData(Tool.Grabbers, 4f, 2f, "Path Blocked. Halting")]
	public void MoveHaltsBeforeABlockedTileAndRefundsTheRest(Tool tool, float x, float z, string message)
	{
		var d = Drone(tool, x, z);
		Run(d, new Move(4f));
		AssertError(message);
		// Each case stops after 2 of 4 metres: at Rubble for the hammer, at the Wall even with
		// grabbers, at the edge beyond z = 4. 60 − 4 + 2 = 58.
		AssertAt(d, x, z + 2f);
		Assert.Equal(58, d.joules);
	}

	[Fact]
	public void TurnRotatesBothWays()
	{
		var d = Drone();
		Run(d, new Turn(90f, true));
		Assert.Equal(1f, (d.transform.rotation * Vector3.forward).x, 3);
		Run(d, new Turn(180f, false));
		Assert.Equal(-1f, (d.transform.rotation * Vector3.forward).x, 3);
	}

	[Fact]
	public void PickupAndDropCarryMatterToTheTileAhead()
	{
		var d = Drone();
		// Index 5 is (0,1), the tile ahead of a drone at (0,0) facing +z.
		Interactible battery = forge.interactableMap[5];
		Run(d, new Pickup());
		Assert.Contains("now holding Battery\n", log);
		Assert.Same(battery, d.holding);
		Run(d, new Turn(90f, true), new Drop());
		Assert.Null(d.holding);
		// Facing +x, the tile ahead is (1,0), index 1; the battery moves there on the map and its
		// old entry is cleared.
		Assert.Same(battery, forge.interactableMap[1]);
		Assert.Null(forge.interactableMap[5]);
		Assert.Equal("(1.00, 0.00, 0.00)", battery.transform.position.ToString());
	}

	[Theory]
	[InlineData(4f, 0f)]
	[InlineData(1f, 0f)]
	[InlineData(0f, 4f)]
	public void DropRefusesAPitAnOccupiedTileOrTheWorldsEdge(float x, float z)
	{
		var d = Drone();
		Run(d, new Pickup());
		// Moved after the pickup: facing +z, (4,0) looks at the Pit, (1,0) at the Generator's tile
		// and (0,4) past the world's edge.
		d.transform.position = new Vector3(x, 0f, z);
		Run(d, new Drop());
		AssertError("Cannot drop matter here.");
		Assert.NotNull(d.holding);
	}

	[Fact]
	public void ProcessConsumesHeldMatter()
	{
		var d = Drone();
		Run(d, new Pickup(), new Process());
		// The Battery's 30 joules go into the drone. == goes through UnityEngine.Object's
		// operator, which also counts a destroyed object as null.
		Assert.Equal(69, d.joules);
		Assert.True(forge.interactableMap[5] == null);
	}

	[Fact]
	public void ProcessAndDrainStopAtCapacity()
	{
		var grabbers = Drone(capacity: 59);
		Run(grabbers, new Pickup(), new Process());
		// With capacity 59, processing is refused and the battery stays held; raised to 60, the
		// result is capped at 60.
		AssertError("Battery bank cannot hold more energy.");
		Assert.NotNull(grabbers.holding);
		grabbers.jouleCapacity = 60;
		Run(grabbers, new Process());
		Assert.Equal(60, grabbers.joules);

		var wires = Drone(Tool.Wires, 1f);
		Run(wires, new Drain());
		Assert.Equal(100, wires.joules);
		// Draining from 60 with room up to 100 takes only 40 of the Generator's 50, leaving it 10.
		Assert.Equal(10, forge.interactableMap[6].joules);
	}

	[Fact]
	public void InspectLogsWhatTheMatterAllows()
	{
		var d = Drone(x: 1f);
		Run(d, new Inspect());
		Assert.Contains("Generator\n50kJ\ncan be drained\n", log);
		// x = 2 puts the Boulder, index 7, ahead.
		d.transform.position = new Vector3(2f, 0f, 0f);
		Run(d, new Inspect());
		Assert.Contains("Boulder\n0kJ\ncan be destroyed\n", log);
	}

	[Fact]
	public void HeadlightTogglesOnlyForAdvancedCPU()
	{
		var advanced = Drone();
		var basic = Drone(cpu: CPUClass.Basic, x: 3f);
		Run(advanced, new LightToggle());
		Run(basic, new LightToggle());
		Assert.True(advanced.GetComponentInChildren<Light>().enabled);
		Assert.Contains("headlamp turned on\n", log);
		Assert.False(basic.GetComponentInChildren<Light>().enabled);
		AssertError("CPU does not allow toggling light");
	}

	[Fact]
	public void JumpUIOpensWarpSelectionForTheDrone()
	{
		Drone();
		var d = Drone(x: 3f);
		Run(d, new JumpUI(), new Turn(90f, true));
		// Drone1, not the first drone, runs JumpUI and becomes the controlled drone; the Turn
		// queued after it never rotates it.
		Assert.Same(d, DroneController.active);
		Assert.Equal(GameView.WarpSelection, Game.instance.currentView);
		Assert.Equal(1f, d.transform.rotation.w);
	}

	[Fact]
	public void HyperJumpMovesTheDroneAndTheView()
	{
		var d = Drone();
		Game.instance.currentView = GameView.WarpSelection;
		Run(d, new HyperJump(1, 0));
		Assert.Contains("moving Drone0 to Ruins\n", log);
		AssertAt(d, 100f, 0f);
		// Forge is 3 from the core and Ruins 7, so the jump costs (7 − 3)² = 16, and the drone
		// lands on Ruins' only warp tile, (100,0).
		Assert.Equal(60 - 16, d.joules);
		Assert.Equal(1, World.currentWorldIndex);
		Assert.Equal(GameView.DroneControl, Game.instance.currentView);
	}

	[Fact]
	public void HyperJumpCostWithoutConfigsAndBlockedTarget()
	{
		var first = Drone();
		var second = Drone(x: 3f);
		Run(first, new HyperJump(1, 0));
		Run(second, new HyperJump(1, 0));
		// The first drone holds Ruins' single warp tile, so the second is refused and refunded.
		AssertError("Target blocked by drones");
		AssertAt(second, 3f, 0f);
		Assert.Equal(60, second.joules);

		Game.instance.worlds[0].config = null;
		// Without Forge's config its distance counts as 0, giving 7² = 49; without both configs
		// the cost is 0.
		Assert.Equal(49, new HyperJump(1, 0).cost);
		Game.instance.worlds[1].config = null;
		Assert.Equal(0, new HyperJump(1, 0).cost);
	}

	[Fact]
	public void ColorCameraDrawsThroughItsMaterialAndStaysOn()
	{
		var d = Drone();
		Run(d, new Render());
		// Five seconds outlast the four after which a single camera hands back.
		Frames(5f);
		var cam = d.GetComponentInChildren<Camera>();
		var mat = d.GetComponentInChildren<DroneCameraShading>().mat;
		Assert.True(cam.enabled);
		Assert.False(scene.mainCamera.enabled);
		// Blit records the material on its target, so this shows the feed was drawn through the
		// shading material.
		Assert.Same(mat, cam.targetTexture.material);
		Assert.Equal((.4f, .5f), (mat.GetFloat("_Colorfulness"), mat.GetFloat("_BlackNoise")));
	}

	[Fact]
	public void SingleCameraDrawsOnceAndHandsBackAfterFourSeconds()
	{
		var d = Drone(cam: CameraClass.Single);
		var shading = d.GetComponentInChildren<DroneCameraShading>();
		Run(d, new Render());
		Engine.RunFrame();
		Assert.False(shading.render);
		Assert.Same(shading.mat, d.GetComponentInChildren<Camera>().targetTexture.material);
		Frames(4f);
		Assert.False(d.GetComponentInChildren<Camera>().enabled);
		Assert.True(scene.mainCamera.enabled);
	}

	[Fact]
	public void DepositMovesJoulesToTheAC()
	{
		var d = Drone();
		int before = AC.instance.joules;
		Run(d, new Deposit(10));
		Assert.Equal(before + 10, AC.instance.joules);
		Assert.Equal(50, d.joules);
	}

	[Fact]
	public void DrainTakesTheEnergyOfACableUser()
	{
		var d = Drone(Tool.Wires, 1f, capacity: 200);
		Run(d, new Drain());
		Assert.Contains("drained 50 kJ from Generator\n", log);
		// With room up to 200, all 50 of the Generator's joules pass: 60 + 50 = 110.
		Assert.Equal(110, d.joules);
		Assert.Equal(0, forge.interactableMap[6].joules);
	}

	[Fact]
	public void CrushReplacesTheObjectByItsCrushedPrefab()
	{
		var d = Drone(Tool.Hammer, 2f);
		Run(d, new Crush());
		// The gravel copy's Start, which registers it at index 7, runs only on the frame after the
		// action ends.
		Engine.RunFrame();
		Assert.Contains("destroyed Boulder\n", log);
		Assert.Equal("Gravel", forge.interactableMap[7].name);
		Assert.True(forge.interactableMap[7].pickupable);
	}

	[Fact]
	public void RefuelGivesJoulesToTheDroneAhead()
	{
		var d = Drone(Tool.Refueler, 3f);
		var target = Drone(x: 3f, z: 1f);
		Run(d, new Refuel(20));
		// The refueler at (3,0) faces the target at (3,1): 20 joules pass, 60 → 40 and 60 → 80.
		Assert.Equal((40, 80), (d.joules, target.joules));
		// Facing out of the world's east edge, the next row's first tile is not ahead.
		d.transform.position = new Vector3(4f, 0f, 0f);
		target.transform.position = new Vector3(0f, 0f, 1f);
		Run(d, new Turn(90f, true), new Refuel(20));
		AssertError("No drone in range.");
		// The Turn costs 1 and the refused Refuel is refunded: 40 → 39.
		Assert.Equal((39, 80), (d.joules, target.joules));
	}

	// Each refusal logs its error and refunds the full cost.
	[Theory]
	[InlineData("Pickup", Tool.Grabbers, 3f, 0f, "No matter to pickup.")]
	[InlineData("Pickup", Tool.Hammer, 0f, 0f, "Unable to pickup any matter.")]
	[InlineData("Pickup", Tool.Grabbers, 1f, 0f, "Cannot detach these baryons from current bonds.")]
	[InlineData("Pickup", Tool.Grabbers, 0f, 4f, "No matter to pickup.")]
	[InlineData("Drop", Tool.Grabbers, 0f, 0f, "No matter held.")]
	[InlineData("Process", Tool.Grabbers, 0f, 0f, "No matter held.")]
	[InlineData("Inspect", Tool.Grabbers, 0f, 4f, "No matter in range.")]
	[InlineData("Drain", Tool.Wires, 3f, 0f, "No matter in range.")]
	[InlineData("Drain", Tool.Wires, 0f, 4f, "No matter in range.")]
	[InlineData("Drain", Tool.Wires, 0f, 0f, "This matter does not possess electrical energy.")]
	[InlineData("Drain", Tool.Grabbers, 1f, 0f, "A cable is required to drain electrical energy.")]
	[InlineData("Crush", Tool.Hammer, 3f, 0f, "No matter in range.")]
	[InlineData("Crush", Tool.Hammer, 0f, 4f, "No matter in range.")]
	[InlineData("Crush", Tool.Hammer, 0f, 0f, "This matter cannot be destroyed")]
	[InlineData("Crush", Tool.Grabbers, 2f, 0f, "A hammer is required to randomize matter.")]
	[InlineData("Refuel", Tool.Grabbers, 0f, 0f, "A refueler is required to transfer energy.")]
	[InlineData("Refuel", Tool.Refueler, 3f, 0f, "No drone in range.")]
	[InlineData("Deposit", Tool.Grabbers, 100f, 0f, "Must be in Forge to interface with Cosmic AC")]
	public void RefusalsRefundTheFullCost(string action, Tool tool, float x, float z, string error)
	{
		var d = Drone(tool, x, z);
		// The action type is found by its name; those without a parameterless constructor, Refuel
		// and Deposit here, get 5.
		Type type = typeof(Move).Assembly.GetType(action);
		Run(d, (Action)Activator.CreateInstance(type, type.GetConstructor(Type.EmptyTypes) == null ? new object[] { 5 } : null));
		AssertError(error);
		Assert.Equal(60, d.joules);
		Assert.Null(d.holding);
	}

	[Fact]
	public void ACDrainsItsClockThenFreezesAndFadesToWhite()
	{
		Frames(3.1f);
		// 3.1 s at 3 seconds per joule uses one joule: 1000 → 999.
		Assert.Equal(999, AC.instance.joules);
		AC.instance.secondsToAnswer = 3.5f;
		Frames(1f);
		// The clock passes 3.5 s within this second, freezing the game; with timeScale 0,
		// Time.time stands still.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(AC.instance.fadeToWhite.activeSelf);
		Assert.True(AC.instance.fadeToWhite.GetComponentInChildren<Image>().color.a > .2f);
	}

	[Fact]
	public void ACDisplayShowsJoulesAndTimesRoundedUp()
	{
		Engine.RunFrame();
		Assert.Equal("1000kJ", scene.acDisplay.batteryText.text);
		// 600 s reads as 10m 0s and 1000 joules × 3 s as 50m 0s; rounding up absorbs the first
		// frame's .05 s.
		Assert.Equal("Time until Last Question Answered: 10m 0s. Entropy used up in: 50m 0s.", scene.acDisplay.summary.text);
		AC.instance.joules = 102;
		AC.instance.secondsPerJoule = .6f;
		Engine.RunFrame();
		// 102 × .6 = 61.2 s rounds up to 62 s, 1m 2s; the bar is 102 / 1000. At 2000 joules the
		// bar would be 2, and it is capped at 1.
		Assert.EndsWith("Entropy used up in: 1m 2s.", scene.acDisplay.summary.text);
		Assert.Equal(.102f, scene.acDisplay.batteryBar.anchorMax.x);
		AC.instance.joules = 2000;
		Engine.RunFrame();
		Assert.Equal(1f, scene.acDisplay.batteryBar.anchorMax.x);
	}

	[Fact]
	public void BatteryDisplayShowsTheActiveDrone()
	{
		Drone(fill: 60);
		Assert.Equal("60kJ", scene.batteryDisplay.text.text);
		Assert.Equal(.6f, scene.batteryDisplay.batteryBar.anchorMax.x);
		// With no drone selected the display keeps its last value rather than throwing.
		TextWriter stderr = Console.Error;
		var errors = new StringWriter();
		Console.SetError(errors);
		DroneController.active = null;
		Engine.RunFrame();
		Console.SetError(stderr);
		// The engine prints exceptions from Update to the error stream, so an empty capture shows
		// nothing threw.
		Assert.Empty(errors.ToString());
	}

	[Fact]
	public void VoiceoversPlayAsThresholdsPassInOrder()
	{
		AC.instance.secondsToAnswer = 200f;
		// At 200 s left both the 590 and 300 marks have passed: one frame plays Forge and the next
		// Ruins, while the 60 mark is still ahead.
		Engine.RunFrame();
		Assert.Equal("Forge", scene.audio.source.clip.name);
		Engine.RunFrame();
		Assert.Equal("Ruins", scene.audio.source.clip.name);
		Engine.RunFrame();
		Assert.Equal("Ruins", scene.audio.source.clip.name);
	}

	[Fact]
	public void EnteringAWorldPlaysItsClipWithoutRestartingIt()
	{
		// currentWorldIndex is static and survives Engine.Reset, so it is set to 0 first, making
		// the change to 1 raise the event.
		World.currentWorldIndex = 0;
		World.currentWorldIndex = 1;
		Assert.Equal("Ruins", scene.audio.source.clip.name);
		Assert.True(scene.audio.source.isPlaying);
		// The first threshold loads the Forge's clip; entering the Forge then leaves it be.
		AC.instance.secondsToAnswer = 500f;
		Engine.RunFrame();
		scene.audio.source.Stop();
		World.currentWorldIndex = 0;
		Assert.Equal("Forge", scene.audio.source.clip.name);
		Assert.False(scene.audio.source.isPlaying);
	}
}

/*
 * Assembles the demo and test scene in code: camera, Cosmic AC with its fade, log, AC and battery
 * displays, audio, two worlds with blocks and matter, and an inactive drone prefab. Everything
 * goes under an inactive root and gets the values an inspector would hold. The root is activated
 * last, so the Awakes beneath it run together with their values in place, and Start waits for the
 * first Engine.RunFrame. The public fields give callers the prefab and the UI objects to read
 * back.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the scene that Unity would load, with the inspector's values set. Art is blank
/// placeholders.
/// </summary>
public class GameScene
{
	public GameObject dronePrefab;
	public Camera mainCamera;
	public ACUIController acDisplay;
	public BatteryDisplayController batteryDisplay;
	public AudioController audio;

	public static GameScene Build()
	{
		Engine.Reset();
		var scene = new GameScene();
		// Built inactive, so each Awake sees the inspector's values, as in a loaded scene.
		var root = new GameObject("Scene");
		root.SetActive(false);
		// Prefabs are kept out of the scene: they never run, their copies do.
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);

		GameObject cam = Child("Main Camera", root);
		cam.tag = "MainCamera";
		scene.mainCamera = cam.AddComponent<Camera>();

		var ac = Child("Cosmic AC", root).AddComponent<AC>();
		// 1000 joules at 3 s each last 3000 s, shown as 50m 0s beside the 10m 0s left until the
		// answer.
		ac.joules = 1000;
		ac.secondsPerJoule = 3f;
		ac.secondsToAnswer = 600f;
		ac.fadeToWhite = Child("Fade To White", root);
		ac.fadeToWhite.SetActive(false);
		var fade = ac.fadeToWhite.AddComponent<FadeIn>();
		fade.img = ac.fadeToWhite.AddComponent<Image>();
		fade.img.color = new Color(1f, 1f, 1f, 0f);
		fade.time = 2f;

		Child("Output", root).AddComponent<OutputController>().text = Child("Output Text", root).AddComponent<Text>();

		scene.acDisplay = Child("AC Display", root).AddComponent<ACUIController>();
		scene.acDisplay.batteryBar = Child("AC Bar", root).AddComponent<RectTransform>();
		scene.acDisplay.batteryText = Child("AC Text", root).AddComponent<Text>();
		scene.acDisplay.summary = Child("Summary", root).AddComponent<Text>();
		// Equal to the AC's starting joules, so the bar starts full; 102 joules gives .102.
		scene.acDisplay.maxJoules = 1000;
		scene.batteryDisplay = Child("Battery Display", root).AddComponent<BatteryDisplayController>();
		scene.batteryDisplay.batteryBar = Child("Battery Bar", root).AddComponent<RectTransform>();
		scene.batteryDisplay.text = Child("Battery Text", root).AddComponent<Text>();

		scene.audio = Child("Audio", root).AddComponent<AudioController>();
		scene.audio.source = scene.audio.gameObject.AddComponent<AudioSource>();
		scene.audio.voiceovers = new[] { "Forge", "Ruins", "Last" }.Select(n => new AudioClip { name = n }).ToArray();
		scene.audio.secondsPerVoiceover = new[] { 590f, 300f, 60f };

		var game = Child("Game", root).AddComponent<Game>();
		game.droneSpawnWorldIndex = 0;
		// Worlds are 5 by 5 tiles, with index x + z·5: Forge spans x 0 to 4 and Ruins x 100 to
		// 104. Forge's two warp tiles, (0,0) and (1,0), take two drones; Ruins has only (100,0). A
		// jump between them costs (7 − 3)² = 16.
		game.worlds = new[] { AddWorld("Forge", root, 0f, 3, new[] { 0, 1 }), AddWorld("Ruins", root, 100f, 7, new[] { 0 }) };
		Transform forge = game.worlds[0].world.transform;
		// Rubble is index 15, the Wall 16, the Pit 9.
		AddBlock("Rubble", forge, 0, 3, World.BlockMask.Impassable);
		AddBlock("Wall", forge, 1, 3, World.BlockMask.Impassable | World.BlockMask.ImpassableWithClaw);
		AddBlock("Pit", forge, 4, 1, World.BlockMask.CannotDrop);
		// Battery, Generator and Boulder fill row z = 1 at indices 5, 6 and 7, straight ahead of
		// drones at (0,0), (1,0) and (2,0) facing +z.
		var battery = AddInteractible("Battery", forge.gameObject, 0, 1, 30);
		battery.pickupable = true;
		AddInteractible("Generator", forge.gameObject, 1, 1, 50).cableUser = true;
		var boulder = AddInteractible("Boulder", forge.gameObject, 2, 1, 0);
		boulder.crushable = true;
		// Under the inactive Prefabs object the Gravel's Start never runs, so it holds no tile;
		// crushing the Boulder places a copy that does register.
		var gravel = AddInteractible("Gravel", prefabs, 0, 0, 5);
		gravel.pickupable = true;
		boulder.crushedPrefab = gravel.gameObject;

		scene.dronePrefab = Child("Drone", prefabs);
		var drone = scene.dronePrefab.AddComponent<DroneController>();
		drone.toolPrefabs = System.Enum.GetNames(typeof(Tool)).Select(n => Child(n, prefabs)).ToArray();
		GameObject droneCam = Child("Drone Camera", scene.dronePrefab);
		droneCam.AddComponent<Camera>().enabled = false;
		var shading = droneCam.AddComponent<DroneCameraShading>();
		shading.mat = new Material { name = "Drone Feed" };
		shading.noSignal = new Texture { name = "No Signal" };
		GameObject headlight = Child("Headlight", scene.dronePrefab);
		headlight.tag = "Headlight";
		headlight.AddComponent<Light>().enabled = false;

		// Activation wakes the components beneath the root whose objects are active, children in
		// the order they were added; the fade and Prefabs stay inactive and do not wake.
		root.SetActive(true);
		return scene;
	}

	private static GameObject Child(string name, GameObject parent)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	private static Game.WorldEntry AddWorld(string name, GameObject root, float x, int distanceFromCore, int[] warpTiles)
	{
		GameObject go = Child(name, root);
		go.transform.position = new Vector3(x, 0f, 0f);
		var entry = new Game.WorldEntry { config = go.AddComponent<WorldGenConfig>(), world = go.AddComponent<World>() };
		entry.config.distanceFromCore = distanceFromCore;
		entry.world.size = 5;
		entry.world.warpTiles = warpTiles;
		return entry;
	}

	private static void AddBlock(string name, Transform world, int x, int z, World.BlockMask mask)
	{
		GameObject go = Child(name, world.gameObject);
		go.transform.position = world.position + new Vector3(x, 0f, z);
		go.AddComponent<Block>().blockMask = mask;
	}

	private static Interactible AddInteractible(string name, GameObject parent, int x, int z, int joules)
	{
		GameObject go = Child(name, parent);
		go.transform.position = parent.transform.position + new Vector3(x, 0f, z);
		var it = go.AddComponent<Interactible>();
		it.joules = joules;
		return it;
	}
}

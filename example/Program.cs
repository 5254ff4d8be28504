/*
 * Runs a scripted demo: it builds the scene, creates and selects one drone on the Forge, queues
 * eight actions, pumps frames until the drone is idle, and prints the log, the AC's display and
 * the drone's position and battery.
 */
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		GameScene scene = GameScene.Build();
		DroneController drone = DroneController.Create(scene.dronePrefab, "Scout", CameraClass.Color, CPUClass.Advanced, Tool.Grabbers, 100, 60);
		DroneController.active = drone;
		// The drone's Start makes its queue before the player's first command.
		Engine.RunFrame();
		drone.Enqueue(new Inspect());
		drone.Enqueue(new Pickup());
		drone.Enqueue(new Process());
		drone.Enqueue(new Turn(90f, true));
		drone.Enqueue(new Move(2f));
		drone.Enqueue(new LightToggle());
		drone.Enqueue(new Render());
		drone.Enqueue(new Deposit(10));
		while (drone.isDoing || drone.actionQueue.Count > 0)
		{
			Engine.RunFrame();
		}
		// Update runs before coroutines within a frame, so an extra frame brings the displays up
		// to date.
		Engine.RunFrame();

		System.Console.Write(OutputController.instance.text.text);
		System.Console.WriteLine("Cosmic AC: " + scene.acDisplay.batteryText.text + ". " + scene.acDisplay.summary.text);
		System.Console.WriteLine(drone.name + " at " + drone.transform.position + ": " + scene.batteryDisplay.text.text);
	}
}

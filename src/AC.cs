/*
 * Holds the central energy pool and the deadline. A coroutine started in Start removes one joule
 * every secondsPerJoule seconds until none are left. Once game time passes secondsToAnswer, Update
 * freezes time and shows the fade overlay.
 */
using System.Collections;
using UnityEngine;

public class AC: MonoBehaviour
{
	public static AC instance;

	public GameObject fadeToWhite;
	public int joules;
	public float secondsPerJoule;

	public float secondsToAnswer;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		StartCoroutine(reduceJoules());
	}

	void Update()
	{
		if (secondsUntilAnswer <= 0f)
		{
			Time.timeScale = 0f;
			fadeToWhite.SetActive(true);
		}
	}

	public float secondsRemaining
	{
		// Joules left times the drain interval; for example, 50 joules at 2 seconds each gives 100
		// seconds.
		get { return secondsPerJoule * joules; }
	}

	public float secondsUntilAnswer
	{
		get { return this.secondsToAnswer - Time.time; }
	}

	private IEnumerator reduceJoules()
	{
		while (joules > 0) {
			yield return new WaitForSeconds(secondsPerJoule);
			joules--;
		}
	}
}

/*
 * Plays narration. Each frame, the next clip starts once the time before AC's deadline drops below
 * the matching threshold in secondsPerVoiceover. A world change plays the clip at the new world's
 * index unless that clip is already loaded.
 */
using UnityEngine;

public class AudioController: MonoBehaviour
{
	public AudioSource source;
	public AudioClip[] voiceovers;
	public float[] secondsPerVoiceover;
	/// <summary>
	/// Advances by one for each trigger, so at most one scheduled clip starts per frame.
	/// </summary>
	private int voiceOverIndex = 0;

	public void Awake()
	{
		World.currentWorldChanged += OnWorldChange;
	}

	public void Update()
	{
		float secondsTilAnswer = AC.instance.secondsUntilAnswer;
		if (voiceOverIndex < secondsPerVoiceover.Length && secondsTilAnswer < secondsPerVoiceover[voiceOverIndex])
		{
			AudioClip voiceover = voiceovers[voiceOverIndex++];
			if (source.isPlaying)
			{
				source.Stop();
			}
			source.clip = voiceover;
			source.Play();
		}
	}

	public void OnWorldChange(int prev, int current)
	{
		if (current >= 0 && current < voiceovers.Length && voiceovers[current] != null)
		{
			AudioClip voiceover = voiceovers[current];
			if (source.clip == voiceover)
			{
				return;
			}
			if (source.isPlaying)
			{
				source.Stop();
			}
			source.clip = voiceovers[current];
			source.Play();
		}
	}
}

/*
 * Animates a sprite-frame metronome figure in time with the song's beat and switches its animation
 * set as the combo grows or breaks. Start picks sprite and time tables from a saved preference and
 * a purchase check, or deactivates the object, then fades the image in. Each Update advances a
 * scaled clock and steps through the current sequence's sprites. When a sequence ends, Update
 * resyncs the clock to the song position, draws a random variant and applies any state change that
 * CurrentCombo or Break queued. Pause and Resume gate the clock, and SongOver fades the image out.
 */
using UnityEngine;
using BMSLib;
using UnityEngine.UI;
using System.Collections;

public class MetronomePeopleScript : MonoBehaviour {



	public Image metronomeImage;

	public Sprite[] jiuxianMetronomeSpriteArray_Miss;
	public Sprite[] jiuxianMetronomeSpriteArray_Normal;
	public Sprite[] jiuxianMetronomeSpriteArray_High;

	public Sprite[] luotianyiMetronomeSpriteArray_Miss;
	public Sprite[] luotianyiMetronomeSpriteArray_Normal;
	public Sprite[] luotianyiMetronomeSpriteArray_High0_0;
	public Sprite[] luotianyiMetronomeSpriteArray_High0_1;
	public Sprite[] luotianyiMetronomeSpriteArray_High0_2;
	public Sprite[] luotianyiMetronomeSpriteArray_High1_0;
	public Sprite[] luotianyiMetronomeSpriteArray_High1_1;
	public Sprite[] luotianyiMetronomeSpriteArray_High1_2;
	
	public Sprite[] xingchenMetronomeSpriteArray_Miss;
	public Sprite[] xingchenMetronomeSpriteArray_Normal;
	public Sprite[] xingchenMetronomeSpriteArray_High;

	/// <summary>
	/// Rows are indexed by state: 0 after Break, 1 at start, and 2 and up with higher combos. Each
	/// row holds one or more interchangeable sequences, and one is picked at random.
	/// </summary>
	MetronomeSequence[][] allMetronomeSequences;
	MetronomeSequence currMetronomeSequences;

	/// <summary>
	/// Update reads metronomeTimes at the current sprite index. Each table needs at least as many
	/// entries as its sequence has sprites.
	/// </summary>
	float[] jiuxianMetronomeTimeArray_Miss = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] jiuxianMetronomeTimeArray_Normal = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] jiuxianMetronomeTimeArray_High = new float[]{0.233f, 0.399f, 0.459f, 0.727f, 0.767f, 1f, 1.233f, 1.399f, 1.459f, 1.727f, 1.767f, 2f};
		
	float[] luotianyiMetronomeTimeArray_Miss = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] luotianyiMetronomeTimeArray_Normal = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] luotianyiMetronomeTimeArray_High0_0 = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] luotianyiMetronomeTimeArray_High0_1 = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] luotianyiMetronomeTimeArray_High0_2 = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] luotianyiMetronomeTimeArray_High1_0 = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] luotianyiMetronomeTimeArray_High1_1 = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] luotianyiMetronomeTimeArray_High1_2 = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	
	float[] xingchenMetronomeTimeArray_Miss = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] xingchenMetronomeTimeArray_Normal = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};
	float[] xingchenMetronomeTimeArray_High = new float[]{0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f};


	/// <summary>
	/// Converts seconds into sequence time as 5000000 divided by the beat length. A BeatTimeL of
	/// 2,500,000 gives 2, so a table ending at 2 plays in one second.
	/// </summary>
	private float beatTimeScale = 1;

	internal IBMSPlayer songPlayer;
	
	/// <summary>
	/// This is the row in use. willChangeStatus queues the next row, which is applied only when a
	/// sequence finishes.
	/// </summary>
	int metronomeStateIndex = 1;
	
	bool pause = false;
	
	/// <summary>
	/// True while fading in and after fading out. Update does nothing while it is set.
	/// </summary>
	bool needWaiting;
	
	int willChangeStatus;
	
	long currentBeatTimeL;

	/// <summary>
	/// Indexes both metronomeSprites and metronomeTimes. frameClock is elapsed sequence time in the
	/// same units as those tables.
	/// </summary>
	int spriteIndex;
	float frameClock;

	/// <summary>
	/// Pairs one time table with a single sprite list built by joining the given sprite arrays.
	/// </summary>
	internal class MetronomeSequence
	{
		internal MetronomeSequence(float[] metronomeTimes, params Sprite[][] allMetronomeSprites)
		{
			this.metronomeTimes = metronomeTimes;
			int length = 0;
			// The first pass sums lengths to size the array. The second copies each array at its
			// running offset, so two arrays of 4 fill slots 0-3 and then 4-7.
			for(int i = 0; i < allMetronomeSprites.Length; i++)
			{
				length += allMetronomeSprites[i].Length;
			}
			metronomeSprites = new Sprite[length];
			length = 0;
			for(int i = 0; i < allMetronomeSprites.Length; i++)
			{
				for(int j = 0; j < allMetronomeSprites[i].Length; j++)
				{
					metronomeSprites[length + j] = allMetronomeSprites[i][j];
				}
				length += allMetronomeSprites[i].Length;
			}
			
			
		}

		internal Sprite[] metronomeSprites { get; private set; }
		internal float[] metronomeTimes { get; private set; }
	}

	// Use this for initialization
	void Start () {

		// Three rows by default. One branch replaces this with four rows, so CurrentCombo can
		// reach state 3 there.
		allMetronomeSequences = new MetronomeSequence[3][];

		// An unknown or empty preference, or a missing purchase, deactivates the object.
		// CurrentCombo and SongOver then return early because they check activeSelf.
		switch(PlayerPrefs.GetString("MetronomeSquipment", string.Empty))
		{
			case "JPQ01"://九弦
				if(!UserMemory.HasPurchaseId("JPQ01"))
				{
					gameObject.SetActive(false);
					return;
				}
				// Passing the same sprite array twice makes the sequence play it twice in a row.
				allMetronomeSequences[0] = new MetronomeSequence[] { new MetronomeSequence(jiuxianMetronomeTimeArray_Miss, jiuxianMetronomeSpriteArray_Miss, jiuxianMetronomeSpriteArray_Miss) };
				allMetronomeSequences[1] = new MetronomeSequence[] { new MetronomeSequence(jiuxianMetronomeTimeArray_Normal, jiuxianMetronomeSpriteArray_Normal, jiuxianMetronomeSpriteArray_Normal) };
				allMetronomeSequences[2] = new MetronomeSequence[] { new MetronomeSequence(jiuxianMetronomeTimeArray_High, jiuxianMetronomeSpriteArray_High, jiuxianMetronomeSpriteArray_High)};
				break;
			case "JPQ02"://洛天依
				if(!UserMemory.HasPurchaseId("JPQ02"))
				{
					gameObject.SetActive(false);
					return;
				}
				allMetronomeSequences = new MetronomeSequence[4][];
				allMetronomeSequences[0] = new MetronomeSequence[] { new MetronomeSequence(luotianyiMetronomeTimeArray_Miss, luotianyiMetronomeSpriteArray_Miss, luotianyiMetronomeSpriteArray_Miss) };
				allMetronomeSequences[1] = new MetronomeSequence[] { new MetronomeSequence(luotianyiMetronomeTimeArray_Normal, luotianyiMetronomeSpriteArray_Normal, luotianyiMetronomeSpriteArray_Normal) };
				// Rows 2 and 3 hold three variants each, and one is drawn every time a sequence
				// restarts.
				allMetronomeSequences[2] = new MetronomeSequence[] { new MetronomeSequence(luotianyiMetronomeTimeArray_High0_0, luotianyiMetronomeSpriteArray_High0_0), 
																	new MetronomeSequence(luotianyiMetronomeTimeArray_High0_1, luotianyiMetronomeSpriteArray_High0_1),
																	new MetronomeSequence(luotianyiMetronomeTimeArray_High0_2, luotianyiMetronomeSpriteArray_High0_2)};
				allMetronomeSequences[3] = new MetronomeSequence[] { new MetronomeSequence(luotianyiMetronomeTimeArray_High1_0, luotianyiMetronomeSpriteArray_High1_0),
																	new MetronomeSequence(luotianyiMetronomeTimeArray_High1_1, luotianyiMetronomeSpriteArray_High1_1),
																	new MetronomeSequence(luotianyiMetronomeTimeArray_High1_2, luotianyiMetronomeSpriteArray_High1_2)};
				break;
			case "JPQ03"://星尘
				if(!UserMemory.HasPurchaseId("JPQ03"))
				{
					gameObject.SetActive(false);
					return;
				}
				allMetronomeSequences[0] = new MetronomeSequence[] { new MetronomeSequence(xingchenMetronomeTimeArray_Miss, xingchenMetronomeSpriteArray_Miss, xingchenMetronomeSpriteArray_Miss) };
				allMetronomeSequences[1] = new MetronomeSequence[] { new MetronomeSequence(xingchenMetronomeTimeArray_Normal, xingchenMetronomeSpriteArray_Normal, xingchenMetronomeSpriteArray_Normal) };
				allMetronomeSequences[2] = new MetronomeSequence[] { new MetronomeSequence(xingchenMetronomeTimeArray_High, xingchenMetronomeSpriteArray_High, xingchenMetronomeSpriteArray_High)};
				break;
			default:
				gameObject.SetActive(false);
				return;
		}	

		currentBeatTimeL = songPlayer.BeatTimeL;
		beatTimeScale = 5000000f / songPlayer.BeatTimeL;	

		// Matching the current state means nothing is queued, so the first wrap does not call
		// ChangeStatus2.
		willChangeStatus = metronomeStateIndex;
		currMetronomeSequences = allMetronomeSequences[metronomeStateIndex][0];
		metronomeImage.sprite = currMetronomeSequences.metronomeSprites[0];
		
		// The fade-in sets needWaiting, which holds Update back until the image is fully shown.
		StartCoroutine(ShowingOrDiming(true, 0.7f));
	}
	
	
	/// <summary>
	/// Fades alpha linearly over time seconds; with 0.7, alpha is about 0.5 after 0.35 s.
	/// needWaiting equals show during the fade and !show afterwards, so Update runs after a fade-in
	/// and stays stopped after a fade-out.
	/// </summary>
	IEnumerator ShowingOrDiming(bool show, float time)
	{
		needWaiting = show;
		
		metronomeImage.color = new Color(1, 1, 1, show ? 0 : 1);
		
		float timeShift = 0;
		while(timeShift < time)
		{
			float progress = timeShift / time;
			metronomeImage.color = new Color(1, 1, 1, show ? progress : 1 - progress);
			
			yield return 0;
			timeShift += Time.deltaTime;
		}
		
		// Sets the exact end alpha, because the loop exits before progress reaches 1.
		metronomeImage.color = new Color(1, 1, 1, show ? 1 : 0);
		
		needWaiting = !show;
	}

	// Get playTicks
	long GetPlayTicks()
	{		
		return songPlayer.PlayTicks;
	}
	
	void Update () {
		
		// Negative play ticks mean the song has not started, so nothing advances.
		if(GetPlayTicks() < 0 || needWaiting)
		{
			return;
		}
		
		if(!pause)
		{
			// Moves at most one sprite per frame, even if frameClock passes several times at once.
			frameClock += Time.deltaTime * beatTimeScale;

			if(frameClock >= currMetronomeSequences.metronomeTimes[spriteIndex])
			{
				spriteIndex++;

				if(spriteIndex >= currMetronomeSequences.metronomeSprites.Length)
				{
					// Resyncs with the song instead of carrying drift. PlayTicks 12,600,000 with
					// BeatTimeL 5,000,000 leaves 2,600,000, so frameClock restarts at 0.26.
					frameClock = (songPlayer.PlayTicks % songPlayer.BeatTimeL) / 10000000f;

					// Draws a new variant of the current state before any queued state change is
					// applied.
					SetMetronomeSequences();
					spriteIndex = 0;

					if(metronomeStateIndex != willChangeStatus)
					{
						// ChangeStatus2 picks a sequence in the new state and moves spriteIndex to
						// match frameClock.
						ChangeStatus2(willChangeStatus);
					}

					// BeatTimeL is read again each cycle, so a tempo change takes effect from the
					// next sequence.
					currentBeatTimeL = songPlayer.BeatTimeL;
					beatTimeScale = 5000000f / currentBeatTimeL;
				}

				metronomeImage.sprite = currMetronomeSequences.metronomeSprites[spriteIndex];
			}

		}
	}

	/// <summary>
	/// Rebuilds the combo from digits stored lowest first, so {3,4,1} gives 3 + 40 + 100 = 143. It
	/// only queues states above the one in use.
	/// </summary>
	internal void CurrentCombo(int[] intCombo)
	{
		if(!gameObject.activeSelf)
		{
			return;
		}
		
		int currCombo = 0;
		int weight = 1;

		for(int i = 0; i < intCombo.Length; i++)
		{
			currCombo += intCombo[i] * weight;
			weight *= 10;
		}

		if(currCombo > 20 && metronomeStateIndex < 1)
		{
			willChangeStatus = 1;
		}

		// A combo of 143 gives min(2, rows - 1) = 2. A combo of 250 gives 3 with four rows but 2
		// with three.
		int statusIndex = Mathf.Min(currCombo / 100 + 1, allMetronomeSequences.Length - 1);

		if(currCombo > 100 && metronomeStateIndex < statusIndex)
		{
			willChangeStatus = statusIndex;
		}
	}
	
	/// <summary>
	/// Queues state 0, which waits for the current sequence to end like other changes.
	/// </summary>
	internal void Break()
	{
		if(metronomeStateIndex != 0)
		{
			willChangeStatus = 0;
		}
	}
	
	void ChangeStatus2(int changeMetronomeIndex)
	{
		if(!gameObject.activeSelf)
		{
			return;
		}
		
		// Clamps the index so a queued value never exceeds the rows available.
		changeMetronomeIndex = Mathf.Min(changeMetronomeIndex, allMetronomeSequences.Length - 1);

		metronomeStateIndex = changeMetronomeIndex;
		SetMetronomeSequences();

		// Leaves spriteIndex at the last time below frameClock; with times 0.25, 0.5 and
		// frameClock 0.6 it ends at 1. If the first time already reaches frameClock, spriteIndex
		// keeps its value, which is 0 when called from Update.
		for(int i = 0; i < currMetronomeSequences.metronomeTimes.Length; i++)
		{
			if(currMetronomeSequences.metronomeTimes[i] >= frameClock)
			{
				break;
			}
			else
			{
				spriteIndex = i;
			}
		}
	}

	void SetMetronomeSequences()
	{
		// The int overload of Random.Range excludes its upper bound, so any variant in the row can
		// be chosen.
		currMetronomeSequences = allMetronomeSequences[metronomeStateIndex][Random.Range(0, allMetronomeSequences[metronomeStateIndex].Length)];
	}

	/// <summary>
	/// Only stops frameClock; the shown sprite and the alpha stay as they are.
	/// </summary>
	internal void Pause()
	{
		pause = true;
	}
	
	//update it after pause.
	internal void Resume()
	{		
		pause = false;	
	}

	/// <summary>
	/// After the fade-out needWaiting stays true, so Update stops for good.
	/// </summary>
	internal void SongOver()
	{
		if(gameObject.activeSelf)
		{
			StartCoroutine(ShowingOrDiming(false, 0.7f));
		}
	}
}

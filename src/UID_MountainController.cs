/*
 * Scrolls mountain sprites in the background. Update adds SpeedF-scaled time to distance, and each
 * time it exceeds thickness, takes a mountain from the per-prefab pools or instantiates one, then
 * starts it at a random x within widthHalf of startPosition. Each playing MountainPackage moves
 * along speedDirection at SpeedL, fades in over enterTime, and flags itself Over once below
 * overLine, after which the controller returns it to its prefab's pool. Start fills each pool with
 * prepareByIdCount inactive instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UID_MountainController : MonoBehaviour
{

	private List<MountainPackage> mountainPlayingList = new List<MountainPackage>();
	private List<MountainPackage>[] mountainPrepares;

	public UID_SongPlayer songPlayer;

	public int prepareByIdCount;
	public GameObject[] mountainPrefabs;
	public int orderInLayer;
	public int overLine;
	public float scale;
	public Vector3 startPosition;
	private int lastMountId;
	public float widthHalf;
	public Vector3 speedDirection;
	public int thickness;

	private float distance;
	private float enterTime = 2f;
	public Transform mountainStockpile;

	// Use this for initialization
	void Start ()
	{
		// A stored TunnelMode of 0 (default 1) turns the scenery off.
		if (PlayerPrefs.GetInt ("TunnelMode", 1) == 0) {
			gameObject.SetActive (false);
			for (int i = 0; i < mountainPrefabs.Length; i++) {
				Destroy (mountainPrefabs [i]);
			}
		}
		mountainPrepares = new List<MountainPackage>[mountainPrefabs.Length];
		for (int i = 0; i < mountainPrepares.Length; i++) {
			mountainPrepares [i] = new List<MountainPackage>();
		}
		// Starting at thickness makes the first Update with a positive frame time spawn a mountain
		// at once.
		distance = thickness;
		// Time to travel from the start height down to y 3000; with start y 5000, SpeedL 1000 and
		// direction y -1, it is 2000/1000 = 2 seconds.
		enterTime = (startPosition.y - 3000f) / -(songPlayer.SpeedL * speedDirection.y);
		for (int i = 0; i < mountainPrefabs.Length; i++) {
			for (int j = 0; j < prepareByIdCount; j++) {
				CreateMountainById (i).Recycle ();
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		distance += Time.deltaTime * songPlayer.SpeedF;

		for (int i = 0; i < mountainPlayingList.Count; i++) {
			mountainPlayingList [i].Update (Time.deltaTime);
			if (mountainPlayingList [i].Over) {
				mountainPlayingList [i].Recycle ();
				// i-- makes the loop revisit slot i, which now holds the next element.
				mountainPlayingList.RemoveAt (i--);
			}
		}

		if (distance > thickness) {
			distance = 0;
			MountainPackage mountainPackage = GetMountainPackage ();
			mountainPackage.Start (new Vector3 (UnityEngine.Random.Range (startPosition.x - widthHalf, startPosition.x + widthHalf ), startPosition.y, startPosition.z), speedDirection);
			mountainPlayingList.Add (mountainPackage);
		}
	}

	private MountainPackage GetMountainPackage ()
	{
		MountainPackage mountainPackage = null;
		// lower is drawn from ids below lastMountId, and upper from lastMountId up to the last id,
		// so upper can repeat it. With 4 prefabs and lastMountId 0 only upper (0–3) exists; with
		// lastMountId 3 only lower (0–2) does; a single prefab keeps id 0.
		int lower = lastMountId > 0 ? UnityEngine.Random.Range (0, lastMountId) : -1;
		int upper = lastMountId < mountainPrefabs.Length - 1 ? UnityEngine.Random.Range (lastMountId, mountainPrefabs.Length) : -1;
		if (lower == -1) {
			lastMountId = upper == -1 ? lastMountId : upper;
		} else if (upper == -1) {
			lastMountId = lower;
		} else {
			lastMountId = UnityEngine.Random.Range (0, 2) == 1 ? lower : upper;
		}

		// Reuses the oldest pooled instance of that id before instantiating a new one.
		if (mountainPrepares [lastMountId].Count > 0) {
			mountainPackage = mountainPrepares [lastMountId] [0];
			mountainPrepares [lastMountId].RemoveAt (0);
		} else {
			mountainPackage = CreateMountainById (lastMountId);
		}
		return mountainPackage;
	}

	private MountainPackage CreateMountainById (int id)
	{
		MountainPackage mountainPackage = new MountainPackage (Instantiate (mountainPrefabs [id]), id, this);
		mountainPackage.trans.parent = mountainStockpile;
		return mountainPackage;
	}

	private void RecycleClould (MountainPackage mountainPackage)
	{
		// Puts the package back in the pool for its prefab id.
		mountainPrepares [mountainPackage.id].Add (mountainPackage);
	}

	private class MountainPackage
	{

		public UID_SongPlayer songPlayer;
		UID_MountainController mountainController;
		public Transform trans;
		public SpriteRenderer spriteRenderer;
		public Vector3 speedDirection;

		public bool Over {
			get;
			private set;
		}

		/// <summary>
		/// Seconds since Start; divided by enterTime it gives the fade-in alpha.
		/// </summary>
		private float enterShift = 0f;

		internal int id;

		internal MountainPackage (GameObject mountainObject, int id, UID_MountainController mountainController)
		{
			this.id = id;
			this.mountainController = mountainController;
			this.songPlayer = mountainController.songPlayer;

			trans = mountainObject.transform;
			// The controller's scale is applied once per instance, at construction.
			trans.localScale *= mountainController.scale;

			spriteRenderer = mountainObject.GetComponent<SpriteRenderer> ();
			spriteRenderer.sortingOrder = mountainController.orderInLayer;
		}

		internal void Start (Vector3 startPosition, Vector3 speedDirection)
		{
			Vector3 scale = trans.localScale;
			// Multiplies the current sign, so each reuse gets a random horizontal orientation.
			scale.x *= UnityEngine.Random.Range (-1, 1) == 0 ? 1 : -1;
			trans.localScale = scale;
			trans.position = startPosition;
			trans.gameObject.SetActive (true);

			this.speedDirection = speedDirection;

			spriteRenderer.color = new Color (1f, 1f, 1f, 0f);

			Over = false;
			enterShift = 0f;
		}

		internal void Update (float deltaTime)
		{
			// Over is checked before moving, so the package still moves on the frame it is
			// flagged.
			if (trans.position.y < mountainController.overLine) {
				Over = true;
			}

			if (enterShift < mountainController.enterTime) {
				spriteRenderer.color = new Color (1f, 1f, 1f, enterShift / mountainController.enterTime);
				enterShift += deltaTime;
			} 
			trans.position += deltaTime * songPlayer.SpeedL * speedDirection;
		}

		internal void Recycle ()
		{
			trans.gameObject.SetActive (false);
			mountainController.RecycleClould (this);
		}
	}
}

using UnityEngine;

public class UIE_LongNoteDetailScript : MonoBehaviour {
	private Transform trans;
	/// <summary>
	/// Caches the transform on first access.
	/// </summary>
	internal Transform Trans {
		get {
			if (trans == null) {
				trans = transform;
			}
			return trans;
		}
	}

	public SpriteRenderer detailRenderer;

	// Use this for initialization
	private void Start () {
	}
	
	// Update is called once per frame
	private void Update () {
	
	}
}

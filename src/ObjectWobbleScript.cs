/*
 * Moves a set of transforms together in slow random drifts around their starting pose. A new drift
 * starts every wobbleTime seconds, a random span from wobbleTimeRange. It picks one position
 * offset and one Euler rotation offset shared by all transforms, and eases each transform from its
 * current pose toward its original pose plus that offset.
 */
using System;
using UnityEngine;
using Musync;

public class ObjectWobbleScript : MonoBehaviour {
	
	public UnityEngine.Transform[] trans;
	public bool wobbleing = true;
	
	/// <summary>
	/// Each axis offset is drawn between the matching components of Range0 and Range1. Rotation
	/// offsets are added to the original Euler angles.
	/// </summary>
	public Vector3 wobblePositionRange0 = new Vector3(-5, -5, -5);
	public Vector3 wobblePositionRange1 = new Vector3(5, 5, 5);
	public Vector3 wobbleRotationRange0 = new Vector3(-1, -1, -0.3f);
	public Vector3 wobbleRotationRange1 = new Vector3(1, 1, 0.3f);
	public Vector2 wobbleTimeRange = new Vector2(2, 4);
	
	/// <summary>
	/// Starts above wobbleTime, which is 0, so the first Update picks a target at once.
	/// </summary>
	float wobbleShift = 1;
	Vector3[] wobbleOrignPosition;
	Quaternion[] wobbleOrignRotation;

	Vector3[] wobbleStartPosition;
	Quaternion[] wobbleStartRotation;
	
	Vector3[] wobbleTargetPosition;
	Quaternion[] wobbleTargetRotation;

	float wobbleTime;

	void Start () {

		// trans must be set before Start. The arrays are sized from it and never resized.
		wobbleOrignPosition = new Vector3[trans.Length];
		wobbleOrignRotation = new Quaternion[trans.Length];

		wobbleStartPosition = new Vector3[trans.Length];
		wobbleStartRotation = new Quaternion[trans.Length];

		wobbleTargetPosition = new Vector3[trans.Length];
		wobbleTargetRotation = new Quaternion[trans.Length];

		for(int i = 0; i < trans.Length; i++)
		{
			wobbleOrignPosition[i] = trans[i].localPosition;
			wobbleOrignRotation[i] = trans[i].localRotation;

			wobbleStartPosition[i] = wobbleOrignPosition[i];
			wobbleStartRotation[i] = wobbleOrignRotation[i];

			// Targets equal the start pose until the first Update picks new ones.
			wobbleTargetPosition[i] = wobbleStartPosition[i];
			wobbleTargetRotation[i] = wobbleStartRotation[i];
		}
	}

	// Update is called once per frame
	void Update () {
		
		// Turning wobbleing off freezes the transforms where they are; it does not return them to
		// their origin.
		if(wobbleing)
		{
			if(wobbleShift > wobbleTime)
			{
				wobbleShift = 0;
				
				wobbleTime = UnityEngine.Random.Range(wobbleTimeRange[0], wobbleTimeRange[1]);
				
				var wobblePosition = new Vector3(UnityEngine.Random.Range(wobblePositionRange0.x, wobblePositionRange1.x),
				                                 UnityEngine.Random.Range(wobblePositionRange0.y, wobblePositionRange1.y),
				                                 UnityEngine.Random.Range(wobblePositionRange0.z, wobblePositionRange1.z));
				
				var wobbleRotation = new Vector3(UnityEngine.Random.Range(wobbleRotationRange0.x, wobbleRotationRange1.x),
				                                 UnityEngine.Random.Range(wobbleRotationRange0.y, wobbleRotationRange1.y),
				                                 UnityEngine.Random.Range(wobbleRotationRange0.z, wobbleRotationRange1.z));

				for(int i = 0; i < trans.Length; i++)
				{
					// Starting from the current pose keeps each new drift continuous with the last
					// one.
					wobbleStartPosition[i] = trans[i].localPosition;
					wobbleStartRotation[i] = trans[i].localRotation;
					
					// Targets are built from the original pose, so offsets never accumulate.
					wobbleTargetPosition[i] = wobbleOrignPosition[i] + wobblePosition;
					wobbleTargetRotation[i] = Quaternion.Euler(wobbleOrignRotation[i].eulerAngles + wobbleRotation);
				}
				
			}
			wobbleShift += Time.deltaTime;

			// The ratio can pass 1 on the last frame, such as 3.01 / 3. Vector3.Lerp and
			// Quaternion.Lerp clamp their factor to 0..1, so an eased value beyond either end
			// holds the start or the target pose.
			var progress = SimpleTween.SinSlowInSlowOut(wobbleShift / wobbleTime);
			for(int i = 0; i < trans.Length; i++)
			{

				trans[i].localPosition = Vector3.Lerp(wobbleStartPosition[i], wobbleTargetPosition[i], progress);
				trans[i].localRotation = Quaternion.Lerp(wobbleStartRotation[i], wobbleTargetRotation[i], progress);
			}
		}
		
	}
}

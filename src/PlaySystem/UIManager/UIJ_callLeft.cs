/*
 * Swings its transform around its negative up axis along an AnimationCurve, starting once
 * UIJ_CallManager reports a status change. Awake picks a random amplitude and duration. A random
 * status uses those values, a together status uses fixed values, and other statuses keep the
 * inspector values. Time keeps growing, so the curve input passes 1 and the curve's post-wrap mode
 * decides the later motion.
 */
using UnityEngine;

public class UIJ_CallLeft : MonoBehaviour {

    [Range(0,160)]
    public float maxAngle;
    float randomMaxAngle;
    [Range(0,0.5f)]
    public float during;
    float randomDuring;
    public AnimationCurve curve;
    float currentTime;
    public bool begin;

    void Awake()
    {
        // The int overload gives whole degrees from 30 to 59.
        randomMaxAngle = Random.Range(30, 60);
        randomDuring = Random.Range(0.3f, 0.5f);
    }

    // Use this for initialization
    void Start () 
    {
        UIJ_CallManager.OnStatusChange += OnStatusChanged;
    }
 
	// Update is called once per frame
	void Update () 
    {
        if(!begin) return;

        currentTime += Time.deltaTime;
        
        // A during of 0 makes the curve input infinite.
        float mid = curve.Evaluate(currentTime / during);
        
        mid *= maxAngle;

        // The rotation is set absolutely each frame, and the axis is read from the rotation the
        // previous frame set.
        transform.rotation = Quaternion.AngleAxis(mid, -transform.up);
	}

    void OnStatusChanged(Status status)
    {
        // A status change does not reset currentTime, so the swing continues from its current
        // point on the curve.
        begin = true;

        switch (status)
        {
            case Status.random:
                during = randomDuring;
                maxAngle = randomMaxAngle;
                break;
            case Status.together:
                during = 0.4f;
                maxAngle = 40;
                break;
            default:
                break;
        }
    }
}

/*
 * Every frame, rotates cube about this object's up axis by curve(elapsed / during) × maxAngle, and
 * lets callers swap the beam sprite. The swing reads the inspector fields maxAngle and during.
 */
using UnityEngine;

public class UIJ_littleBeam : MonoBehaviour
{
    public SpriteRenderer littleBeam;
    public Transform cube;

    [Range(1, 50)]
    public int maxAngle;
    private float randomMaxAngle;
    [Range(0.5f, 5)]
    public float during;
    private float randomDuring;
    public AnimationCurve curve;

    private float currentTime;

    private void Awake()
    {
        randomMaxAngle = 15;
        randomDuring = 3f;
    }

    private void Update()
    {
        currentTime += Time.deltaTime;
        // currentTime is never reset, so past one duration the curve's wrap mode decides the
        // motion.
        float currentAngle = curve.Evaluate(currentTime / during);
        currentAngle *= maxAngle;
        cube.rotation = Quaternion.AngleAxis(currentAngle, transform.up);
    }

    public void ChangeLittleBeam(Sprite colorBeam)
    {
        littleBeam.sprite = colorBeam;
    }
}

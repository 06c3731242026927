/*
 * Once begin is set, swings the object around its own up axis by curve(elapsed / during) ×
 * maxAngle. UIJ_CallManager.OnStatusChange sets begin and the parameters: random status uses
 * per-object values picked in Awake, and together status uses a shared 0.4 s and 40 degrees.
 */
using UnityEngine;

public class UIJ_DaCallBang : MonoBehaviour
{
    [Range(0, 160)]
    public float maxAngle;
    private float randomMaxAngle;
    [Range(0, 0.5f)]
    public float during;
    private float randomDuring;
    public AnimationCurve curve;

    private float currentTime;
    public bool begin = false;

    private void Awake()
    {
        // This is the int overload of Random.Range, so the result is a whole angle from 30 to 59;
        // the maximum is exclusive.
        randomMaxAngle = UnityEngine.Random.Range(30, 60);
        randomDuring = UnityEngine.Random.Range(0.3f, 0.5f);
    }

    private void Start()
    {
        UIJ_CallManager.OnStatusChange += OnStatusChanged;
    }

    private void Update()
    {
        if (!begin)
        {
            return;
        }
        currentTime += Time.deltaTime;
        // currentTime is never reset, so past one full duration the curve's wrap mode decides the
        // motion.
        float currentAngle = curve.Evaluate(currentTime / during);
        currentAngle *= maxAngle;
        transform.rotation = Quaternion.AngleAxis(currentAngle, transform.up);
    }

    private void OnStatusChanged(Status status)
    {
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

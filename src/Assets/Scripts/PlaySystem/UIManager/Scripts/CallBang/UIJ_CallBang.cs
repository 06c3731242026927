/*
 * Animates one call-bang arm made of shoulder, arm and hand transforms. On OnInit it randomizes
 * the shoulder height, the spacing between parts and the animation curves. On OnBeginPlay it
 * either deactivates itself when the scene setting is 关, or subscribes to OnPlayTick and builds an
 * AnimBlendRunner. Each tick then copies the runner's rotations onto the three transforms. All
 * randomness goes through GetRandomNum, which shapes a uniform sample with NormalDistributionCurve
 * before mapping it into a range.
 */
using System;
using UnityEngine;

public class UIJ_CallBang : UnityEngine.MonoBehaviour {
    public Transform Shoulder;
    public Transform Arm;
    public Transform Hand;

    public FRange LengthRange;
    public FRange HeightRange;

    public AnimationCurve NormalDistributionCurve;

    public CallBangAnimSetting AnimSettings;

    private AnimBlendRunner _BlendRunner;


    void Awake()
    {
        // Subscribing in Awake means later OnInit and OnBeginPlay raises reach this arm.
        PlaySceneEvent.OnInit += Init;
        PlaySceneEvent.OnBeginPlay += Begin;
    }

    private void Init()
    {
        SetHeight();
        SetLengthBetween(Shoulder, Arm);
        SetLengthBetween(Arm, Hand);
        // Curves are randomized here, before Begin hands AnimSettings to the runner.
        AnimSettings.GenerateRandomAnimCurve(GetRandomNum);
    }

    private void Begin(PlayInfo playInfo) {
        if (IsUserWantToDisableCallBang(playInfo)) {
            // Disabled arms never subscribe Tick and never build a runner.
            gameObject.SetActive(false);
        }else{
            PlaySceneEvent.OnPlayTick += Tick;
            _BlendRunner = new AnimBlendRunner(playInfo.Register, AnimSettings, GetRandomNum);
        }
    }

    private bool IsUserWantToDisableCallBang(PlayInfo info) {
        return info.SceneSettings!=null && info.SceneSettings.StateSetting == UIJ_CallBangState.关;
    }


    public void Tick(PlayInfo beatInfo)
    {
        // _BlendRunner is created only in Begin's enabled branch, and Tick is subscribed only in
        // that same branch.
        _BlendRunner.Tick(beatInfo);
        UpdateAllPartsPos();
    }

    private void UpdateAllPartsPos() {
        var info = _BlendRunner.Rotations;
        // Angles are overwritten every tick, so the transforms have no other rotation source
        // during play.
        Shoulder.localEulerAngles = info.SholderAngle;
        Arm.localEulerAngles = info.ArmAngle;
        Hand.localEulerAngles = info.HandAngle;
    }

    private void SetHeight()
    {
        var height = GetRandomNum(HeightRange);
        // Also resets the shoulder's local x and z to 0.
        Shoulder.localPosition = new Vector3(0,height,0);
    }

    /// <summary>
    /// 用来调整Hand距离父对象的距离
    /// </summary>
    /// <param name="from">父对象</param>
    /// <param name="to">Hand</param>
    private void SetLengthBetween(Transform from, Transform to)
    {
        var length = GetRandomNum(LengthRange);
        // Zero when the two parts share a position, in which case nothing moves.
        var dir = (to.position - from.position).normalized;
        var offset = dir * length;
        // Adds to the existing distance rather than setting it: a gap of 1 with length 0.5 becomes
        // 1.5.
        to.Translate(offset, Space.World);
    }

    private float GetRandomNum(float min, float max) {
        // Mathf.Lerp clamps its weight, so the result stays within min..max whatever the curve
        // returns.
        var x = NormalDistributionCurve.Evaluate(UnityEngine.Random.Range(0f, 1f));
        return Mathf.Lerp(min, max, x);
    }

    /// <summary>
    /// This overload feeds curve randomization; the two-float one is handed to AnimBlendRunner.
    /// </summary>
    private float GetRandomNum(FRange range) {
        return GetRandomNum(range.Min, range.Max);
    }
}

/*
 * Tints the stage sprites with one shared color on every play tick while keeping each sprite's own
 * alpha. The color comes from the scene's ColorSetting: either a fixed preset, or a slow cycle
 * that dips one RGB channel at a time to _MinValue and back. The cycle runs when settings are null
 * or set to 变化. Begin gathers the call-bang hand sprites and starts the "Color" state on every
 * animator. Each tick also sets the speed of animators 0 and 3 from the current BPM, so at least
 * four animators are required.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIJ_AnimatorColorManager : MonoBehaviour
{
    public Animator[] ColorAnimator;
    public SpriteRenderer BG;
    public SpriteRenderer ColorBG;
    public SpriteRenderer ScenesLight;
    public SpriteRenderer judgeline;
    public SpriteRenderer LineLight;
    public SpriteRenderer LedLeft;
    public SpriteRenderer LedRight;
    public SpriteRenderer[] littleBeam;
    public SpriteRenderer[] bigBeam;
    public List<SpriteRenderer> callBang;
    public SpriteRenderer[] comboLight;
    public SpriteRenderer UpLight;
    public SpriteRenderer UpAroundLight;
    public Sprite[] BGSprites;
    public Sprite[] ColorBGSprites;
    public Sprite[] ScenesLightSprites;
    public Sprite[] ComboLightY;
    public Sprite[] ComboLightP;
    public Sprite[] ComboLightW;
    public Sprite[] ComboLightB;
    public Sprite[] ComboLightC;
    public Sprite[] littleBeamSprites;
    public Sprite[] bigBeamSprites;
    public Sprite[] callBangSprites;
    public Sprite[] upLightSprites;
    public Sprite[] upAroundLightSprites;
    public SpriteRenderer[] compLight;


    [SerializeField]
    private Color _Color = Color.white;



    /// <summary>
    /// Channel being dipped: 0 red, 1 green, 2 blue.
    /// </summary>
    private int _ChangeIndex;
    /// <summary>
    /// _MinValue is the lowest a channel goes; _ChangeTime is how long one channel's dip lasts,
    /// counted in DeltaTime.
    /// </summary>
    private float _MinValue = 0.5f;
    private float _ChangeTime = 10;
    private float _RunningTime = 0;

    void Awake() {
        PlaySceneEvent.OnBeginPlay += Begin;
        PlaySceneEvent.OnPlayTick += Tick;
    }

    private void Begin(PlayInfo info)
    {
        FindAllCallBangs();
        for (int i = 0; i < ColorAnimator.Length; i++)
        {
            ColorAnimator[i].Play("Color");
        }
    }

    void Tick(PlayInfo info) {
        // Null settings behave like the 变化 (changing) setting.
        switch (info.SceneSettings ==null?UIJ_ColorSetting.变化:info.SceneSettings.ColorSetting)
        {
            case UIJ_ColorSetting.蓝:
                _Color = new Color(0.5f, 0.5f, 1);
                break;
            case UIJ_ColorSetting.绿:
                _Color = new Color(0.5f, 1, 0.5f);
                break;
            case UIJ_ColorSetting.红:
                _Color = new Color(1, 0.5f, 0.5f);
                break;
            case UIJ_ColorSetting.黄:
                _Color = new Color(1, 1, 0);
                break;
            case UIJ_ColorSetting.紫:
                _Color = new Color(1, 0, 1);
                break;
            case UIJ_ColorSetting.青:
                _Color = new Color(0, 1, 1);
                break;
            case UIJ_ColorSetting.默认:
                _Color = new Color(1, 1, 1);
                break;
            case UIJ_ColorSetting.变化:
                RunColorCycle(info);
                break;
            default:
                // Reached only with non-null settings, because null already maps to 变化.
                throw new Exception(info.SceneSettings.ColorSetting.ToString());
        }
        // Sprites are recolored every tick, even for a fixed preset.
        SetColor();
        SetAnimSpeedWithBpm(info);
    }

    private void RunColorCycle(PlayInfo info) {
        _RunningTime += info.DeltaTime;
        var rat = _RunningTime / _ChangeTime;
        
        if (rat > 1)
        {
            // The finished channel returns to full, and the index cycles 0, 1, 2, 0.
            _Color[_ChangeIndex] = 1;
            _ChangeIndex++;
            _ChangeIndex %= 3;
            _RunningTime = 0;
        }
        else
        {
            // With _MinValue 0.5: rat 0.25 gives 0.75, rat 0.5 gives 0.5, rat 0.75 gives 0.75
            // again, so the channel dips and recovers over one _ChangeTime.
            _Color[_ChangeIndex] = 1f - Mathf.PingPong(2 * rat * _MinValue, _MinValue);
        }
    }

    /// <summary>
    /// 根据Bpm调整彩色背景和光照动画的速度.
    /// </summary>
    private void SetAnimSpeedWithBpm(PlayInfo info)
    {
        // For example, 150 BPM gives speed 1.2.
        ColorAnimator[0].speed = info.BPM / 100 *0.8f;
        ColorAnimator[3].speed = info.BPM / 100 * 0.8f;
    }

    private void FindAllCallBangs()
    {
        // Replaces whatever list was set in the inspector.
        callBang = new List<SpriteRenderer>();
        // Only active objects are found, so arms that UIJ_CallBang.Begin has already deactivated
        // are left out.
        var handScritps = FindObjectsOfType<UIJ_CallBang>();
        foreach (var item in handScritps)
        {
            // Takes the sprites under the hand's first child, so each hand needs at least one
            // child.
            callBang.AddRange(item.Hand.GetChild(0).GetComponentsInChildren<SpriteRenderer>());
        }
    }

    private void SetColor()
    {
        SetRGB(BG);
        SetRGB(UpLight);
        SetRGB(ColorBG);
        SetRGB(ScenesLight);
        SetRGB(LedRight);
        SetRGB(LedLeft);

        for (int i = 0; i < compLight.Length; i++)
        {
            SetRGB(compLight[i]);
        }
        for (int i = 0; i < comboLight.Length; i++)
        {
            SetRGB(comboLight[i]);
        }
        for (int i = 0; i < callBang.Count; i++)
        {
            SetRGB(callBang[i]);
        }
        for (int i = 0; i < bigBeam.Length; i++)
        {
            SetRGB(bigBeam[i]);
        }
        for (int i = 0; i < littleBeam.Length; i++)
        {
            SetRGB(littleBeam[i]);
        }
        // The same sprite set is passed to the combo display on every call, whatever the color.
        UIJ_ComboScript.Instance.ChangeComboColor(ComboLightW);

    }
    private void SetRGB(SpriteRenderer renderer)
    {
        // Alpha is kept so fades done elsewhere, such as by UIJ_CallBangLight, survive.
        float alpha = renderer.color.a;
        renderer.color = new Color(_Color.r, _Color.g, _Color.b, alpha);
    }
}

/*
 * Builds the UIJ playing scene and its stage. It makes the note factory and prefabs, then the song
 * player with a two-entry CompObject and its judge, combo, weather and entry parts. After that
 * come colour managers, beams, two LED panels, a judge line, a tunnel and two call-bang arms. The
 * helpers below build each arm: UijCallBang makes a three-part chain with UijPart and gives it six
 * swing settings from UijSwing. Those swings take their z curves from UijLoop, which uses UijCurve
 * to lay keys at equal steps. The daCallBang, callLeft and littleBeam curves are UijLoop(1) as
 * well.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Video;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UIJ (theme STAGE01): a stage whose audience (call bangs, their lights, colours) follows the chart's commands
        // through PlaySceneEvent. The factory is made before the player, as in the other skins.
        static void UIJ_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var glow = camera.With<GlowEffect>();
            var curves = camera.With<ColorCorrectionCurves>();

            var factory = Build.Fill(Build.Add<UIJ_NoteFactory>("noteFactory"));
            factory.beatLinePrefab = Build.Prefab<UIJ_BeatLineScript>("beatLine").gameObject;
            factory.notePrefab = Build.Prefab<UIJ_NoteScript>("note").gameObject;
            // The long note is given two LongNote entries and two track entries.
            var longNote = Build.Prefab<UIJ_LongNoteScript>("longNote", "LongNote", 2, "track", 2);
            longNote.longNoteEffectScript = Build.Add<UIJ_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            Build.Fill(longNote.longNoteEffectScript, "longNoteEffectSprites", 4, "longNoteEffectLightSprites", 4);
            factory.longNotePrefab = longNote.gameObject;
            var longNoteSub = Build.Prefab<UIJ_LongNoteSubScript>("longNoteSub", "longNoteRenderer", 2);
            // The sub's loop transform, which comes from the Prefab call, gets a sprite renderer
            // of its own.
            longNoteSub.longNoteLoopTrans.gameObject.AddComponent<SpriteRenderer>();
            factory.longNoteSubPrefab = longNoteSub.gameObject;

            // CompObject, with two entries, is filled together with the pause buttons.
            var player = Build.Fill(Build.Add<UIJ_SongPlayer>("songPlayer"), "pauseButtons", 3, "CompObject", 2);
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            player.judgeMessageScript = Build.Fill(Build.Add<UIJ_JudgeMessageScript>("judgeMessage"),
                "exSprites", 10, "exactSprites", 10, "greatSprites", 10, "rightSprites", 10, "missSprites", 10);
            player.comboScript = Build.Fill(Build.Add<UIJ_ComboScript>("combo"), "comboNumberRens", 4, "comboNumberRens_right", 4,
                "comboNumberLeftLightRens", 4, "comboNumberRightLightRens", 4, "numberSprites", 10, "numberLightSprites", 10);
            player.weatherController = Build.Add<UIJ_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;
            player.enterScript = Build.Add<UIJ_EnterScript>("enter");
            player.enterScript.songPlayer = player;
            player.enterScript.selectedSongBgRenderer = player.selectedSongBgRenderer;
            // Fill returns the entry script, and its video player then gets a clip of length 2.
            Build.Fill(player.enterScript).player.clip = new VideoClip { name = "UIJ_enterMovie", length = 2 };

            // The stage: colours, lights and the audience.
            Build.Fill(Build.Add<UIJ_AnimatorColorManager>("animatorColorManager"), "ColorAnimator", 4,
                "littleBeam", 2, "bigBeam", 2, "comboLight", 2, "compLight", 2, "ComboLightW", 10);
            Build.Fill(Build.Add<UIJ_CallBangLight>("callBangLight"), "_CallBangSpriteRenders", 2);
            // i 0 gives x -800 and i 1 gives x 800, one arm on each side.
            for (int i = 0; i < 2; i++) UijCallBang("callBang" + i, i == 0 ? -800 : 800);
            Build.Add<UIJ_CallManager>("callManager");
            Build.Add<UIJ_DaCallBang>("daCallBang").curve = UijLoop(1);
            Build.Add<UIJ_CallLeft>("callLeft").curve = UijLoop(1);
            // The two LEDs share the name led and differ only in position, taken from the player's
            // left and right LED positions.
            Build.Fill(Build.Add<UIJ_LED>("led", player.LeftLedPosition));
            Build.Fill(Build.Add<UIJ_LED>("led", player.RightLedPosition));
            Build.Fill(Build.Add<UIJ_judgeLine>("judgeLine"), "judgeLineY_Sprites", 2);
            Build.Fill(Build.Add<UIJ_littleBeam>("littleBeam")).curve = UijLoop(1);
            var tunnel = Build.Add<UIJ_TunnelController>("tunnelController");
            tunnel.songPlayer = player;
            // The single tunnel prefab is made by Engine.MakePrefab on a new object, then given a
            // sprite renderer.
            tunnel.tunnelPrefabs = new[] { Engine.MakePrefab(new GameObject("tunnel")) };
            tunnel.tunnelPrefabs[0].AddComponent<SpriteRenderer>();
            Build.Fill(tunnel);
            MetronomePeople();
        }

        // An arm (shoulder, arm, hand) holding a light stick, with a swing on z for each state but 关 (off).
        static void UijCallBang(string name, float x)
        {
            var callBang = Build.Add<UIJ_CallBang>(name);
            // The root sits at y -600. With unit scales and no rotation, the 100-step offsets from
            // UijPart put the shoulder, arm and hand at -500, -400 and -300.
            callBang.transform.position = new Vector3(x, -600, 0);
            callBang.Shoulder = UijPart("Shoulder", callBang.transform);
            callBang.Arm = UijPart("Arm", callBang.Shoulder);
            callBang.Hand = UijPart("Hand", callBang.Arm);
            Build.Add<SpriteRenderer>("lightStick", callBang.Hand);
            callBang.LengthRange = new FRange(20, 40);
            callBang.HeightRange = new FRange(0, 50);
            callBang.NormalDistributionCurve = UijCurve(0, 1);
            // The array index becomes the state, so state 1 swings the shoulder to 60 and state 5
            // to 0.
            var angles = new[] { 20, 60, 45, 30, 15, 0 };   // 默认 强烈 欢呼 欢送 舒缓 静止
            // For state 2 the shoulder gets 45, the arm 45/2 = 22 and the hand 45/4 = 11, because
            // angle is an int and the division drops the remainder. Every state shares
            // MaxOffsetInverse 8 and BeatPerLoop 2, and ToArray returns six wrappers in state
            // order 0 to 5.
            callBang.AnimSettings = new CallBangAnimSetting
            {
                YScaleRange = new FRange(0.8f, 1.2f),
                Anims = angles.Select((angle, state) => new CallBangAnimWrapper
                {
                    State = (UIJ_CallBangState)state, MaxOffsetInverse = 8, BeatPerLoop = 2,
                    ShoulderCurves = UijSwing(angle), ArmCurves = UijSwing(angle / 2), HandCurves = UijSwing(angle / 4)
                }).ToArray()
            };
        }

        static Transform UijPart(string name, Transform parent)
        {
            var t = new GameObject(name).transform;
            t.parent = parent;
            // Each part sits 100 up its parent's local y, so the chain stacks the parts one above
            // another.
            t.localPosition = new Vector3(0, 100, 0);
            return t;
        }

        static PartCurves UijSwing(float angle)
        {
            // Only z moves; the x and y curves are flat at 0.
            return new PartCurves { XCurve = UijCurve(0, 0), YCurve = UijCurve(0, 0), ZCurve = UijLoop(angle) };
        }

        // A swing out to the value and back in one unit of time, again and again.
        static AnimationCurve UijLoop(float value)
        {
            // UijLoop(60) puts 0 at time 0, 60 at 0.5 and 0 at 1. Only postWrapMode is set, so the
            // repeat applies to times after 1.
            var curve = UijCurve(0, value, 0);
            curve.postWrapMode = WrapMode.Loop;
            return curve;
        }

        // Keys at equal steps from 0 to 1.
        static AnimationCurve UijCurve(params float[] values)
        {
            var curve = new AnimationCurve();
            // Each key's time is i divided by one less than the count. For (0, value, 0) that
            // gives 0, 0.5 and 1, and for (0, 1) it gives 0 and 1. With no values the curve has no
            // keys.
            for (int i = 0; i < values.Length; i++) curve.AddKey(new Keyframe((float)i / (values.Length - 1), values[i]));
            return curve;
        }
    }
}

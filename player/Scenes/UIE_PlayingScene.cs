/*
 * Builds the UIE playing scene. The note factory gets nine note faces, three long-note faces, and
 * note, long-note, sub and detail prefabs. The song player follows with its judge and combo parts.
 * A touch controller holds six beat people and a knock-jump curve. A background-people script with
 * normal and max sprites for each side is tied to the player through songPlayer.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UIE: the factory is made before the player, so that its pause keys are read first.
        static void UIE_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var glow = camera.With<GlowEffect>();
            var curves = camera.With<ColorCorrectionCurves>();

            var factory = Build.Fill(Build.Add<UIE_NoteFactory>("noteFactory"), "noteFaceSprites", 9, "longNoteFaceSprites", 3);
            factory.notePrefab = Build.Prefab<UIE_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<UIE_LongNoteScript>("longNote");
            longNote.longNoteEffectScript = Build.Add<UIE_LongNoteEffectScript>("longNoteEffectScript", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            // Fill returns the effect, so its object is switched off in the same line, after its
            // four sprites are set.
            Build.Fill(longNote.longNoteEffectScript, "effectSprites", 4).gameObject.SetActive(false);
            factory.longNotePrefab = longNote.gameObject;
            factory.longNoteSubPrefab = Build.Prefab<UIE_LongNoteSubScript>("longNoteSub").gameObject;
            factory.longNoteDetailPrefab = Build.Prefab<UIE_LongNoteDetailScript>("longNoteDetail").gameObject;

            // The player is filled as soon as it is created, so pauseBgImage can be set on the
            // next line.
            var player = Build.Fill(Build.Add<UIE_SongPlayer>("songPlayer"), "pauseButtons", 3);
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            player.judgeMessageScript = Build.Fill(Build.Add<UIE_JudgeMessageScript>("judgeMessage"),
                "exSprites", 2, "exactSprites", 2, "greatSprites", 2, "rightSprites", 2, "missSprites", 2);
            player.comboScript = Build.Fill(Build.Add<UIE_ComboScript>("combo"), "comboNumberRens", 4, "numberSprites", 10);

            var touch = Build.Add<UIE_TouchController>("touchController");
            touch.songPlayer = player;
            // The knock jump is 0 at time 0, reaches its peak of 1 at 0.05 and is back to 0 at
            // 0.1, so one knock rises and falls within a tenth of a time unit.
            touch.knockJumpCurve = new AnimationCurve();
            touch.knockJumpCurve.AddKey(new Keyframe(0, 0));
            touch.knockJumpCurve.AddKey(new Keyframe(0.05f, 1));
            touch.knockJumpCurve.AddKey(new Keyframe(0.1f, 0));
            touch.beatPeoples = new UIE_BeatPeopleScript[6];
            for (int i = 0; i < 6; i++)
                touch.beatPeoples[i] = Build.Fill(Build.Add<UIE_BeatPeopleScript>("beatPeoples[" + i + "]", touch), "peopleSprites", 12);
            // The player reaches the touch controller only through this field.
            player.touchController = touch;

            player.backgroundPeopleScript = Build.Fill(Build.Add<UIE_BackgroundPeopleScript>("backgroundPeople"),
                "leftNorSprites", 8, "leftMaxSprites", 8, "rightNorSprites", 8, "rightMaxSprites", 8);
            player.backgroundPeopleScript.songPlayer = player;
            player.weatherController = Build.Add<UIE_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;
            MetronomePeople();
        }
    }
}

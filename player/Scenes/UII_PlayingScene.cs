/*
 * Builds the UII playing scene. The camera gets glow and colour curves plus a script that holds
 * the glow, and the note factory has a single long-note detail prefab. The song player gets a
 * judge message backed by an assist, a judge line, a graded combo, and movie and weather parts.
 * The player and the glow script hold the same GlowEffect, the player both directly and through
 * glowRbgScript.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UII (theme JAPAN01): the factory is made before the player, so that its pause keys are read first.
        static void UII_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var glow = camera.With<GlowEffect>();
            var curves = camera.With<ColorCorrectionCurves>();
            var glowRbg = camera.With<UII_GlowRbgScript>();
            glowRbg.glowEffect = glow;

            var factory = Build.Fill(Build.Add<UII_NoteFactory>("noteFactory"));
            // There is only one detail here, read from the factory after its Fill, not an array.
            Engine.MakePrefab(factory.longNoteDetailPrefab);
            factory.beatLinePrefab = Build.Prefab<UII_BeatLineScript>("beatLine").gameObject;
            factory.notePrefab = Build.Prefab<UII_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<UII_LongNoteScript>("longNote");
            longNote.longNoteEffectScript = Build.Add<UII_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            Build.Fill(longNote.longNoteEffectScript);
            factory.longNotePrefab = longNote.gameObject;
            factory.longNoteSubPrefab = Build.Prefab<UII_LongNoteSubScript>("longNoteSub").gameObject;

            var player = Build.Fill(Build.Add<UII_SongPlayer>("songPlayer"), "pauseButtons", 3);
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            player.glowRbgScript = glowRbg;
            // Six assist renderers, and eight background sprites for each of the five judge kinds.
            var assist = Build.Fill(Build.Add<UII_JudgeMessageAssistScript>("judgeMessageAssist"), "assistRenderers", 6,
                "exBgSprites", 8, "exactBgSprites", 8, "greatBgSprites", 8, "rightBgSprites", 8, "missBgSprites", 8);
            player.judgeMessageScript = Build.Fill(Build.Add<UII_JudgeMessageScript>("judgeMessage"),
                "exSprites", 10, "exactSprites", 10, "greatSprites", 10, "rightSprites", 10, "missSprites", 10);
            // The assist is linked after both scripts are filled.
            player.judgeMessageScript.judgeMessageAssist = assist;
            player.judgeLineScript = Build.Add<UII_JudgeLineScript>("judgeLine");
            // The judge line gets songPlayer before its Fill, the reverse of the order in UIA.
            player.judgeLineScript.songPlayer = player;
            Build.Fill(player.judgeLineScript, "spriteRenderers", 2);
            // Three grade renderers match three grade sprites, and four digit renderers share ten
            // digit sprites.
            player.comboScript = Build.Fill(Build.Add<UII_ComboScript>("combo"), "comboNumberRens", 4, "numberGradeRens", 3,
                "numberLineTrans", 4, "numberSprites", 10, "numberGradeSprites", 3);
            player.movieController = Build.Fill(Build.Add<UII_MovieController>("movieController"));
            player.weatherController = Build.Add<UII_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;
            MetronomePeople();
        }
    }
}

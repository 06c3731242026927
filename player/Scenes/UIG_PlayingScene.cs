/*
 * Builds the UIG playing scene. It makes camera effects that include a colour-reversing one, and a
 * note factory with beat-line, note, long-note and sub prefabs. The song player follows with judge
 * message, judge line, combo, movie and weather parts. The player is filled as soon as it is
 * created, so its ReverseMat and pauseBgImage are ready a few lines later. The movie controller
 * has two players, and each is given a mesh renderer.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UIG (theme HOUSE01): the factory is made before the player, so that its pause keys are read first.
        static void UIG_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var glow = camera.With<GlowEffect>();
            var curves = camera.With<ColorCorrectionCurves>();
            var reverse = camera.With<ReverseScreenColor>();

            var factory = Build.Fill(Build.Add<UIG_NoteFactory>("noteFactory"));
            factory.beatLinePrefab = Build.Prefab<UIG_BeatLineScript>("beatLine").gameObject;
            factory.notePrefab = Build.Prefab<UIG_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<UIG_LongNoteScript>("longNote");
            longNote.longNoteEffectScript = Build.Add<UIG_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            // The effect gets five materials and four sprites, and unlike in some skins its object
            // stays active.
            Build.Fill(longNote.longNoteEffectScript, "longNoteEffectMaterials", 5, "longNoteEffectSprites", 4);
            factory.longNotePrefab = longNote.gameObject;
            factory.longNoteSubPrefab = Build.Prefab<UIG_LongNoteSubScript>("longNoteSub").gameObject;

            var player = Build.Fill(Build.Add<UIG_SongPlayer>("songPlayer"), "pauseButtons", 3);
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            // The camera's reverse effect shares the player's material.
            reverse.ReverseMat = player.ReverseMat;
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            player.judgeMessageScript = Build.Fill(Build.Add<UIG_JudgeMessageScript>("judgeMessage"),
                "exSprites", 10, "exactSprites", 10, "greatSprites", 10, "rightSprites", 10, "missSprites", 10);
            // The judge line has ten effect sprites, and the player keeps it in judgeLineScript.
            player.judgeLineScript = Build.Fill(Build.Add<UIG_JudgeLineScript>("judgeLine"), "effectSprites", 10);
            player.comboScript = Build.Fill(Build.Add<UIG_ComboScript>("combo"), "comboNumberRens", 4, "numberSprites", 10);
            player.movieController = Build.Fill(Build.Add<UIG_MovieController>("movieController"), "bgMoviePlayers", 2);
            player.movieController.songPlayer = player;
            // The renderer returned by With is not kept.
            foreach (var movie in player.movieController.bgMoviePlayers) movie.With<MeshRenderer>();
            player.weatherController = Build.Add<UIG_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;
            MetronomePeople();
        }
    }
}

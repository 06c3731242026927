/*
 * Builds the UIH playing scene. The camera has wobble, glow, bloom and colour-curve effects. The
 * note factory has two mask cameras and two long-note details, and its beat line is drawn by two
 * sprite renderers. The song player gets judge message, combo, movie and weather parts and keeps
 * the bloom in crameBloom. The combo has two digit sets, ordinary and code, each with four
 * renderers and ten sprites.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UIH (theme UNIVERSE01): the factory is made before the player, so that its pause keys are read first.
        static void UIH_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            // The wobble acts on one transform, the camera's own.
            camera.With<ObjectWobbleScript>().trans = new[] { camera.transform };
            var glow = camera.With<GlowEffect>();
            var bloom = camera.With<FastBloom>();
            var curves = camera.With<ColorCorrectionCurves>();

            var factory = Build.Fill(Build.Add<UIH_NoteFactory>("noteFactory"), "maskCameras", 2, "longNoteDetailPrefabs", 2);
            // Both long-note details go through Engine.MakePrefab.
            foreach (var detail in factory.longNoteDetailPrefabs) Engine.MakePrefab(detail);
            factory.beatLinePrefab = Build.Prefab<UIH_BeatLineScript>("beatLine", "spriteRenderers", 2).gameObject;
            factory.notePrefab = Build.Prefab<UIH_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<UIH_LongNoteScript>("longNote");
            longNote.longNoteEffectScript = Build.Add<UIH_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            Build.Fill(longNote.longNoteEffectScript);
            factory.longNotePrefab = longNote.gameObject;
            factory.longNoteSubPrefab = Build.Prefab<UIH_LongNoteSubScript>("longNoteSub").gameObject;

            var player = Build.Fill(Build.Add<UIH_SongPlayer>("songPlayer"), "pauseButtons", 3);
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.glowEffect = glow;
            player.crameBloom = bloom;
            player.colorCorrectionCurves = curves;
            player.judgeMessageScript = Build.Fill(Build.Add<UIH_JudgeMessageScript>("judgeMessage"),
                "exSprites", 10, "exactSprites", 10, "greatSprites", 10, "rightSprites", 10, "missSprites", 10);
            player.comboScript = Build.Fill(Build.Add<UIH_ComboScript>("combo"),
                "comboNumberRens", 4, "comboNumberCodeRens", 4, "numberSprites", 10, "numberCodeSprites", 10);
            // The movie controller is filled but, unlike UIG's, is not given songPlayer here.
            player.movieController = Build.Fill(Build.Add<UIH_MovieController>("movieController"));
            player.weatherController = Build.Add<UIH_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;
            MetronomePeople();
        }
    }
}

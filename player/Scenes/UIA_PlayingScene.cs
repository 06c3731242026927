/*
 * Builds the UIA playing scene in code: a camera with glow and colour-curve effects, a note
 * factory with its note, long-note and beat-line prefabs, and a song player with its judge, combo,
 * camera, beat-light, tunnel and weather parts. The factory and player each hold the other. Most
 * helpers reach the player through a songPlayer field, so the player is created before any of
 * those fields are set.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UIA: the factory is made before the player, so that its pause keys are read first. The red factory is
        // left out (the player forces it unused); the beat light waits, disabled, for the player's StartPlay.
        static void UIA_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            // The camera's effects are fetched here only so the player can be handed them further
            // down.
            var glow = camera.With<GlowEffect>();
            var curves = camera.With<ColorCorrectionCurves>();

            var factory = Build.Fill(Build.Add<UIA_NoteFactory>("noteFactory"), "longNoteDetailPrefabs", 2);
            // The two details named with count 2 in the Fill call are each passed to
            // Engine.MakePrefab.
            foreach (var detail in factory.longNoteDetailPrefabs) Engine.MakePrefab(detail);
            factory.beatLinePrefab = Build.Prefab<UIA_BeatLineScript>("beatLine").gameObject;
            factory.notePrefab = Build.Prefab<UIA_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<UIA_LongNoteScript>("longNote", "transforms", 9);
            longNote.longNoteEffectScript = Build.Add<UIA_LongNoteEffectScript>("longNoteEffect", longNote);
            // The effect keeps its own note's transform in parentTrans, set before the effect's
            // Fill on the next line.
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            Build.Fill(longNote.longNoteEffectScript);
            factory.longNotePrefab = longNote.gameObject;
            factory.longNoteSubPrefab = Build.Prefab<UIA_LongNoteSubScript>("longNoteSub", "transforms", 4).gameObject;

            var player = Build.Add<UIA_SongPlayer>("songPlayer");
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            Build.Fill(player, "pauseButtons", 3);
            // pauseBgImage is read from the player, so this line follows the player's Fill.
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.judgeMessageScript = Build.Fill(Build.Add<UIA_JudgeMessageScript>("judgeMessage"),
                "exSprites", 2, "exactSprites", 2, "greatSprites", 2, "rightSprites", 2, "missSprites", 2);
            player.comboScript = Build.Fill(Build.Add<UIA_ComboScript>("combo"),
                "comboNumberRens", 4, "comboNumberRensInv", 4, "numberSprites", 10);
            player.cameraMoveScript = Build.Add<UIA_CameraMoveScript>("cameraMove");
            player.beatLightScript = Build.Fill(Build.Add<UIA_BeatLightScript>("beatLight"));
            player.beatLightScript.songPlayer = player;
            player.beatLightScript.enabled = false;
            player.tunnelController = Build.Fill(Build.Add<UIA_TunnelController>("tunnel"), "tunnelPrefabs", 2);
            // The two tunnel prefabs get the same treatment as the long-note details: each goes
            // through Engine.MakePrefab.
            foreach (var tunnel in player.tunnelController.tunnelPrefabs) Engine.MakePrefab(tunnel);
            player.tunnelController.songPlayer = player;
            player.tunnelController.thickness = 500f;
            player.weatherController = Build.Add<UIA_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;
            // The judge line is linked back to the player, but the player keeps no field for it.
            Build.Fill(Build.Add<UIA_JudgeLineScript>("judgeLine")).songPlayer = player;
            Build.Fill(Build.Add<UIA_LightShineScript>("lightShine"), "sprites", 2);
            // MetronomePeople is the last call, as in the other scene builders of this class.
            MetronomePeople();
        }
    }
}

/*
 * Builds the UIC playing scene. The note factory has sixteen note-face sprites, a note and a long
 * note, but no beat-line or long-note-sub prefab is set. It then builds the song player, a judge
 * message backed by an assist script, a combo, two curtains under a curtain controller, and an
 * ocean-wave controller with a wave prefab and two animals. Unlike most skins here, the player's
 * own Fill runs late, after its judge, combo and curtain fields are set. The player is handed both
 * the scripts and the game objects of the combo and the curtain controller.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UIC: the factory is made before the player, so that its pause keys are read first. Curtains: [0] noon,
        // [1] night (UIC_CurtainController.GetCurtainId); each curtain's bgRenderer shows which is down. The scene's
        // curtain forwardTime and animal timeLength are not in the code: 0 (falls on the chart's time) and 4 s.
        static void UIC_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var glow = camera.With<GlowEffect>();
            var curves = camera.With<ColorCorrectionCurves>();

            var factory = Build.Fill(Build.Add<UIC_NoteFactory>("noteFactory"), "noteFaceSprites", 16);
            factory.notePrefab = Build.Prefab<UIC_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<UIC_LongNoteScript>("longNote");
            longNote.longNoteEffectScript = Build.Add<UIC_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            // Fill returns the effect script, so its object is switched off in the same statement.
            Build.Fill(longNote.longNoteEffectScript).gameObject.SetActive(false);
            factory.longNotePrefab = longNote.gameObject;

            var player = Build.Add<UIC_SongPlayer>("songPlayer");
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            // The assist is built before the judge message so it can be attached to it right
            // after.
            var assist = Build.Fill(Build.Add<UIC_JudgeMessageAssistScript>("judgeMessageAssist"), "leftAssists", 3,
                "rightAssists", 3, "exAssists", 4, "exactAssists", 4, "greatAssists", 4);
            player.judgeMessageScript = Build.Fill(Build.Add<UIC_JudgeMessageScript>("judgeMessage"),
                "exSprites", 4, "exactSprites", 4, "greatSprites", 4, "rightSprites", 4, "missSprites", 4);
            player.judgeMessageScript.judgeMessageAssist = assist;
            player.comboScript = Build.Fill(Build.Add<UIC_ComboScript>("combo"), "comboNumberRens", 4, "numberSprites", 10);
            player.combo = player.comboScript.gameObject;

            player.curtainController = Build.Add<UIC_CurtainController>("curtain");
            player.curtainController.songPlayer = player;
            player.curtainController.curtains = new UIC_CurtainScript[2];
            for (int i = 0; i < 2; i++)
            {
                var curtain = Build.Add<UIC_CurtainScript>("curtains[" + i + "]", player.curtainController);
                curtain.songPlayer = player;
                // Each curtain has exactly one of noon and night true: curtains[0] gets noon and
                // curtains[1] gets night.
                curtain.noon = i == 0;
                curtain.night = i == 1;
                // The next line sets bgRenderer's sprite, so it comes after the curtain's Fill.
                Build.Fill(curtain, "middleLayerRenders", 6, "beatRenders", 4, "beatSprites", 2);
                // Sprite names follow the same index: noonBg for 0, nightBg for 1.
                curtain.bgRenderer.sprite = new Sprite(i == 0 ? "noonBg" : "nightBg");
                player.curtainController.curtains[i] = curtain;
            }
            player.curtain = player.curtainController.gameObject;

            // This is where the player's Fill runs in UIC, after its combo and curtain links are
            // in place.
            Build.Fill(player, "pauseButtons", 3);
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            player.weatherController = Build.Add<UIC_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;

            var ocean = Build.Add<UIC_OceanWaveController>("oceanWave");
            ocean.songPlayer = player;
            // The wave prefab has two wave renderers.
            ocean.oceanWavePrefab = Build.Prefab<UIC_OceanWaveScript>("wave", "waveRenders", 2).gameObject;
            ocean.animals = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                var animal = Build.Prefab<UIC_OceanWaveAnimalScript>("animals[" + i + "]", "animalRenderers", 2);
                // Only the first of each animal's two renderers gets a sprite here, named after
                // the animal's index.
                animal.animalRenderers[0].sprite = new Sprite("animals[" + i + "]");
                animal.timeLength = 4f;
                ocean.animals[i] = animal.gameObject;
            }
            // The ocean is filled after its wave and animal prefabs are set.
            Build.Fill(ocean);
            MetronomePeople();
        }
    }
}

/*
 * Builds the UIB playing scene: a camera with glow, bloom, colour curves and a colour-reversing
 * effect, and a note factory whose long note is put together from head and end animators and an
 * effect. It then makes the song player with its judge and combo parts, a weather controller with
 * seven seasons, and decor that moves. Once filled, the player lends its own parts to others: its
 * ReverseMat goes to the camera effect, and its beat-light and song-picture renderers go to the
 * weather controller and the entry script. Each decor controller gets the player through
 * songPlayer before its Fill.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UIB: the factory is made before the player, so that its pause keys are read first. The clouds exist before
        // the player's Awake, which hides them for the UIB_cloudSetting.
        static void UIB_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var glow = camera.With<GlowEffect>();
            var bloom = camera.With<FastBloom>();
            var curves = camera.With<ColorCorrectionCurves>();
            var reverse = camera.With<ReverseScreenColor>();

            var factory = Build.Fill(Build.Add<UIB_NoteFactory>("noteFactory"));
            factory.beatLinePrefab = Build.Prefab<UIB_BeatLineScript>("beatLine").gameObject;
            factory.notePrefab = Build.Prefab<UIB_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<UIB_LongNoteScript>("longNote");
            longNote.headAnimator = Build.Add<Animator>("head", longNote);
            // Each animator's object also carries the renderer the long note uses to draw that
            // end.
            longNote.longNoteHeadRenderer = longNote.headAnimator.With<SpriteRenderer>();
            longNote.endAnimator = Build.Add<Animator>("end", longNote);
            longNote.longNoteEndRenderer = longNote.endAnimator.With<SpriteRenderer>();
            longNote.longNoteEffectScript = Build.Add<UIB_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            // The effect object is switched off in the prefab before its two sprite arrays are
            // filled.
            longNote.longNoteEffectScript.gameObject.SetActive(false);
            Build.Fill(longNote.longNoteEffectScript, "longNoteEffectSprites", 4, "longNoteEffectLightSprites", 4);
            // The long note itself is filled only after its head, end and effect fields are set.
            Build.Fill(longNote);
            factory.longNotePrefab = longNote.gameObject;
            factory.longNoteSubPrefab = Build.Prefab<UIB_LongNoteSubScript>("longNoteSub").gameObject;

            var player = Build.Add<UIB_SongPlayer>("songPlayer");
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            Build.Fill(player, "pauseButtons", 3);
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            // The camera's reverse effect takes the player's material, so it is read after the
            // player's Fill.
            reverse.ReverseMat = player.ReverseMat;
            player.judgeMessageScript = Build.Fill(Build.Add<UIB_JudgeMessageScript>("judgeMessage"),
                "exSprites", 10, "exactSprites", 10, "greatSprites", 10, "rightSprites", 10, "missSprites", 10);
            player.comboScript = Build.Fill(Build.Add<UIB_ComboScript>("combo"), "comboNumberRens", 4, "numberSprites", 10);

            // The seasons: noon, dawn, night, star, thriller, aurora, yozora; the scene opens at night (index 2).
            var weather = Build.Add<UIB_WeatherController>("weatherController");
            weather.songPlayer = player;
            // This is the player's own beatLightRenderer object. The sprite set through this
            // weather field further down therefore also shows on the player's beat light.
            weather.beatLightSpriteRenderer = player.beatLightRenderer;
            weather.fastBloomScript = bloom;
            // Each of the four stores has seven entries, one per season named above.
            Build.Fill(weather, "bgStore", 7, "touchAreaSpriteStore", 7, "beatLightASeasonSpriteStore", 7, "beatLightBSeasonSpriteStore", 7);
            // Index 2 has to stay below the store length of 7. To change the opening season,
            // change all four indices together.
            weather.bgSpriteRenderer.sprite = weather.bgStore[2];
            weather.touchAreaSpriteRenderer.sprite = weather.touchAreaSpriteStore[2];
            // The chained assignment gives the same A-season sprite to both beat-light renderers.
            weather.beatLightSpriteRenderer.sprite = weather.beatLightUIBSpriteRenderer.sprite = weather.beatLightASeasonSpriteStore[2];
            weather.beatLightInvSpriteRenderer.sprite = weather.beatLightBSeasonSpriteStore[2];
            player.weatherController = weather;

            // Decor: clouds, tunnel and planks fly down at the notes' speed; the entry fades the song's picture out.
            var clouds = Build.Add<UIB_CloudController>("cloudController");
            clouds.songPlayer = player;
            clouds.cloudPrefabs = new GameObject[2];
            // Builds two cloud prefabs, cloud0 and cloud1, each a sprite renderer with its own
            // sprite.
            for (int i = 0; i < clouds.cloudPrefabs.Length; i++)
            {
                var cloud = Build.Prefab<SpriteRenderer>("cloud" + i);
                cloud.sprite = new Sprite("cloudPrefabs[" + i + "]");
                clouds.cloudPrefabs[i] = cloud.gameObject;
            }
            // These motion values are set before the clouds' Fill. The speed vector points down
            // the y axis only.
            clouds.startPosition = new Vector3(0, 10000, 300);
            clouds.widthHalf = 1500;
            clouds.speedDirection = new Vector3(0, -10000000, 0);
            clouds.thickness = 3000;
            clouds.overLine = -200;
            clouds.scale = 1;
            Build.Fill(clouds);
            var tunnel = Build.Add<UIB_TunnelController>("tunnelController");
            tunnel.songPlayer = player;
            // A one-element array, so the tunnel has a single prefab.
            tunnel.tunnelPrefabs = new[] { Build.Prefab<SpriteRenderer>("tunnel").gameObject };
            Build.Fill(tunnel);
            var plank = Build.Add<UIB_PlankController>("plankController");
            plank.songPlayer = player;
            plank.plankMakings = Build.Prefab<SpriteRenderer>("plank").gameObject;
            plank.thickness = 3000;
            // minThickness is set below thickness here: 1000 against 3000.
            plank.minThickness = 1000;
            Build.Fill(plank);
            var enter = Build.Add<UIB_EnterScript>("enter");
            enter.songPlayer = player;
            // The entry script shares the player's song-picture renderer instead of getting its
            // own.
            enter.selectedSongBgRenderer = player.selectedSongBgRenderer;
            Build.Fill(enter);
            MetronomePeople();
        }
    }
}

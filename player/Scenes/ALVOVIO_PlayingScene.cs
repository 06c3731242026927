/*
 * Builds the ALVOVIO play scene in a fixed order: a camera with glow, colour-curve and
 * reverse-colour effects, then the note factory with its beat line, note and long-note prefabs,
 * then the song player. The player and the factory are linked both ways, and the player is linked
 * to the camera effects. The player then gets its judge message, combo, roll and weather scripts,
 * the two fever figures, the star and pencil scripts, and the shared metronome figure. Private
 * fields that a scene file would set are written through SerializedField.
 */
using System.Reflection;
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // ALVOVIO: the factory is made before the player, so that its pause keys are read first. The entry's blinds
        // (enterSongBgImages: mask, picture) show the song's picture, a placeholder when no song is carried in.
        static void ALVOVIO_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var glow = camera.With<GlowEffect>();
            var curves = camera.With<ColorCorrectionCurves>();
            var reverse = camera.With<ReverseScreenColor>();

            // Each name and count after the component gives an array field and its length; the
            // factory gets 4 note face sprites and 2 long-note loop sprites.
            var factory = Build.Fill(Build.Add<ALVOVIO_NoteFactory>("noteFactory"), "noteFaceSprites", 4, "longNoteLoopSprites", 2);
            var beatLine = Build.Prefab<ALVOVIO_BeatLineScript>("beatLine");
            beatLine.beatLineRenderer.sprite = new Sprite("beatLine");
            factory.beatLinePrefab = beatLine.gameObject;
            factory.notePrefab = Build.Prefab<ALVOVIO_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<ALVOVIO_LongNoteScript>("longNote");
            // The effect is added as a child of the long note and pointed back at its transform,
            // then starts inactive.
            longNote.longNoteEffectScript = Build.Add<ALVOVIO_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            Build.Fill(longNote.longNoteEffectScript, "effectSprites", 4).gameObject.SetActive(false);
            factory.longNotePrefab = longNote.gameObject;
            factory.longNoteSubPrefab = Build.Prefab<ALVOVIO_LongNoteSubScript>("longNoteSub").gameObject;

            // enterSongBgImages is given 2 entries here, which the mask at [0] and the song
            // picture at [1] below rely on.
            var player = Build.Fill(Build.Add<ALVOVIO_SongPlayer>("songPlayer"), "pauseButtons", 3, "enterSongBgImages", 2);
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            // The reverse-colour screen effect is handed the player's ReverseMat.
            reverse.ReverseMat = player.ReverseMat;
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            player.enterSongBgImages[0].sprite = new Sprite("enterSongBgMask");
            player.enterSongBgImages[0].rectTransform.sizeDelta = new Vector2(960f, 100f);
            player.enterSongBgImages[1].sprite = new Sprite("songBg");
            player.judgeMessageScript = Build.Fill(Build.Add<ALVOVIO_JudgeMessageScript>("judgeMessage"),
                "exSprites", 2, "exactSprites", 2, "greatSprites", 2, "rightSprites", 2, "missSprites", 2);
            player.comboScript = Build.Fill(Build.Add<ALVOVIO_ComboScript>("combo"), "comboNumberRens", 4, "numberSprites", 10);
            player.toiletRollScript = Build.Fill(Build.Add<ALVOVIO_ToiletRollScript>("toiletRoll"), "toiletRollSprites", 2);
            player.toiletRollScript.songPlayer = player;
            player.toiletRollScript.toiletRollLineRenderer.sprite = new Sprite("toiletRollLine");
            player.weatherController = Build.Add<ALVOVIO_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;

            // the fever: a baby nodding on the left, an animal changing faces on the right, stars moved every beat
            foreach (bool animal in new[] { false, true })
            {
                var baby = Build.Add<ALVOVIO_BeatBabyScript>(animal ? "beatAnimal" : "beatBaby");
                baby.songPlayer = player;
                SerializedField(baby, "isAnimal").SetValue(baby, animal);
                SerializedField(baby, "isLeft").SetValue(baby, !animal);
                Build.Fill(baby, "faceSprites", 4);
                var face = (SpriteRenderer)SerializedField(baby, "faceRenderer").GetValue(baby);
                // The face renderer starts on the first face sprite, so the screen lists the
                // figure before any beat changes it.
                face.sprite = ((Sprite[])SerializedField(baby, "faceSprites").GetValue(baby))[0];
            }
            var stars = Build.Fill(Build.Add<ALVOVIO_BeatStarScript>("beatStar"), "starTrans", 3);
            // songPlayer is private on the star script, unlike on the baby script, so it is set
            // through reflection.
            SerializedField(stars, "songPlayer").SetValue(stars, player);
            stars.changeRange = new Vector3(10f, 10f, 0);
            var pencils = Build.Add<ALVOVIO_PencilController>("pencilController");
            pencils.songPlayer = player;
            pencils.beatPeoples = new[] { Build.Fill(Build.Add<ALVOVIO_PencilScript>("beatPeoples[0]", pencils)), Build.Fill(Build.Add<ALVOVIO_PencilScript>("beatPeoples[1]", pencils)) };
            MetronomePeople();
        }

        /// <summary>A field that the scene file sets and the script keeps private ([SerializeField]).</summary>
        static FieldInfo SerializedField(object c, string name)
        {
            // Only fields declared on the object's own runtime type are searched; a wrong name
            // returns null, and the SetValue or GetValue call that follows then throws.
            return c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }
    }
}

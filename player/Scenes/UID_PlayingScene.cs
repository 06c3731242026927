/*
 * Builds the UID playing scene. It makes camera effects, and a note factory with long and short
 * long-note detail prefabs and four note faces. Next come a long note with its effect and a
 * long-note sub that is built by hand rather than through Build.Prefab. The player gets the
 * camera's transform, the effects, the factory, and its judge, combo and weather parts. A loop
 * over sides -1 and 1 then makes two mountain controllers that differ only in name and x position.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UID: the factory is made before the player, so that its pause keys are read first. A long-note sub's loop
        // sits under its own object, which the sub hides when its part is over. Two mountain ranges (left, right)
        // move down at the notes' speed (speedDirection × SpeedL), a new mountain every `thickness` of distance.
        static void UID_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var glow = camera.With<GlowEffect>();
            var curves = camera.With<ColorCorrectionCurves>();

            var factory = Build.Fill(Build.Add<UID_NoteFactory>("noteFactory"),
                "longNoteDetailLongPrefabs", 2, "longNoteDetailShortPrefabs", 2, "noteFaceSprites", 4);
            foreach (var detail in factory.longNoteDetailLongPrefabs) Engine.MakePrefab(detail);
            // Both detail arrays, two prefabs each, go through Engine.MakePrefab.
            foreach (var detail in factory.longNoteDetailShortPrefabs) Engine.MakePrefab(detail);
            factory.notePrefab = Build.Prefab<UID_NoteScript>("note").gameObject;
            var longNote = Build.Prefab<UID_LongNoteScript>("longNote");
            longNote.longNoteEffectScript = Build.Add<UID_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            Build.Fill(longNote.longNoteEffectScript).gameObject.SetActive(false);
            factory.longNotePrefab = longNote.gameObject;
            // The sub's root object is made a prefab first, and the script is added to the object
            // MakePrefab returns.
            var sub = Engine.MakePrefab(new GameObject("longNoteSub")).AddComponent<UID_LongNoteSubScript>();
            sub.longNoteLoopTrans = new GameObject("longNoteLoopTrans").transform;
            // Builds the chain: longNoteLoopTrans goes under loop, and loop goes under the sub's
            // transform. The sub's Fill waits until this tree exists.
            sub.longNoteLoopTrans.parent = new GameObject("loop").transform;
            sub.longNoteLoopTrans.parent.parent = sub.transform;
            // Fill returns the sub, so its game object becomes the factory's sub prefab.
            factory.longNoteSubPrefab = Build.Fill(sub).gameObject;

            var player = Build.Add<UID_SongPlayer>("songPlayer");
            // The player's cameraGameObject field gets a Transform, the camera's.
            player.cameraGameObject = camera.transform;
            player.glowEffect = glow;
            player.colorCorrectionCurves = curves;
            Build.Fill(player, "pauseButtons", 3);
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            player.judgeLineLightRenderer.sprite = new Sprite("judgeLineLight");
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.judgeMessageScript = Build.Fill(Build.Add<UID_JudgeMessageScript>("judgeMessage"),
                "exSprites", 10, "exactSprites", 10, "greatSprites", 10, "rightSprites", 10, "missSprites", 10);
            player.comboScript = Build.Fill(Build.Add<UID_ComboScript>("combo"), "comboNumberRens", 4, "numberSprites", 10);
            player.weatherController = Build.Add<UID_WeatherController>("weatherController");
            player.weatherController.songPlayer = player;

            foreach (var side in new[] { -1, 1 })
            {
                // For side -1 the controller is named mountainsLeft and starts at x -900. For side
                // 1 it is mountainsRight at x 900.
                var mountains = Build.Fill(Build.Add<UID_MountainController>(side < 0 ? "mountainsLeft" : "mountainsRight"), "mountainPrefabs", 2);
                foreach (var mountain in mountains.mountainPrefabs)
                    Engine.MakePrefab(mountain).AddComponent<SpriteRenderer>().sprite = new Sprite(mountain.name);
                mountains.songPlayer = player;
                mountains.prepareByIdCount = 2;
                mountains.scale = 1f;
                // Only x depends on side; y 6000 and z 500 are the same for both ranges.
                mountains.startPosition = new Vector3(side * 900f, 6000f, 500f);
                mountains.widthHalf = 200f;
                mountains.speedDirection = new Vector3(0f, -10000000f, 0f);
                mountains.overLine = -500;
                // Unlike the UIB clouds, these motion fields are set after the controller's Fill.
                mountains.thickness = 3000;
            }
            MetronomePeople();
        }
    }
}

/*
 * Builds the UI0 play scene: a camera with colour curves, an event system, and the note factory
 * with its note, long-note and panel-effect prefabs in a plain and a 4T form. The song player is
 * linked to the factory both ways and to the curves, then gets its judge message, combo, panel
 * effect, beat light and button effect scripts and the shared metronome figure.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // UI0 (the charter's test skin; no scene name in the code, this is the one a song list entry would give):
        // the factory is made before the player, so that its pause keys are read first.
        static void UI0_PlayingScene()
        {
            var camera = Build.Fill(Build.Add<Camera>("Main Camera"));
            var curves = camera.With<ColorCorrectionCurves>();
            Build.Add<EventSystem>("EventSystem");

            var factory = Build.Add<UI0_NoteFactory>("noteFactory");
            factory.notePrefab = Build.Prefab<UI0_NoteScript>("note").gameObject;
            factory.note4TPrefab = Build.Prefab<UI0_NoteScript>("note4T").gameObject;
            factory.longNotePrefab = UI0_LongNotePrefab("longNote");
            factory.longNote4TPrefab = UI0_LongNotePrefab("longNote4T");
            // The long-note sub prefabs are bare objects with no script.
            factory.longNoteSubPrefab = Engine.MakePrefab(new GameObject("longNoteSub"));
            factory.longNoteSub4TPrefab = Engine.MakePrefab(new GameObject("longNoteSub4T"));
            factory.panelEffectPrefab = Build.Prefab<Animator>("panelEffect").gameObject;
            // Each of the three note sprite arrays holds 8 sprites.
            Build.Fill(factory, "noteSprites", 8, "longNoteHeadSprites", 8, "longNoteLoopSprites", 8);

            var player = Build.Fill(Build.Add<UI0_SongPlayer>("songPlayer"), "pauseButtons", 3);
            player.pauseBgImage.sprite = new Sprite("pauseBgImage");
            factory.songPlayer = player;
            player.noteFactory = factory;
            player.colorCorrectionCurves = curves;
            player.judgeMessageScript = Build.Fill(Build.Add<UI0_JudgeMessageScript>("judgeMessage"), "exactSprites", 10,
                "greatSprites", 10, "rightSprites", 10, "missSprites", 10, "judgeScoreSprites", 12, "judgeScoreGradeSprites", 5);
            player.comboScript = Build.Fill(Build.Add<UI0_ComboScript>("combo"), "comboNumberRens", 4, "comboNumberRensInv", 4, "numberSprites", 10);
            player.paneleffectScript = Build.Add<UI0_PanelEffectScript>("panelEffect");
            player.paneleffectScript.songPlayer = player;
            player.beatLightScript = Build.Fill(Build.Add<UI0_BeatLightScript>("beatLight"), "beatLightSprites", 8);
            player.beatLightScript.songPlayer = player;
            var buttonEffect = Build.Fill(Build.Add<UI0_ButtonEffectScript>("buttonEffect"), "buttonSignByTrack", 9, "buttonSignInvByTrack", 9,
                "buttonSignSprites", 12, "buttonEffects", 8, "buttonEffectScales", 8, "buttonEffectContents", 8, "trackIntervalLines", 8);
            foreach (int track in new[] { 0, 1, 8 }) buttonEffect.buttonSignByTrack[track] = buttonEffect.buttonSignInvByTrack[track] = null; // six buttons: tracks 2-7
            MetronomePeople();
        }

        /// <summary>
        /// Makes one long-note prefab with its effect as a child, pointed back at the note's
        /// transform; it is called once for the plain long note and once for the 4T one.
        /// </summary>
        static GameObject UI0_LongNotePrefab(string name)
        {
            var longNote = Build.Prefab<UI0_LongNoteScript>(name);
            longNote.longNoteEffectScript = Build.Add<UI0_LongNoteEffectScript>("longNoteEffect", longNote);
            longNote.longNoteEffectScript.parentTrans = longNote.transform;
            // The effect gets 8 sprites here.
            Build.Fill(longNote.longNoteEffectScript, "effectSprites", 8);
            return longNote.gameObject;
        }
    }
}

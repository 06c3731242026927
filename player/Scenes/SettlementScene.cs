/*
 * Builds the result screen: a camera with bloom and colour curves handed to the light controller,
 * then the settlement controller with its digit, grade and mode sprite arrays, linked to that
 * light controller.
 */
using UnityEngine;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // The result of a play: digits, rank grade, new-record badge, hard/easy mark, the song's background.
        static void SettlementScene()
        {
            var camera = Build.Add<Camera>("Main Camera");
            var light = Build.Add<SettlementLightController>("settlementLightController");
            // The light controller keeps both camera effects, so the camera is made first.
            light.crameBloom = camera.With<FastBloom>();
            light.colorCorrectionCurves = camera.With<ColorCorrectionCurves>();
            Build.Fill(light);

            var settlement = Build.Fill(Build.Add<SettlementController>("SettlementController"),
                "syncRenderers", 5, "syncInvRenderers", 5, "comboRenderers", 6, "comboInvRenderers", 6,
                "exRenderers", 5, "exactRenderers", 5, "greatRenderers", 5, "rightRenderers", 5, "missRenderers", 5,
                "numberSprites", 10, "rankGradeSprites", 5, "easyHardModeSprites", 4,
                "dyeRenderers", 1, "toBackDimRenderers", 1, "uImages", 1);
            settlement.settlementLightController = light;
            settlement.lightExRenderer.sprite = new Sprite("lightEx");
            settlement.newRecordRenderer.sprite = new Sprite("newRecord");
            // The new-record badge starts hidden, its sprite already set.
            settlement.newRecordRenderer.gameObject.SetActive(false);
        }
    }
}

/*
 * Builds song select around the SelectSongController: a camera, an event system shared by the
 * controller and both settings panels, the buttons with their breathing highlight, the preview
 * sounds, the drag and gesture scripts, the IN mode hint and light, and the pre-play speed panel.
 * The tile prefab that the controller clones is regrouped so its parts sit under a songInfo node.
 * The speed panel holds the advanced settings panel, whose little settings are made from a table
 * of name, panel index and option count. Under does the reparenting that the tile and the panels
 * need.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Musync.Player
{
    public static partial class Scenes
    {
        // Song select: the tiles are clones of the SongInfoPackage prefab; the speed panel's canvas holds the
        // advanced settings, whose theme panel holds the 17 little settings.
        static void SelectSongScene()
        {
            // The camera's transform is handed to the song-moving script below.
            var camera = Build.Add<Camera>("Main Camera");
            // One event system serves the controller, the speed panel and the advanced settings.
            var eventSystem = Build.Add<EventSystem>("EventSystem");

            var controller = Build.Add<SelectSongController>("SelectSongController");
            controller.eventSystem = eventSystem;
            controller.SongInfoPackagePrefab = SongInfoPackagePrefab().gameObject;
            Build.Fill(controller, "selectSongButtons", 11);
            // The order of these names is the button index: button 7 gets button_hard2 and button
            // 8 gets button_easy2, the two images the breathing light uses below.
            string[] buttons = { "hard", "easy", "left", "right", "shop", "accountExit", "shopNewTip", "hard2", "easy2", "leftJump", "rightJump" };
            for (int i = 0; i < buttons.Length; i++) controller.selectSongButtons[i].image.sprite = new Sprite("button_" + buttons[i]);
            controller.difficultButtonBreatheScript = Build.Add<UIImageBreatheLightScript>("difficultButtonBreathe", controller);
            controller.difficultButtonBreatheScript.images = new[] { controller.selectSongButtons[7].image, controller.selectSongButtons[8].image };

            controller.songPreviewScript = Build.Fill(Build.Add<SoundEffectScript>("songPreview"));
            // The preview and the effect sounds use separate cue sheets.
            controller.songPreviewScript.previewAudioSourceCri.cueSheet = "songPreview";
            controller.songPreviewScript.effectAudioSourceCri.cueSheet = "selectSceneSoundEffect";

            var move = Build.Add<MoveSongScript>("moveSong");
            move.selectSongController = controller;
            move.cameraTrans = camera.transform;
            var gestures = Build.Add<FingerGestures>("gestures");
            gestures.target = move.gameObject;
            // The gestures point at the moving script's object and the moving script keeps the
            // gestures' object, so each can find the other.
            move.gesturesObject = gestures.gameObject;
            controller.moveSongScript = move;

            var inMode = Build.Add<INModeScript>("inMode");
            inMode.selectSongController = controller;
            inMode.inModeHint = Build.Add<SpriteRenderer>("inModeHint", inMode).gameObject;
            inMode.inModeHint.GetComponent<SpriteRenderer>().sprite = new Sprite("inModeHint");
            // The IN mode hint starts hidden.
            inMode.inModeHint.SetActive(false);
            var light = Build.Add<INModeLightScript>("inModeLight", inMode);
            light.clouds = new GameObject[4];
            // Four clouds, each its own child object of the light carrying the cloud sprite.
            for (int i = 0; i < 4; i++)
            {
                var cloud = Build.Add<SpriteRenderer>("clouds[" + i + "]", light);
                cloud.sprite = new Sprite("inModeCloud");
                light.clouds[i] = cloud.gameObject;
            }
            Build.Fill(light, "inAudios", 2);
            // The whole IN mode light, clouds included, starts inactive.
            light.gameObject.SetActive(false);
            inMode.inModeLightScript = light;
            controller.inModeScript = inMode;

            // The speed panel is built last, after the controller has all its other parts.
            controller.selectSpeedScript = SelectSpeedPanel(controller, eventSystem);
        }

        // A tile: the root carries the song into the play scene with its bg only; the rest hangs under songInfo,
        // which CleanToPlay destroys. Texts sit under their canvases, the best record under its object.
        static SongInfoPackageScript SongInfoPackagePrefab()
        {
            // The name and count pairs give the tile's array fields; bgFrameRenderers has 5
            // entries and the sprites below fill only [2] to [4].
            var p = Build.Prefab<SongInfoPackageScript>("SongInfoPackage", "bgFrameRenderers", 5, "composersInfoTexts", 4,
                "songNameFonts", 7, "infoHardSprites", 2, "synNumbers", 5, "numberSprites", 10, "rankSprites", 5,
                "frameSprites", 1, "unlockThemeTexts", 2, "unlockForeverFriendTexts", 1);
            var songInfo = new GameObject("songInfo").transform;
            // songInfo is attached to the root only after this loop, so it is not among the
            // children moved under itself.
            foreach (Transform child in p.transform) child.parent = songInfo;
            songInfo.parent = p.transform;
            string[] bgFrames = { null, null, "frameBg", "needDownload", "needDownloadFrame" };
            // Entries 0 and 1 keep no sprite, which is why the loop starts at 2.
            for (int i = 2; i < bgFrames.Length; i++) p.bgFrameRenderers[i].sprite = new Sprite(bgFrames[i]);
            p.newSongTagRenderer.sprite = new Sprite("newSongTag");
            Under(songInfo, p.newSongTagRenderer);  // after the bg, so the screen lists it with its tile
            p.bestRecordBg.sprite = new Sprite("bestRecordBg");
            // The info panel's hard sprite and composer texts go under their canvas.
            Under(p.infoPanelCanvas, p.infoHardSpriteRenderer);
            Under(p.infoPanelCanvas, p.composersInfoTexts);
            Under(p.unlockThemeCanvas, p.unlockThemeTexts);
            Under(p.unlockForeverFriendCanvas, p.unlockForeverFriendTexts);
            // The best record's background, rank and digits hang under its object, so they show
            // and hide together.
            Under(p.bestRecordGameObject, p.bestRecordBg, p.rankRenderer);
            Under(p.bestRecordGameObject, p.synNumbers);
            return p;
        }

        static void Under(Object parent, params Component[] children)
        {
            // The parent may be a GameObject or a Component; any other Object fails the cast.
            var t = parent is GameObject go ? go.transform : ((Component)parent).transform;
            foreach (var c in children) c.transform.parent = t;
        }

        // The pre-play panel: everything on its canvas; each help's texts under its label, shown on demand.
        static SelectSpeedScript SelectSpeedPanel(SelectSongController controller, EventSystem eventSystem)
        {
            var speed = Build.Add<SelectSpeedScript>("selectSpeed");
            speed.eventSystemUI = eventSystem;
            Build.Fill(speed, "images", 35, "buttons", 4, "soundHelpSprites", 4, "numberSprites", 10, "helpLables", 6,
                "helpTitleTexts", 8, "helperHelpTexts", 11, "speedHelpTexts", 4, "displayHelpTexts", 4, "judgeHelpTexts", 4);
            foreach (Transform child in speed.transform)
                if (child != speed.selectSpeedCanvas.transform && child != speed.nextIssusCanvas.transform) child.parent = speed.selectSpeedCanvas.transform;
            Under(speed.helpLables[0], speed.helperHelpTexts);
            Under(speed.helpLables[1], speed.speedHelpTexts);
            Under(speed.helpLables[2], speed.displayHelpTexts);
            // Labels 0 to 3 each get their help texts; labels 4 and 5 get none.
            Under(speed.helpLables[3], speed.judgeHelpTexts);
            // Hiding the labels also takes their texts out of the screen listing, which only walks
            // objects active in the hierarchy.
            foreach (var label in speed.helpLables) label.SetActive(false);
            // The unlock-theme image is index 33 of the 35.
            speed.images[33].sprite = new Sprite("unlockTheme");
            speed.advSettingScript = AdvSetting(controller, speed.selectSpeedCanvas, eventSystem);
            return speed;
        }

        static AdvSettingScript AdvSetting(SelectSongController controller, Canvas canvas, EventSystem eventSystem)
        {
            var adv = Build.Add<AdvSettingScript>("advSetting", canvas);
            adv.selectSongController = controller;
            adv.eventSystemUI = eventSystem;
            // panels has 16 entries, which the table below indexes up to 15.
            Build.Fill(adv, "panels", 16, "buttons", 8, "images", 14, "numberSprites", 10, "vibrationModeSprites", 2);
            // the signs before the digits of display [0..5] and judge [6..10] (a bar on the minus makes the plus)
            adv.images[0].sprite = adv.images[6].sprite = new Sprite("minus");
            adv.images[5].sprite = adv.images[10].sprite = new Sprite("plusBar");
            // The vibration image starts on the first mode sprite.
            adv.images[11].sprite = adv.vibrationModeSprites[0];
            // the theme panel [2] and its lock [1] open together in a holder; the scenes' panels [4..15] inside [2]
            var holder = new GameObject("sceneSetting").transform;
            holder.parent = adv.transform;
            adv.panels[1].parent = holder;
            // The lock panel is given an Image of its own carrying the lock sprite.
            adv.panels[1].gameObject.AddComponent<Image>().sprite = new Sprite("sceneSettingLock");
            adv.panels[2].parent = holder;
            // Panels 4 to 15 go inside the theme panel, so hiding the holder hides all of them;
            // panels 0 and 3 stay where Fill put them.
            for (int i = 4; i < 16; i++) adv.panels[i].parent = adv.panels[2];
            // The holder starts inactive, so the theme panel, its lock and the scene panels are
            // hidden until it is turned on.
            holder.gameObject.SetActive(false);

            // Twelve entries, matching ChooseSceneSetting's option count of 12: "NoUse" at 0, the
            // play scenes, and "Random" at 11.
            string[] scenes = { "NoUse", "UIA_PlayingScene", "UIB_PlayingScene", "UIC_PlayingScene", "UID_PlayingScene", "UIE_PlayingScene",
                "ALVOVIO_PlayingScene", "UIG_PlayingScene", "UIH_PlayingScene", "UII_PlayingScene", "UIJ_PlayingScene", "Random" };
            // name, panel (scene index + 4), option count. [0] chooses the scene (the play scenes read the first saved
            // value as "song default"); [15] is the random flag, shown in Random's panel: AdvSettingScript fixes only
            // that index. Each of the 15 keys the play scenes read has its setting, so UIJ's colour comes after it.
            var settings = new[]
            {
                ("ChooseSceneSetting", 2, 12), ("UIA_tunnelSetting", 5, 2), ("UIA_cameraSetting", 5, 2), ("UIB_weatherSetting", 6, 5),
                ("UIB_cloudSetting", 6, 2), ("UIC_curtainSetting", 7, 2), ("UIC_animalSetting", 7, 2), ("UID_mountainSetting", 8, 2),
                ("UIE_moveSetting", 9, 2), ("UIE_kitchenSetting", 9, 2), ("UIH_cameraSetting", 12, 2), ("UIH_pvSetting", 12, 3),
                ("UII_filterRbgSetting", 13, 5), ("UII_pvSetting", 13, 2), ("UIJ_CallBangState", 14, 8), ("RandomSceneSetting", 15, 2),
                ("UIJ_ColorSetting", 14, 8),
            };
            adv.littleSettings = new SceneLittleSettingScript[settings.Length];
            for (int i = 0; i < settings.Length; i++)
            {
                var (name, panel, count) = settings[i];
                // Each setting becomes a child of the panel its tuple names, e.g.
                // UIB_weatherSetting under panels[6].
                var little = Build.Add<SceneLittleSettingScript>(name, adv.panels[panel]);
                little.settingName = name;
                // The first setting takes the scene names as its details; every other one gets an
                // empty array of its option count.
                little.settingDetails = i == 0 ? scenes : new string[count];
                // The i > 0 test keeps the scene names from being overwritten; UIJ_ColorSetting
                // with count 8 gets "0" to "7".
                for (int j = 0; i > 0 && j < count; j++) little.settingDetails[j] = j.ToString();
                // littleSettings follows the table order, so each index matches its row.
                adv.littleSettings[i] = Build.Fill(little, "buttons", 2, "images", 2, "texts", 2);
            }
            return adv;
        }
    }
}

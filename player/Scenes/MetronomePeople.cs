namespace Musync.Player
{
    public static partial class Scenes
    {
        // The metronome figure of every play scene: it shows only when the figure equipped in the shop
        // (PlayerPrefs MetronomeSquipment) is owned. Each sequence plays its sprites twice over its 8 (or 12) times.
        static void MetronomePeople()
        {
            Build.Fill(Build.Add<MetronomePeopleScript>("metronomePeople"),
                "jiuxianMetronomeSpriteArray_Miss", 4, "jiuxianMetronomeSpriteArray_Normal", 4, "jiuxianMetronomeSpriteArray_High", 6,
                "luotianyiMetronomeSpriteArray_Miss", 4, "luotianyiMetronomeSpriteArray_Normal", 4,
                "luotianyiMetronomeSpriteArray_High0_0", 8, "luotianyiMetronomeSpriteArray_High0_1", 8, "luotianyiMetronomeSpriteArray_High0_2", 8,
                "luotianyiMetronomeSpriteArray_High1_0", 8, "luotianyiMetronomeSpriteArray_High1_1", 8, "luotianyiMetronomeSpriteArray_High1_2", 8,
                "xingchenMetronomeSpriteArray_Miss", 4, "xingchenMetronomeSpriteArray_Normal", 4, "xingchenMetronomeSpriteArray_High", 4);
        }
    }
}

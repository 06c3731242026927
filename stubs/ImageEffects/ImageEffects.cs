// Stand-ins for the camera image effects (legacy GlowEffect; Standard Assets' ColorCorrectionCurves and
// FastBloom): MonoBehaviours that hold their fields; nothing is drawn.
using UnityEngine;

public class GlowEffect : MonoBehaviour
{
    public Color glowTint = Color.white;
}

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : MonoBehaviour
    {
        public float saturation = 1;
    }

    public class FastBloom : MonoBehaviour
    {
        public float intensity = 0.75f;
    }
}

// Nine scripts name these two without their namespace (Unity resolved them so): the same effects, reachable there.
public class ColorCorrectionCurves : UnityStandardAssets.ImageEffects.ColorCorrectionCurves { }
public class FastBloom : UnityStandardAssets.ImageEffects.FastBloom { }

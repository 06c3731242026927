/*
 * Flickers a group of sprites by giving each one a random alpha between minAlpha and maxAlpha
 * every shineInterval seconds, starting on the first frame because shineShift begins at zero.
 */
using UnityEngine;

public class UIA_LightShineScript : MonoBehaviour
{
    public SpriteRenderer[] sprites;
    public float minAlpha;
    public float maxAlpha;
    public float shineInterval;
    private float shineShift;

    void Start()
    {
        
    }

    void Update()
    {
        if (shineShift > 0f)
        {
            shineShift -= Time.deltaTime;
            return;
        }
        shineShift = shineInterval;

        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].color = new Color(1f, 1f, 1f, Random.Range(minAlpha, maxAlpha));
        }
    }
}

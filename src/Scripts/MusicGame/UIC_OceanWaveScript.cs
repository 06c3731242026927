/*
 * Moves one group of wave sprites along the controller's ring. ReStart sets the start angle,
 * mirroring and ratio-based scale, and it must run before Update, because the transform and
 * controller references are only set there. Update advances the angle by speedScale per second,
 * then applies the position, tint and sorting offset the controller derives from it.
 */
using UnityEngine;

public class UIC_OceanWaveScript : MonoBehaviour {

    UIC_OceanWaveController oceanWaveController;
    Transform trans;
    public SpriteRenderer[] waveRenders;
    public SpriteRenderer sprayRender;

    public float radians;
    public int baseSortingOrder = -80;

    // Use this for initialization
    void Start () {

    }

    // Initialization.
    internal void ReStart(bool isLeft, float startRadians, UIC_OceanWaveController oceanWaveController)
    {
        this.oceanWaveController = oceanWaveController;
        radians = startRadians;
        trans = transform;
        // Mirroring uses a negative x scale, and the ratio multipliers below scale every axis
        // while keeping that sign.
        trans.localScale = new Vector3(isLeft ? -1 : 1, 1, 1);
        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
        case CameraAdapter.ScreenRatioType.MIX_189:
            trans.localScale = trans.localScale * 1.09f;
            break;
        case CameraAdapter.ScreenRatioType.IPhoneX_199:
            trans.localScale = trans.localScale * 1.2f;
            break;
        }
    }

    void Update()
    {
        // radians grows without bound; the controller's helpers fold it by half-turns or full
        // turns where needed.
        radians += oceanWaveController.speedScale * Time.deltaTime;

        trans.localPosition = oceanWaveController.GetOceanWavePosition(radians);

        PlayColor(oceanWaveController.GetOceanWaveColor(radians));

        UpdateOrderInLayer(oceanWaveController.GetSortingOrderOffset(radians));
    }

    /// <returns>output color.</returns>
    /// <param name="color">Color.</param>
    Color PlayColor(Color color)
    {
        for (int i = 0; i < waveRenders.Length; i++)
        {
            waveRenders[i].color = color;
        }
        return color;
    }

    /// <param name="sortingOrderOffset">Sorting order offset.</param>
    void UpdateOrderInLayer(int sortingOrderOffset)
    {
        // The spray sorts one above the wave sprites so it draws on top of them.
        sprayRender.sortingOrder = baseSortingOrder + sortingOrderOffset + 1;
        for (int i = 0; i < waveRenders.Length; i++)
        {
            waveRenders[i].sortingOrder = baseSortingOrder + sortingOrderOffset;
        }
    }
}

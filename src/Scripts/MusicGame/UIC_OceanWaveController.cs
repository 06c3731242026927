/*
 * Drives a ring of wave sprites turning around centerOfCircle and scatters pooled sea creatures
 * onto them. Start spaces waveCount waves evenly around the circle, alternately mirrored, and
 * pre-fills the creature pool. Each wave asks this controller every frame for its position, tint
 * and sorting offset from its own angle. Update spawns a creature on a countdown, and creatures
 * come back through RecycleOceanWaveAnimal.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIC_OceanWaveController : MonoBehaviour {

    //Prefab
    public UIC_SongPlayer songPlayer;
    public GameObject oceanWavePrefab;
    public Transform waveStockpile;

    //Settings
    /// <summary>
    /// Contents of sea creatures will appear.
    /// </summary>
    public GameObject[] animals;
    /// <summary>
    /// Whether sea creatures are kept from appearing.
    /// </summary>
    internal bool noAnimals;
    private float distance;
    private bool isLeft = true;

    public int waveCount = 24;
    public float speedScale = 0.5f;
    public Vector3 centerOfCircle = new Vector3(0, -8000, 18500);
    public float r = 30000;

    //Colors
    public Color startColot = new Color(0.04f, 0.28f, 0.47f, 1);
    public Color endColor = new Color(0.45f, 0.89f, 0.98f, 1);

    //List
    List<UIC_OceanWaveScript> oceanWaveList = new List<UIC_OceanWaveScript>();
    List<UIC_OceanWaveAnimalScript> oceanWaveAnimalPrepareList = new List<UIC_OceanWaveAnimalScript>();

    void Start()
    {
        float beginRadians = 0;
        // The increment comes before use, so with waveCount 24 the step is pi/12 and the waves sit
        // at pi/12, 2pi/12 ... up to 2pi.
        float intervalRadians = 2 * Mathf.PI / waveCount;

        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
        case CameraAdapter.ScreenRatioType.MIX_189:
            centerOfCircle = centerOfCircle - new Vector3(0, 220, 0);
            break;
        case CameraAdapter.ScreenRatioType.IPhoneX_199:
            centerOfCircle = centerOfCircle - new Vector3(0, 700, 0);
            break;
        }

        for (int i = 0; i < waveCount; i++)
        {
            beginRadians += intervalRadians;
            UIC_OceanWaveScript oceanWave;
            oceanWaveList.Add(oceanWave = CreatOceanWave());
            
            oceanWave.ReStart(isLeft, beginRadians, this);

            isLeft = !isLeft;
        }

        for (int i = 0; i < animals.Length; i++)
        {
            // Each call instantiates a new copy, and Recycle deactivates it and pushes it into the
            // prepare list. The pool therefore starts with two copies of each prefab; controller
            // must already be set, which CreatOceanWaveAnimal does.
            CreatOceanWaveAnimal(i).Recycle();
            CreatOceanWaveAnimal(i).Recycle();
        }

    }

    void Update()
    {
        // distance counts down in seconds and starts at 0, so the first frame spawns a creature.
        // While noAnimals is set the countdown keeps falling, so a creature appears on the first
        // frame after it is cleared.
        distance -= Time.deltaTime;
        if (!noAnimals && distance < 0)
        {
            AddOceanWaveAnimal();
            distance = songPlayer.BeatTime * 8;
        }

    }

    UIC_OceanWaveScript CreatOceanWave()
    {
        UIC_OceanWaveScript oceanWave = Instantiate(oceanWavePrefab).GetComponent<UIC_OceanWaveScript>();
        oceanWave.transform.parent = waveStockpile;
        oceanWave.transform.localRotation = Quaternion.Euler(Vector3.zero);      
        return oceanWave;
    }

    public Vector3 GetOceanWavePosition(float radians)
    {
        float x = 0;
        // The circle lies in the y-z plane with depth halved, making an ellipse: r tall and r/2
        // deep. At 0 radians the wave is at centerOfCircle + (0, 0, r/2).
        float y = r * Mathf.Sin(radians);
        float z = r * Mathf.Cos(radians) / 2;

        return new Vector3(x, y, z) + centerOfCircle;
    }

    public Color GetOceanWaveColor(float radians)
    {
        // Shifts by a quarter turn and folds the angle into a triangle wave across half-turns,
        // reversing on odd half-turns, then scales it by 3.1 so Lerp clamps at endColor. For
        // example, pi/2 gives startColot and pi gives 1.55, which clamps to endColor. Below pi/2
        // the cast truncates toward zero, the rate goes negative, and the color clamps to
        // startColot.
        radians -= (Mathf.PI / 2);
        int level = (int)(radians / Mathf.PI);
        radians = radians - level * Mathf.PI;
        float rate = radians / Mathf.PI;
        rate = level % 2 == 0 ? rate : (1 - rate);        
        rate *= 3.1f;
        return Color.Lerp(startColot, endColor, rate);
    }

    internal int GetSortingOrderOffset(float radians)
    {
        // On odd half-turns the offset is 0; on even ones it rises linearly to about 2 ×
        // waveCount, for example 24 at pi/2 with 24 waves.
        int level = (int)(radians / Mathf.PI);
        if (level % 2 == 1) return 0;
        radians = radians - level * Mathf.PI;
        return (int)(waveCount * 2 * radians / Mathf.PI);
    }

    UIC_OceanWaveAnimalScript AddOceanWaveAnimal()
    {
        UIC_OceanWaveAnimalScript oceanWaveAnimal = null;
        if (oceanWaveAnimalPrepareList.Count > 0)
        {
            int rand = Random.Range(0, oceanWaveAnimalPrepareList.Count);
            oceanWaveAnimal = oceanWaveAnimalPrepareList[rand];
            oceanWaveAnimalPrepareList.RemoveAt(rand);
        }
        else
        {
                // When the pool is empty, a new copy of a random prefab is created.
                oceanWaveAnimal = CreatOceanWaveAnimal(Random.Range(0, animals.Length));
        }
        // Reduces the first wave's angle into [0, 2pi), counts the wave steps left to 2pi and adds
        // 0 to 7 at random, wrapped by the wave count. With the first wave at pi/12 and 24 waves,
        // that gives 23 plus the random value, mod 24.
        int level = (int)(oceanWaveList[0].radians / (2 * Mathf.PI));
        float radians = oceanWaveList[0].radians - level * (2 * Mathf.PI);
        int radianLevel = (int)((2 * Mathf.PI - radians) / (2 * Mathf.PI / waveCount)) + Random.Range(0, 8);
        radianLevel %= oceanWaveList.Count;
        oceanWaveAnimal.transform.parent = oceanWaveList[radianLevel].transform;
        oceanWaveAnimal.waveParent = oceanWaveList[radianLevel];
        oceanWaveAnimal.ReStart();
        return oceanWaveAnimal;
    }

    UIC_OceanWaveAnimalScript CreatOceanWaveAnimal(int i)
    {
        var oceanWaveAnimal = Instantiate(animals[i]);
        UIC_OceanWaveAnimalScript oceanWaveAnimalScript = oceanWaveAnimal.GetComponent<UIC_OceanWaveAnimalScript>();
        oceanWaveAnimalScript.controller = this;
        return oceanWaveAnimalScript;
    }

    public void RecycleOceanWaveAnimal(UIC_OceanWaveAnimalScript oceanWaveAnimal)
    {
        // Reparenting detaches the creature from the moving wave so it no longer follows it while
        // pooled.
        oceanWaveAnimal.transform.parent = waveStockpile;
        oceanWaveAnimalPrepareList.Add(oceanWaveAnimal);
    }
}

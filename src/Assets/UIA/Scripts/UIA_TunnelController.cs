/*
 * Scrolls a column of pooled tunnel segments downward at the song's speed, spawning new ones above
 * and recycling those that fall below a fixed line, and spins them around Y. Start fills the
 * column one segment per frame in a coroutine, and Update only spawns more once PrepareFinish is
 * set. Scheduled effects (on/off switch, thickness, rotation, spiral prefab and spiral angle) are
 * queued as WeatherEntity objects. These write straight into this controller's public fields,
 * which Update and GetStartAngle read every frame. The nested Tunnel wraps one instance and
 * returns itself to a per-prefab cache when it is done.
 */
using Musync;
using Musync.Scripts;
using Musync.Scripts.UIA;
using Musync.Scripts.Weather;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIA_TunnelController : MonoBehaviour
{
    public UIA_SongPlayer songPlayer;
    public GameObject[] tunnelPrefabs;
    public Transform tunnelStockpile;

    public bool tunnelOn;
    public float thickness;
    /// <summary>
    /// Y of the most recently spawned segment, kept in step with the scrolling so the next segment
    /// lands exactly one thickness above it.
    /// </summary>
    float distance;
    public float rotateY;
    float lastStartTunnelTime;
    /// <summary>
    /// Running total of rotation since spawning began, so a new segment starts at the angle the
    /// existing segments have already reached.
    /// </summary>
    float lastRotateY;
    public bool parityDifferent;
    public bool parityType2;
    public bool spiral;
    public int spiralNo;
    public float spiralAngle;
    /// <summary>
    /// Accumulated spiral offset, added on top of lastRotateY while spiral is on.
    /// </summary>
    float priorSpiralAngle;

    /// <summary>
    /// One pool of inactive segments per prefab index. It is allocated in Start, so no segment can
    /// be fetched before Start runs.
    /// </summary>
    List<Tunnel>[] tunnelCaches;
    List<Tunnel> tunnelList = new List<Tunnel>();
    /// <summary>
    /// Drained strictly in list order from weatherIndex, so entries must be added in ascending
    /// InsertTime. An earlier entry added after a later one waits until the later one is due.
    /// </summary>
    List<WeatherEntity> weatherList = new List<WeatherEntity>();
    List<WeatherEntity> runningWeathers = new List<WeatherEntity>();
    int weatherIndex = 0;

    public float startDistance = 10000;
    /// <summary>
    /// Shifts the even/odd test in Update so a segment keeps its spin direction when a segment
    /// ahead of it is removed and its index drops by one.
    /// </summary>
    int parityOffset = 1;

    /// <summary>
    /// Segments whose Y falls below this are flagged Over and recycled.
    /// </summary>
    float overLine = -300;

    internal bool PrepareFinish { get; private set; }

    void Awake()
    {

    }

    internal void DefaultTurnOn(bool defaultTurnOn)
    {
        tunnelOn = defaultTurnOn;
    }

    // Use this for initialization
    void Start()
    {
        PrepareFinish = false;

        tunnelCaches = new List<Tunnel>[tunnelPrefabs.Length];
        for (int i = 0; i < tunnelPrefabs.Length; i++)
        {
            tunnelCaches[i] = new List<Tunnel>();
        }

        StartCoroutine(AddPrepareTunnel());
    }

    /// <summary>
    /// Yields once per segment so instantiation is spread across frames. For example, DeadLine 0,
    /// thickness 500 and startDistance 10000 place 20 segments, at 0, 500, …, 9500.
    /// </summary>
    IEnumerator AddPrepareTunnel()
    {
        distance = songPlayer.DeadLine;
        while (distance < startDistance)
        {
            AddTunnel(new Vector3(0, distance, 0));
            yield return 0;
            distance += thickness;
        }

        PrepareFinish = true;
    }

    void Update()
    {
        // The index only advances while the head entry's time has passed.
        while (weatherIndex < weatherList.Count && weatherList[weatherIndex].InsertTime < songPlayer.PlayTicks)
        {
            runningWeathers.Add(weatherList[weatherIndex++]);
        }

        for (int i = 0; i < runningWeathers.Count; i++)
        {
            runningWeathers[i].Update(Time.deltaTime);
            if (!runningWeathers[i].NeedRunning)
            {
                // Stepping i back keeps the element that slid into slot i from being skipped. The
                // tunnel loop below does the same.
                runningWeathers.RemoveAt(i--);
            }
        }


        float moveY = Time.deltaTime * songPlayer.SpeedF;

        for (int i = 0; i < tunnelList.Count; i++)
        {
            tunnelList[i].UpdateMove(-moveY);
            if (tunnelList[i].Over)
            {
                tunnelList[i].Recycle();
                tunnelList.RemoveAt(i--);
                // Removing a segment shifts every later index down by one, and bumping
                // parityOffset cancels that shift. For example, a segment at index 1 with offset 1
                // spins +; after the removal it sits at index 0 with offset 2 and still spins +.
                // With parityType2 the offset is left alone, so the remaining segments swap
                // direction at each removal.
                if (!parityType2)
                {
                    parityOffset++;
                }
            }
        }

        if (PrepareFinish && tunnelOn)
        {
            // distance scrolls with the segments; whenever it falls below startDistance, segments
            // are added one thickness higher. For example, with thickness 200, distance 9950
            // becomes 10150 and one segment is placed there.
            distance -= moveY;
            while (distance < startDistance)
            {
                distance += thickness;
                AddTunnel(new Vector3(0, distance, 0));
            }
        }

        float changeY = rotateY * Time.deltaTime;

        for (int i = 0; i < tunnelList.Count; i++)
        {
            if (rotateY != 0)
            {
                if (parityDifferent)
                {
                    // Neighbouring segments spin in opposite directions, chosen by index parity
                    // plus parityOffset.
                    tunnelList[i].RotateByY((i + parityOffset) % 2 == 0 ? changeY : -changeY);
                }
                else
                {
                    tunnelList[i].RotateByY(changeY);
                }
            }
        }

    }

    void AddTunnel(Vector3 startPosition)
    {
        // In spiral mode every segment uses the same prefab; otherwise the prefab is picked at
        // random (the integer upper bound is exclusive).
        Tunnel tunnel = GetTunnelAsNo(spiral ? spiralNo : Random.Range(0, tunnelPrefabs.Length));
        tunnel.Start(startPosition, GetStartAngle());
        tunnelList.Add(tunnel);
    }

    Tunnel GetTunnelAsNo(int no)
    {
        Tunnel tunnel = null;
        // The modulo maps any spiralNo onto an existing cache.
        List<Tunnel> tunnelCache = tunnelCaches[no % tunnelPrefabs.Length];

        if (tunnelCache.Count > 0)
        {
            // Reuses the oldest cached segment before instantiating a new one.
            tunnel = tunnelCache[0];
            tunnelCache.RemoveAt(0);
        }
        else
        {
            tunnel = CreateTunnelAsNo(no);
        }

        return tunnel;
    }

    Tunnel CreateTunnelAsNo(int no)
    {
        // The wrapped index is stored as No so RecycleTunnel returns the segment to the same cache
        // it came from.
        no = no % tunnelPrefabs.Length;
        Transform trans = Instantiate(tunnelPrefabs[no]).transform;
        trans.parent = tunnelStockpile;
        Tunnel tunnel = new Tunnel(trans, no, this);

        return tunnel;
    }

    Vector3 GetStartAngle()
    {
        Vector3 startAngles = Vector3.zero;

        // Uses real seconds since the previous spawn, so new segments match the angle existing
        // ones reached through per-frame rotation. For example, rotateY 30 and a gap of 0.5 s
        // advance lastRotateY by 15 degrees.
        float roundTime = Time.realtimeSinceStartup - lastStartTunnelTime;

        lastRotateY += rotateY * roundTime;

        if (rotateY != 0)
        {
            startAngles = new Vector3(0, lastRotateY, 0);
        }
        else
        {
            // With no rotation, each segment gets a random whole-degree heading.
            startAngles = new Vector3(0, Random.Range(0, 360), 0);
        }

        if (spiral)
        {
            // The spiral offset grows by spiralAngle per real second between spawns, so each
            // segment sits further round than the last. For example, spiralAngle 40 with a spawn
            // every 0.25 s gives 10 degrees per segment.
            priorSpiralAngle += spiralAngle * roundTime;

            startAngles = new Vector3(0, lastRotateY + priorSpiralAngle, 0);
        }

        lastStartTunnelTime = Time.realtimeSinceStartup;
        return startAngles;
    }

    void RecycleTunnel(Tunnel tunnel)
    {
        tunnelCaches[tunnel.No].Add(tunnel);
    }
    /// <summary>
    /// Wraps one instantiated segment. Over becomes true once UpdateMove carries it below the
    /// controller's overLine, and Start clears it when the segment is reused.
    /// </summary>
    class Tunnel
    {
        UIA_TunnelController tunnelController;

        internal int No { get; private set; }

        internal bool Over { get; private set; }

        Transform trans;

        internal Tunnel(Transform trans, int no, UIA_TunnelController tunnelController)
        {
            this.tunnelController = tunnelController;
            No = no;
            this.trans = trans;
        }

        internal float CurrentY
        {
            get { return trans.position.y; }
        }

        internal void Start(Vector3 startPosition, Vector3 startAngles)
        {
            trans.gameObject.SetActive(true);
            trans.position = startPosition;
            trans.eulerAngles = startAngles;
            Over = false;
        }

        internal Vector3 EulerAngles
        {
            get { return trans.eulerAngles; }
        }

        internal void UpdateMove(float moveY)
        {
            trans.Translate(0, moveY, 0);
            if (trans.position.y < tunnelController.overLine)
            {
                Over = true;
            }
        }

        internal void RotateByY(float angle)
        {
            trans.Rotate(0, angle, 0);
        }

        internal void SetEulerAngles(Vector3 eulerAngles)
        {
            trans.eulerAngles = eulerAngles;
        }

        /// <summary>
        /// Deactivates the segment and hands it to its cache; the caller must also drop it from
        /// tunnelList, as Update does.
        /// </summary>
        internal void Recycle()
        {
            trans.gameObject.SetActive(false);
            tunnelController.RecycleTunnel(this);
        }
    }

    internal void AddWeatherTunnelSwitch(long insertTime, bool on)
    {
        weatherList.Add(new UIA_TunnelSwitch(insertTime, on, this));
    }

    internal void AddWeatherTunnelThickness(long insertTime, int thickness, long endTime)
    {
        weatherList.Add(new UIA_TunnelThickness(insertTime, thickness, endTime, this));
    }

    internal void AddWeatherTunnelRotate(long insertTime, long endTime, float angle, bool parityDifferent, bool type2)
    {
        weatherList.Add(new UIA_TunnelRotate(insertTime, endTime, angle, parityDifferent, type2, this));
    }

    internal void AddWeatherTunnelSpiralNo(long insertTime, int no)
    {
        weatherList.Add(new UIA_TunnelSpiralNo(insertTime, no, this));
    }

    internal void AddWeatherTunnelSpiralAngle(long[] times, float[] angles, bool endToContinue)
    {
        weatherList.Add(new UIA_TunnelSpiralAngle(times, angles, endToContinue, this));
    }
}



namespace Musync.Scripts.UIA
{
    /// <summary>
    /// Eases the controller's rotateY toward a target rate and sets its parity flags. NeedRunning
    /// stays false, so the controller drops it after one Update. The actual timing comes from a
    /// coroutine started in the constructor that waits insertTime seconds from construction.
    /// </summary>
    public class UIA_TunnelRotate : WeatherEntity
    {
        UIA_TunnelController tunnelController;

        float startAngle;
        float rotateY;
        bool parityDifferent;
        bool type2;
        float changeTime;


        public UIA_TunnelRotate(long insertTime, long endTime, float angle, bool parityDifferent, bool type2, UIA_TunnelController tunnelController)
        {
            this.tunnelController = tunnelController;

            InsertTime = insertTime;
            this.rotateY = angle;
            this.parityDifferent = parityDifferent;
            this.type2 = type2;
            NeedRunning = false;

            // Converts ticks to seconds at 10,000,000 per second. A zero or negative span becomes
            // 0.1 s.
            changeTime = (endTime - insertTime) / 10000000f;
            changeTime = changeTime > 0 ? changeTime : 0.1f;


            tunnelController.StartCoroutine(WaitingStart((insertTime) / 10000000f));
        }

        IEnumerator WaitingStart(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            tunnelController.StartCoroutine(TunnelRotateing());
        }

        IEnumerator TunnelRotateing()
        {
            tunnelController.parityDifferent = parityDifferent;
            tunnelController.parityType2 = type2;

            // The ease starts from whatever rate is current. For example, going from 0 to 60 over
            // 2 s gives 15 after 0.5 s.
            float startAngle = tunnelController.rotateY;
            float timeShift = 0;

            while (timeShift < changeTime)
            {
                tunnelController.rotateY = Mathf.Lerp(startAngle, rotateY, timeShift / changeTime);
                yield return 0;
                timeShift += Time.deltaTime;
            }
            // Snaps to the exact target, since the last interpolated frame ends short of it.
            tunnelController.rotateY = rotateY;

        }

        public override void Update(float deltaTime)
        {

        }
    }
}

namespace Musync.Scripts.UIA
{
    /// <summary>
    /// Drives spiralAngle through keyframes, where times (ticks) and angles are paired by index.
    /// Each step between neighbouring keyframes runs as its own coroutine, and the steps are
    /// chained. Spiral is forced on while it runs and set to endToContinue after the last step.
    /// Like the rotate entity, it is timed from construction, not by the controller's queue.
    /// </summary>
    public class UIA_TunnelSpiralAngle : WeatherEntity
    {
        UIA_TunnelController tunnelController;

        float[] times;
        float[] angles;
        bool endToContinue;

        int setpIndex;

        public UIA_TunnelSpiralAngle(long[] times, float[] angles, bool endToContinue, UIA_TunnelController tunnelController)
        {
            this.tunnelController = tunnelController;
            this.times = new float[times.Length];

            for (int i = 0; i < times.Length; i++)
            {
                this.times[i] = times[i] / 10000000f;
            }

            this.angles = angles;

            // The first keyframe also serves as the queue time.
            InsertTime = times[0];

            this.endToContinue = endToContinue;
            setpIndex = 0;

            NeedRunning = false;

            tunnelController.StartCoroutine(WaitingStart(this.times[0]));
        }

        IEnumerator WaitingStart(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            tunnelController.StartCoroutine(SpiralingAngle());
        }

        IEnumerator SpiralingAngle()
        {
            tunnelController.spiral = true;

            if (setpIndex + 1 < angles.Length)
            {
                // Equal neighbouring angles hold for the step's duration. Otherwise the angle
                // moves linearly, for example from 10 to 30 over 2 s reaches 20 after 1 s.
                if (angles[setpIndex + 1] == angles[setpIndex])
                {
                    tunnelController.spiralAngle = angles[setpIndex];

                    yield return new WaitForSeconds(times[setpIndex + 1] - times[setpIndex]);
                }
                else
                {
                    float time = times[setpIndex + 1] - times[setpIndex];
                    float timeShift = 0;

                    while (timeShift < time)
                    {
                        tunnelController.spiralAngle = angles[setpIndex] + (angles[setpIndex + 1] - angles[setpIndex]) * (timeShift / time);
                        yield return 0;
                        timeShift += Time.deltaTime;
                    }
                }
            }
            else
            {
                // Reached only when there is a single keyframe.
                tunnelController.spiralAngle = angles[setpIndex];
            }

            setpIndex++;

            // Chains the next step while another keyframe follows.
            if (setpIndex + 1 < angles.Length)
            {
                tunnelController.StartCoroutine(SpiralingAngle());
            }
            else
            {
                tunnelController.spiral = endToContinue;
            }
        }

        public override void Update(float deltaTime)
        {

        }
    }
}

namespace Musync.Scripts.UIA
{
    /// <summary>
    /// One-shot entity: on its first Update it sets the prefab used in spiral mode and finishes.
    /// </summary>
    public class UIA_TunnelSpiralNo : WeatherEntity
    {
        UIA_TunnelController tunnelController;

        int spiralNo;

        public UIA_TunnelSpiralNo(long insertTime, int no, UIA_TunnelController tunnelController)
        {
            this.tunnelController = tunnelController;

            InsertTime = insertTime;

            spiralNo = no;
            NeedRunning = true;
        }

        public override void Update(float deltaTime)
        {
            NeedRunning = false;
            tunnelController.spiralNo = spiralNo;
        }
    }
}

namespace Musync.Scripts.UIA
{
    /// <summary>
    /// One-shot entity: on its first Update it turns segment spawning on or off and finishes.
    /// </summary>
    public class UIA_TunnelSwitch : WeatherEntity
    {
        UIA_TunnelController tunnelController;

        bool tunnelOn;

        public UIA_TunnelSwitch(long insertTime, bool on, UIA_TunnelController tunnelController)
        {
            this.tunnelController = tunnelController;

            InsertTime = insertTime;

            tunnelOn = on;
            NeedRunning = true;
        }

        public override void Update(float deltaTime)
        {
            NeedRunning = false;
            tunnelController.tunnelOn = tunnelOn;
        }
    }
}

namespace Musync.Scripts.UIA
{
    /// <summary>
    /// Eases the controller's thickness from its value when the entity first updates to the target,
    /// over endTime minus insertTime seconds. A target of 0 turns spawning off at once instead,
    /// leaving thickness unchanged.
    /// </summary>
    public class UIA_TunnelThickness : WeatherEntity
    {
        UIA_TunnelController tunnelController;

        float startThickness;
        float thickness;
        float changeTime;
        float changeShift;

        public UIA_TunnelThickness(long insertTime, float thickness, long endTime, UIA_TunnelController tunnelController)
        {
            this.tunnelController = tunnelController;

            InsertTime = insertTime;

            this.thickness = thickness;
            NeedRunning = true;
            changeTime = (endTime - insertTime) / 10000000f;
            changeShift = 0;
        }

        public override void Update(float deltaTime)
        {
            if (thickness == 0)
            {
                NeedRunning = false;
                tunnelController.tunnelOn = false;
                return;
            }

            // The start value is captured on the first Update, so the ease begins from whatever
            // thickness is current when the entity becomes due.
            if (changeShift == 0)
            {
                startThickness = tunnelController.thickness;
            }

            changeShift += deltaTime;
            // Mathf.Lerp clamps its ratio. For example, 200 to 400 over 2 s gives 250 after 0.5 s.
            // A zero span makes the ratio infinite, which clamps to the target and finishes in the
            // same Update.
            tunnelController.thickness = Mathf.Lerp(startThickness, thickness, changeShift / changeTime);

            if (changeShift > changeTime)
            {
                NeedRunning = false;
                tunnelController.thickness = thickness;
            }
        }
    }
}

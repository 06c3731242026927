/*
 * One backdrop curtain in either a noon or a night variant. The curtain controller shows it with
 * StartFall, lowers it in drawing order with Dim, and hides it with Hoist. Awake sets up the
 * variant's state and rescales the backdrop for two screen ratio types. At noon, a beat sprite
 * alternates each beat and a pool of clouds drifts sideways; clouds move between the prepare and
 * playing lists as they enter and leave. At night, each beat renderer swings back and forth in
 * step with the song's beats.
 */
using Musync;
using System.Collections.Generic;
using UnityEngine;

public class UIC_CurtainScript : MonoBehaviour
{
    /// <summary>
    /// bgm播放器
    /// </summary>
    public UIC_SongPlayer songPlayer;
    /// <summary>
    /// 白天，否则为晚上
    /// </summary>
    public bool noon;
    /// <summary>
    /// 晚上，否则为白天
    /// </summary>
    public bool night;

    private Transform trans;
    public Animator animator;

    /// <summary>
    /// 背景
    /// </summary>
    public SpriteRenderer bgRenderer;
    /// <summary>
    /// 背景层
    /// </summary>
    public SpriteRenderer bgPartRenderer;
    /// <summary>
    /// 女人
    /// </summary>
    public SpriteRenderer girlRenderer;
    /// <summary>
    /// 中间层
    /// </summary>
    public SpriteRenderer[] middleLayerRenders;
    /// <summary>
    /// 节拍层
    /// </summary>
    public SpriteRenderer[] beatRenders;
    /// <summary>
    /// 摆动角度
    /// </summary>
    private int[] beatAngles = new int[] { 20, 20 };
    /// <summary>
    /// 夜空，起始位置朝向
    /// </summary>
    private bool[] nightStarToRights;
    /// <summary>
    /// 节拍图
    /// </summary>
    public Sprite[] beatSprites;

    /// <summary>
    /// 现在的节拍
    /// </summary>
    private long beatCount;
    /// <summary>
    /// 单个节拍时长
    /// </summary>
    private long beatTimeL;

    /// <summary>
    /// 隐藏位置
    /// </summary>
    public Vector3 dimPosition = new Vector3(0, 12000, 19000);

    private void Awake()
    {
        trans = transform;
        if (noon)
        {
            // Every middle-layer renderer becomes a pooled cloud, and four random ones start at
            // once. This needs at least four middle-layer renderers.
            perpareCloulds = new List<UIC_CurtainNoonCloud>();
            playingCloulds = new List<UIC_CurtainNoonCloud>();
            for (int i = 0; i < middleLayerRenders.Length; i++)
            {
                perpareCloulds.Add(new UIC_CurtainNoonCloud(middleLayerRenders[i].transform, this));
            }
            for (int i = 0; i < 4; i++)
            {
                int randomCloudId = Random.Range(0, perpareCloulds.Count);
                var cloud = perpareCloulds[randomCloudId];
                perpareCloulds.RemoveAt(randomCloudId);
                playingCloulds.Add(cloud);

                // The direction is +1 or -1. The speed is the opposite sign times 500 to 999, and
                // the balance records the net direction.
                int cloudDirection = Random.Range(0, 2)==0? 1: -1;
                floudDirectionBalance += cloudDirection;
                cloud.ReStart(new Vector3(Random.Range(-14000, 14000), Random.Range(1400, 2200)), -cloudDirection * Random.Range(500, 1000));
            }
        }
        else if (night)
        {
            nightStarToRights = new bool[beatRenders.Length];
            // Random.Range with integers excludes its maximum, so bigCount lies in 1..Length-2. Up
            // to three entries, which may coincide, are marked as starting to the right.
            int bigCount = Random.Range(1, beatRenders.Length - 1);
            nightStarToRights[bigCount] = true;
            nightStarToRights[Random.Range(0, bigCount)] = true;
            nightStarToRights[Random.Range(bigCount, beatRenders.Length)] = true;
        }

        // Only these two ratio types change the prefab's scale and girl position; other ratios
        // keep them.
        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
            case CameraAdapter.ScreenRatioType.MIX_189:
                bgRenderer.transform.localScale = new Vector3(2350, 2560);
                if (bgPartRenderer != null)
                    bgPartRenderer.transform.localScale = new Vector3(1175, 1050);
                girlRenderer.transform.localPosition = new Vector3(8660, -5110);
                break;
            case CameraAdapter.ScreenRatioType.IPhoneX_199:
                bgRenderer.transform.localScale = new Vector3(2550, 2800);
                if (bgPartRenderer != null)
                    bgPartRenderer.transform.localScale = new Vector3(1276, 1050);
                girlRenderer.transform.localPosition = new Vector3(8660, -5236);
                break;
        }
    }

    void Start ()
    {
        // Night mode uses this cached beat length, while noon mode reads songPlayer.BeatTimeL each
        // frame.
        beatTimeL = songPlayer.BeatTimeL;
    }

    internal void DefaultStart()
    {
        gameObject.SetActive(true);
        trans.localPosition = new Vector3(0, 2500, 19000);
    }

    void Update ()
    {
        if (noon)
        {
            // A negative PlayTicks before the song starts is mirrored, so the sprite still
            // alternates by beat parity.
            long beat = songPlayer.PlayTicks / songPlayer.BeatTimeL;
            beat = beat > 0 ? beat : -beat;
            if (beatCount != beat)
            {
                beatCount = beat;
                beatRenders[0].sprite = beatSprites[beatCount %2];
            }
            
            // cloudDistance starts at 0, so a cloud spawns on the first frame. Later waits are a
            // whole 5, 6 or 7 seconds.
            cloudDistance -= Time.deltaTime;
            if (cloudDistance < 0)
            {
                AddNoonCloud();
                cloudDistance = Random.Range(5, 8);
            }

            for (int i = 0; i < playingCloulds.Count; i++)
            {
                playingCloulds[i].Update();
            }
        }
        else if (night)
        {
            // The beat is offset by a quarter. For example, with beatTimeL 4,000,000 and PlayTicks
            // 5,000,000, beatCount = 4,000,000 / 4,000,000 = 1 and progress = 0.
            var beatCount = (songPlayer.PlayTicks- beatTimeL/4) / (beatTimeL);
            var beatProgress = (float)((songPlayer.PlayTicks - beatTimeL / 4) % (beatTimeL)) / beatTimeL;
            // Before the offset point the remainder is negative, so its absolute value is used.
            beatProgress = beatProgress > 0 ? beatProgress : -beatProgress;
            for (int i = 0; i < beatRenders.Length; i++)
            {
                if (i < beatRenders.Length / 2)
                    beatRenders[i].transform.localRotation = GetNightStartRotation(nightStarToRights[i], true, beatCount, beatProgress);
                else
                    beatRenders[i].transform.localRotation = GetNightStartRotation(nightStarToRights[i], false, beatCount, beatProgress);
            }
        }
    }

    private Quaternion GetNightStartRotation(bool startToRight, bool isBig, long beatCount, float progress)
    {
        // The direction flips every beat. startToRight inverts the phase so that neighbouring
        // renderers can swing against each other.
        bool nextIsRight = startToRight == (beatCount % 2 == 0);
        int size = beatAngles[isBig ? 0 : 1];
        float start = nextIsRight ? 0 : size * 2;
        float target = nextIsRight ? size * 2 : 0;
        float f = SimpleTween.PowFastInFastOut(2, progress);
        // Subtracting size centres the swing. With size 20, the angle runs from -20 to 20 degrees,
        // or back.
        return Quaternion.Euler(0, 0, start + (target - start) * f - size);
    }

    internal void StartFall()
    {
        gameObject.SetActive(true);
        // displayOrder (-100) draws above dimOrder (-150), so a falling curtain covers a dimmed
        // one.
        RefreshOrderInLayer(displayOrder);
        animator.Play("Playng State");
    }

    private int displayOrder = -100;
    private int dimOrder = -150;
    internal void Dim()
    {
        RefreshOrderInLayer(dimOrder);
    }

    internal void Hoist()
    {
        trans.localPosition = dimPosition;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Layers relative to the base: background and girl at +0, beat renderers at +1, middle layers
    /// at +2+i, and the background part at +10.
    /// </summary>
    private void RefreshOrderInLayer(int baseOrder)
    {
        if (bgPartRenderer != null)
            bgPartRenderer.sortingOrder = baseOrder + 10;
        bgRenderer.sortingOrder = baseOrder;
        girlRenderer.sortingOrder = baseOrder;
        for (int i = 0; i < middleLayerRenders.Length; i++)
        {
            middleLayerRenders[i].sortingOrder = baseOrder + 2 + i;
        }
        for (int i = 0; i < beatRenders.Length; i++)
        {
            beatRenders[i].sortingOrder = baseOrder + 1;
        }
    }
    #region noon
    /// <summary>
    /// 白天，云的左右横移次数的平衡
    /// </summary>
    private int floudDirectionBalance;
    /// <summary>
    /// 准备区云的列表
    /// </summary>
    private List<UIC_CurtainNoonCloud> perpareCloulds;
    /// <summary>
    /// 播放区云的列表
    /// </summary>
    private List<UIC_CurtainNoonCloud> playingCloulds;
    /// <summary>
    /// 下一朵云的出现时间
    /// </summary>
    private float cloudDistance;

    /// <summary>
    /// Spawns a pooled cloud at the left or right edge, moving inward. When the net count in one
    /// direction passes 2, the opposite side is forced. For example, a balance of 3 forces r = -1
    /// and drops the balance to 2.
    /// </summary>
    private void AddNoonCloud()
    {
        if (perpareCloulds.Count > 0)
        {
            int randomCloudId = Random.Range(0, perpareCloulds.Count);
            var cloud = perpareCloulds[randomCloudId];
            perpareCloulds.RemoveAt(randomCloudId);
            playingCloulds.Add(cloud);

            int r = Random.Range(0, 2) == 0 ? 1 : -1;
            r = floudDirectionBalance < -2 ? 1 : r;
            r = floudDirectionBalance > 2 ? -1 : r;
            floudDirectionBalance += r;
            cloud.ReStart(new Vector3(r * 14000, Random.Range(1400, 2200)), -r * Random.Range(500, 1000));
        }
    }

    /// <summary>
    /// Returns a cloud that left the screen to the pool for AddNoonCloud to reuse.
    /// </summary>
    private void RecycleNoonCloud(UIC_CurtainNoonCloud noonCloud)
    {
        playingCloulds.Remove(noonCloud);
        perpareCloulds.Add(noonCloud);
    }

    private class UIC_CurtainNoonCloud
    {
        public UIC_CurtainNoonCloud(Transform trans, UIC_CurtainScript curtainScript)
        {
            this.trans = trans;
            this.curtainScript = curtainScript;
        }

        internal void ReStart(Vector3 startPosition, float speedX)
        {
            trans.localPosition = startPosition;
            this.speedX = speedX;
        }
        /// <summary>
        /// 脚本
        /// </summary>
        private UIC_CurtainScript curtainScript;
        /// <summary>
        /// 物体的变换组件
        /// </summary>
        private Transform trans;

        /// <summary>
        /// x方向的速度
        /// </summary>
        private float speedX;

        internal void Update()
        {
            trans.Translate(speedX * Time.deltaTime, 0, 0);
            // A cloud spawned at exactly ±14000 is not outside, so it survives until it has
            // crossed to the other edge.
            if (trans.localPosition.x < -14000 || 14000 < trans.localPosition.x)
            {
                Recycle();
            }
        }

        internal void Recycle()
        {
            curtainScript.RecycleNoonCloud(this);
        }
    }
    #endregion noon
}

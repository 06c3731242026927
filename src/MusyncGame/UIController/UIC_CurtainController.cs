/*
 * Switches backdrop curtains on song time. AddCurtainUIC queues an entry that starts forwardTime
 * ticks early and ends 50,000,000 ticks after its start. Each Update compares the next pending
 * start and end against songPlayer.PlayTicks. At a start, that entry's curtain begins to fall. At
 * an end, every other curtain is hoisted and that curtain is dimmed. Two separate indices walk the
 * list, at most one step each per frame, so entries must be added in time order.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIC_CurtainController : MonoBehaviour
{
    /// <summary>
    /// 播放器对象
    /// </summary>
    public UIC_SongPlayer songPlayer;
    /// <summary>
    /// 早到时间
    /// </summary>
    public int forwardTime;
    /// <summary>
    /// 默认幕布
    /// </summary>
    public int defaultCurtainId;
    /// <summary>
    /// 幕布列表
    /// </summary>
    public UIC_CurtainScript[] curtains;

    private List<TimeCurtain> timeCurtainList = new List<TimeCurtain>();

    private int startIndex;
    private int endIndex;
    private void Start()
    {
        // Hides every curtain except the default one, which is placed and sent to the dimmed
        // sorting order.
        for (int i = 0; i < curtains.Length; i++)
        {
            if (i != defaultCurtainId)
                curtains[i].Hoist();
        }
        curtains[defaultCurtainId].DefaultStart();
        curtains[defaultCurtainId].Dim();
    }

    private void Update()
    {
        // Only one start fires per frame, so starts that fall close together are spread over later
        // frames.
        if ((startIndex < timeCurtainList.Count)&& (timeCurtainList[startIndex].InsertTime < songPlayer.PlayTicks))
        {
            curtains[timeCurtainList[startIndex].CurtainId].StartFall();
            startIndex++;
        }
        if ((endIndex < timeCurtainList.Count) && (timeCurtainList[endIndex].EndTime < songPlayer.PlayTicks))
        {
            int endCurtainId = timeCurtainList[endIndex].CurtainId;
            for (int i = 0; i < curtains.Length; i++)
            {
                if (i != endCurtainId)
                    curtains[i].Hoist();
            }
            curtains[endCurtainId].Dim();
            endIndex++;
        }
    }

    /// <summary>
    /// This only affects what is shown if it runs before Start reads defaultCurtainId.
    /// </summary>
    internal void DefaultCurtain(string curtainName)
    {
        defaultCurtainId = GetCurtainId(curtainName);
    }

    internal void AddCurtainUIC(long insertTime, string curtainName)
    {
        // For example, insertTime 100,000,000 with forwardTime 10,000,000 gives start 90,000,000
        // and end 140,000,000.
        timeCurtainList.Add(new TimeCurtain(insertTime-forwardTime, GetCurtainId(curtainName), insertTime + 50000000 - forwardTime));
    }

    /// <summary>
    /// Any name other than "night", including unknown ones, maps to id 0, the same as "noon".
    /// </summary>
    private int GetCurtainId(string curtainName)
    {
        int curtainId = 0;
        switch (curtainName)
        {
            case "noon":
                curtainId = 0;
                break;
            case "night":
                curtainId = 1;
                break;
        }
        return curtainId;
    }

    private struct TimeCurtain
    {
        public TimeCurtain(long insertTime, int curtainId, long endTime)
        {
            this.insertTime = insertTime;
            this.curtainId = curtainId;
            this.endTime = endTime;
        }

        private long insertTime;
        public long InsertTime
        {
            get { return insertTime; }
        }
        private int curtainId;
        public int CurtainId
        {
            get { return curtainId; }
        }
        private long endTime;
        public long EndTime
        {
            get { return endTime; }
        }
    }
}

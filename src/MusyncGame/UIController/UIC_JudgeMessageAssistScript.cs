/*
 * Plays the side judgement feedback from a pool of left/right renderer pairs. Start wraps each
 * pair in an AssistPlayer and puts it in prepareList through Recycle. Play chooses frames by
 * grade; only grades 0, 1 and 2 show anything. It then takes the first pooled player, starts it,
 * and restacks the sorting orders of all playing pairs. Update advances each playing pair and
 * returns finished ones to the pool. When the pool is empty, a new grade shows no feedback.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIC_JudgeMessageAssistScript : MonoBehaviour
{
    /// <summary>
    /// 左边的判定反馈
    /// </summary>
    public SpriteRenderer[] leftAssists;
    /// <summary>
    /// 右边的判定反馈
    /// </summary>
    public SpriteRenderer[] rightAssists;
    /// <summary>
    /// ex判定图
    /// </summary>
    public Sprite[] exAssists;
    /// <summary>
    /// exact判定图
    /// </summary>
    public Sprite[] exactAssists;
    /// <summary>
    /// great判定图
    /// </summary>
    public Sprite[] greatAssists;

    private Sprite[] currentAssists;

    private int sortingOrder = 50;
    private void Start()
    {
        // In the cnExamine language the pairs are moved to x = ±0.7, keeping their y and z.
        bool isCN = MultilingualText.gL() == "cnExamine";
        for (int i = 0; i < leftAssists.Length; i++)
        {
            //大陆审核版的判定文字稍微长些，图稍微靠左一点点
            if (isCN)
            {
                leftAssists[i].transform.localPosition = new Vector3(-0.7f, leftAssists[i].transform.localPosition.y, leftAssists[i].transform.localPosition.z);
                rightAssists[i].transform.localPosition = new Vector3(0.7f, rightAssists[i].transform.localPosition.y, rightAssists[i].transform.localPosition.z);
            }
            // The base order becomes the highest of 50 and every right renderer's order, so
            // restacked pairs start from it.
            sortingOrder = rightAssists[i].sortingOrder > sortingOrder ? rightAssists[i].sortingOrder : sortingOrder;
            // Recycle clears the sprites and puts the new player into prepareList.
            new AssistPlayer(leftAssists[i], rightAssists[i], this).Recycle();
        }
    }

    private List<AssistPlayer> prepareList = new List<AssistPlayer>();
    private List<AssistPlayer> playingList = new List<AssistPlayer>();
    private void Update()
    {
        for (int i = 0; i < playingList.Count; i++)
        {
            playingList[i].Update(Time.deltaTime);
            if (playingList[i].Over)
            {
                playingList[i].Recycle();
                // Decrementing i keeps the loop from skipping the element that shifts into the
                // removed slot.
                playingList.RemoveAt(i--);
            }
        }
    }

    internal void Play(int judgeGrade)
    {
        switch (judgeGrade)
        {
            case 0:
                currentAssists = exAssists;
                break;
            case 1:
                currentAssists = exactAssists;
                break;
            case 2:
                currentAssists = greatAssists;
                break;
            default:
                currentAssists = null;
                break;
        }
        if (currentAssists != null && prepareList.Count > 0)
        {
            AssistPlayer ap = prepareList[0];
            prepareList.RemoveAt(0);
            playingList.Add(ap);
            ap.Start(currentAssists);

            // Players sit in start order, so the newest one gets the highest order and draws on
            // top.
            for (int i = 0; i < playingList.Count; i++)
            {
                playingList[i].UpdateSortingOrder(sortingOrder + i);
            }
        }
    }

    private void Recycle(AssistPlayer assistPlayer)
    {
        prepareList.Add(assistPlayer);
    }

    private class AssistPlayer
    {
        private UIC_JudgeMessageAssistScript controller;
        private SpriteRenderer leftAssist;
        private SpriteRenderer rightAssist;

        private Sprite[] currentAssists;

        public bool Over { get; private set; }
        private int count;
        private float playShift;
        public AssistPlayer(SpriteRenderer leftAssist, SpriteRenderer rightAssist, UIC_JudgeMessageAssistScript controller)
        {
            this.leftAssist = leftAssist;
            this.rightAssist = rightAssist;
            this.controller = controller;
        }

        internal void Start(Sprite[] currentAssists)
        {
            if (currentAssists == null)
                return;
            this.currentAssists = currentAssists;
            leftAssist.sprite = currentAssists[0];
            rightAssist.sprite = currentAssists[0];
            count = 0;
            playShift = 0;
            Over = false;
        }

        internal void UpdateSortingOrder(int sortingOrder)
        {
            leftAssist.sortingOrder = sortingOrder;
            rightAssist.sortingOrder = sortingOrder;
        }

        internal void Update(float deltaTime)
        {
            if (Over) return;
            // A frame advances when the countdown drops below zero. The first Update advances at
            // once, so frame 0 shows only until then, and later frames hold for about 0.033 s. For
            // example, with 4 sprites, frames 1 to 3 play and the fourth advance sets Over.
            playShift -= Time.deltaTime;
            if (playShift < 0)
            {
                playShift = 0.033f;
                count++;
            }
            if (count < currentAssists.Length)
            {
                leftAssist.sprite = currentAssists[count];
                rightAssist.sprite = currentAssists[count];
            }
            else Over = true;
        }

        /// <summary>
        /// This must run only when the player is no longer in playingList, since it goes straight
        /// back into the pool.
        /// </summary>
        internal void Recycle()
        {
            leftAssist.sprite = null;
            rightAssist.sprite = null;
            controller.Recycle(this);
        }
    }
}

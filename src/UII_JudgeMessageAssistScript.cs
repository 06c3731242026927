/*
 * Plays short background animations behind judgement messages using a small pool of players. The
 * renderers are taken in pairs, and Start makes one AssistPlayer per pair and puts it in the pool.
 * Play takes a free player, starts it on the sprite set for the grade, and re-sorts the playing
 * ones so that the newest draws on top. Update advances the players and returns each finished one
 * to the pool after clearing its sprites.
 */
using System.Collections.Generic;
using UnityEngine;

public class UII_JudgeMessageAssistScript : MonoBehaviour
{
    /// <summary>
    /// Read in pairs, so the array must have an even length; the judge message script also reads it
    /// to draw above it.
    /// </summary>
    public SpriteRenderer[] assistRenderers;
    public Sprite[] exBgSprites;
    public Sprite[] exactBgSprites;
    public Sprite[] greatBgSprites;
    public Sprite[] rightBgSprites;
    public Sprite[] missBgSprites;
    private Sprite[] currentAssistSprites;
    private List<AssistPlayer> prepareList = new List<AssistPlayer>();
    private List<AssistPlayer> playingList = new List<AssistPlayer>();
    /// <summary>
    /// Base sorting order: the highest order among the even-indexed renderers, and never below 50.
    /// </summary>
    private int sortingOrder = 50;

    private void Start()
    {
        for (int i = 0; i < assistRenderers.Length; i += 2)
        {
            sortingOrder = Mathf.Max(assistRenderers[i].sortingOrder, sortingOrder);
            // The new player is only referenced by the pool, through Recycle, which also clears
            // its sprites.
            new AssistPlayer(assistRenderers[i], assistRenderers[i + 1], this).Recycle();
        }
    }

	private void Update()
	{
        for (int i = 0; i < playingList.Count; i++)
        {
            playingList[i].Update(Time.deltaTime);
            if (playingList[i].Over)
            {
                // Recycle clears the sprites and puts the player back into prepareList, and the
                // index step then keeps the scan on the next player.
                playingList[i].Recycle();
                //回收
                playingList.RemoveAt(i--);
            }
        }
	}

    internal void Play(int knockGrade)
    {
        switch (knockGrade)
        {
            case 0:
                currentAssistSprites = exBgSprites;
                break;
            case 1:
                currentAssistSprites = exactBgSprites;
                break;
            case 2:
                currentAssistSprites = greatBgSprites;
                break;
            case 3:
                currentAssistSprites = rightBgSprites;
                break;
            case 4:
                currentAssistSprites = missBgSprites;
                break;
            default:
                currentAssistSprites = null;
                break;
        }
        // An unknown grade, or an empty pool when every pair is already playing, drops the request
        // without any effect.
        if (currentAssistSprites != null && prepareList.Count > 0)
        {
            AssistPlayer assistPlayer = prepareList[0];
            prepareList.RemoveAt(0);
            playingList.Add(assistPlayer);
            assistPlayer.Start(currentAssistSprites);
            // The order follows the position in playingList, so later starts get higher orders and
            // draw over earlier ones.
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
        private UII_JudgeMessageAssistScript controller;
        private SpriteRenderer assistRenderer0;
        private SpriteRenderer assistRenderer1;
        public bool Over { get; private set; }
        private Sprite[] currentAssistSprites;
        private int count = 0;
        private float playShift = 0f;

        public AssistPlayer(SpriteRenderer assistRenderer0, SpriteRenderer assistRenderer1, UII_JudgeMessageAssistScript controller)
        {
            this.assistRenderer0 = assistRenderer0;
            this.assistRenderer1 = assistRenderer1;
            this.controller = controller;
        }

        /// <summary>
        /// Shows frame 0 on both renderers and clears the finished flag.
        /// </summary>
        internal void Start(Sprite[] currentAssistSprites)
        {
            if (currentAssistSprites == null)
            {
                return;
            }

            this.currentAssistSprites = currentAssistSprites;
            assistRenderer0.sprite = currentAssistSprites[0];
            assistRenderer1.sprite = currentAssistSprites[0];

            count = 0;
            playShift = 0f;
            Over = false;
        }

        internal void UpdateSortingOrder(int sortingOrder)
        {
            assistRenderer0.sortingOrder = sortingOrder;
            assistRenderer1.sortingOrder = sortingOrder;
        }

        internal void Update(float deltaTime)
        {
            if (Over)
            {
                return;
            }

            // The timer counts down from 0, so the first Update already moves to frame 1. After
            // that, the frames advance about every 0.033 s.
            playShift -= Time.deltaTime;
            if (playShift < 0f)
            {
                playShift = 0.033f;
                count++;
            }

            // Once the frame index passes the last sprite, the player is flagged as over, and the
            // controller recycles it in its next Update.
            if (count < currentAssistSprites.Length)
            {
                assistRenderer0.sprite = currentAssistSprites[count];
                assistRenderer1.sprite = currentAssistSprites[count];
            } else
            {
                Over = true;
            }
        }

        internal void Recycle()
        {
            assistRenderer0.sprite = null;
            assistRenderer1.sprite = null;
            controller.Recycle(this);
        }
    }
}

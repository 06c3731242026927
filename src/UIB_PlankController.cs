/*
 * Spawns decorative planks on both sides and scrolls them downward at songPlayer.SpeedF, reusing
 * them through separate left and right pools. Update counts down a random scroll distance, then
 * spawns a left plank, a right plank or both at one of four start points. It then advances every
 * active plank and recycles those past the bottom line. Each PlankDummy wraps one plank's
 * transforms and renderers: Start places it and sets its random size, Update fades it in and moves
 * it, and Recycle returns it to its side's pool and deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIB_PlankController : MonoBehaviour
{
    public UIB_SongPlayer songPlayer;
    public GameObject plankMakings;
    public int thickness;
    public int minThickness;
    private float distance;
    private List<PlankDummy> plankLeftPrepareList = new List<PlankDummy>();
    private List<PlankDummy> plankRightPrepareList = new List<PlankDummy>();
    private List<PlankDummy> plankList = new List<PlankDummy>();
    public Transform plankStockpile;
    /// <summary>
    /// Four spawn points at height 10000: two X distances, 900 and 1200, each at two depths. The
    /// right list mirrors the left in X, and both lists are indexed by the same random number.
    /// </summary>
    private Vector3[] plankLeftStartPositions = new Vector3[]{
        new Vector3(-900f, 10000f, -30f),
        new Vector3(-900f, 10000f , 57f),
        new Vector3(-1200f, 10000f, -30f),
        new Vector3(-1200f, 10000f, 57f),
    };
    private Vector3[] plankRightStartPositions = new Vector3[]{
        new Vector3(900f, 10000f, -30f),
        new Vector3(900f, 10000f , 57f),
        new Vector3(1200f, 10000f, -30f),
        new Vector3(1200f, 10000f, 57f),
    };
    /// <summary>
    /// Width and height pairs for the display sprite. One is picked when a plank is created and
    /// kept for as long as that plank is reused.
    /// </summary>
    private Vector2[] plankScales = new Vector2[]{
    new Vector2(10000f, 50000f),
    new Vector2(20000f, 60000f),
    new Vector2(40000f, 80000f),
    new Vector2(30000f, 100000f),
    };

    
	void Start ()
    {
    }

    private void PreparePlank()
    {
        for (int index = 0; index < 50; ++index)
        {
            this.CreatPlankDummy(index % 2 == 0).Recycle();
        }
    }
	void Update ()
    {
        distance -= Time.deltaTime * songPlayer.SpeedF;
        if (distance < 0)
        {
            // Integer Random.Range excludes the upper bound, so with thickness 100 and
            // minThickness 20 the next gap is 20 to 179, which averages about thickness.
            distance = Random.Range(minThickness, thickness * 2 - minThickness);
            PlankDummy plankDummy = null;
            int rand = Random.Range(0, plankLeftStartPositions.Length);

            // Indices 0 and 2 spawn a left plank; indices 1 and 3 spawn only a right one.
            bool isLeft = rand % 2 == 0;
            if (isLeft)
            {
                plankDummy = GetPlankDummy(isLeft);
                plankDummy.Start(plankLeftStartPositions[rand]);
                plankList.Add(plankDummy);
            }

            // Integer Random.Range(-1, 1) yields -1 or 0, so after a left plank there is a
            // one-in-two chance of also spawning a right plank at the matching right start point.
            isLeft = isLeft ? (Random.Range(-1, 1) == 0) : false;
            if (!isLeft)
            {
                plankDummy = GetPlankDummy(isLeft);
                plankDummy.Start(plankRightStartPositions[rand]);
                plankList.Add(plankDummy);
            }
        }

        for (int index = 0; index < plankList.Count; ++index)
        {
            plankList[index].Update(Time.deltaTime);
            if (plankList[index].Over)
            {
                plankList[index].Recycle();
                // Steps the index back, so the element shifted into this slot is not skipped.
                plankList.RemoveAt(index--);
            }
        }
	}

    /// <summary>
    /// Takes a random idle plank of the given side rather than the oldest, so plank sizes vary; it
    /// creates one when that side's pool is empty.
    /// </summary>
    private PlankDummy GetPlankDummy(bool isLeft)
    {
        PlankDummy result = null;
        List<PlankDummy> list = isLeft ? plankLeftPrepareList : plankRightPrepareList;
        if (list.Count > 0)
        {
            int rand = Random.Range(0, list.Count);
            result = list[rand];
            list.RemoveAt(rand);
        }
        else
        {
            result = CreatPlankDummy(isLeft);
        }
        return result;
    }

    private PlankDummy CreatPlankDummy(bool isLeft)
    {
        // Builds a root under the stockpile, a rotated plankParent child, and three plankMakings
        // instances (display, top, down) whose renderers are registered with the weather
        // controller.
        Transform trans = new GameObject("UIB_plank").transform;
        trans.parent = plankStockpile;
        Transform parentTrans = new GameObject("plankParent").transform;
        parentTrans.parent = trans;
        Transform plankDisplayTrans = Instantiate(plankMakings).transform;
        plankDisplayTrans.name = "plankDisplay";
        plankDisplayTrans.parent = parentTrans;
        SpriteRenderer plankDisplayRenderer = plankDisplayTrans.GetComponent<SpriteRenderer>();
        Transform plankTopTrans = Instantiate(plankMakings).transform;
        plankTopTrans.name = "plankTop";
        plankTopTrans.parent = parentTrans;
        SpriteRenderer plankTopRenderer = plankTopTrans.GetComponent<SpriteRenderer>();
        Transform plankDownTrans = Instantiate(plankMakings).transform;
        plankDownTrans.name = "plankDown";
        plankDownTrans.parent = parentTrans;
        SpriteRenderer plankDownRenderer = plankDownTrans.GetComponent<SpriteRenderer>();
        songPlayer.weatherController.AddUIBPlankRendder(plankDisplayRenderer, plankTopRenderer, plankDownRenderer);
        // Left planks turn 130° and right ones 50° about Y, mirroring each other around 90°.
        parentTrans.localRotation = Quaternion.Euler(90, isLeft ? 130 : 50, 0);
        plankDisplayTrans.localRotation = Quaternion.Euler(270, 0, 0);
        plankDownTrans.localRotation = Quaternion.Euler(0, 90, 0);
        int scale = Random.Range(0, plankScales.Length);
        Vector2 widthHeight = plankScales[scale];
        plankDisplayTrans.localScale = new Vector3(widthHeight.x, widthHeight.y, 1);
        // The 1500 Y scale of the top and down pieces is replaced by topSize in Start before a
        // plank is shown.
        plankTopTrans.localScale = new Vector3(widthHeight.x, 1500, 1);
        plankDownTrans.localScale = new Vector3(widthHeight.y, 1500, 1);
        return new PlankDummy(trans, isLeft, plankDisplayRenderer, plankTopRenderer, plankDownRenderer, this);
    }

    private void RecycleLeftPlank(PlankDummy plankDummy)
    {
        plankLeftPrepareList.Add(plankDummy);
    }

    private void RecycleRightPlank(PlankDummy plankDummy)
    {
        plankRightPrepareList.Add(plankDummy);
    }

    private class PlankDummy
    {
        private UIB_SongPlayer songPlayer;
        private UIB_PlankController plankController;
        private Transform trans;
        private Transform topTrans;
        private Transform downTrans;
        private SpriteRenderer plankDisplayRenderer;
        private SpriteRenderer plankTopRenderer;
        private SpriteRenderer plankDownRenderer;
        private bool isLeft;

        private float enterShift;
        private float overLine = -200f;
        public bool Over { get; private set; }

        internal PlankDummy(Transform trans, bool isLeft, SpriteRenderer plankDisplayRenderer, SpriteRenderer plankTopRenderer, SpriteRenderer plankDownRenderer, UIB_PlankController plankController)
        {
            this.plankController = plankController;
            this.songPlayer = plankController.songPlayer;
            this.trans = trans;
            this.isLeft = isLeft;
            this.plankDisplayRenderer = plankDisplayRenderer;
            this.plankTopRenderer = plankTopRenderer;
            topTrans = plankTopRenderer.transform;
            this.plankDownRenderer = plankDownRenderer;
            downTrans = plankDownRenderer.transform;
        }

        internal void Start(Vector3 position)
        {
            trans.gameObject.SetActive(true);
            trans.position = position;
            // Random.Range(0, 3) gives 0 to 2, so the size is 1500, 2500 or 3500, negated for left
            // planks; e.g. 1 on the left gives -2500.
            int topSize = (isLeft ? -1 : 1) * ((Random.Range(0, 3) + 1) * 1000 + 500);
            topTrans.localScale = new Vector3(topTrans.localScale.x, topSize, 1);
            downTrans.localScale = new Vector3(downTrans.localScale.x, topSize, 1);
            this.Over = false;
            enterShift = 0f;
        }

        internal void Update(float elapsedTime)
        {
            // Checked before this frame's move, so a plank is flagged in the frame after it
            // crosses the line.
            if (trans.position.y < overLine)
            {
                this.Over = true;
            }
            if (enterShift < 1)
            {
                // Alpha rises with enterShift toward 0.77 over about one second; e.g. enterShift
                // 0.5 gives 0.385. Alpha is written before the increment, so the last value set
                // stays just under 0.77.
                float rtShift = enterShift / 1;
                Color color = plankDisplayRenderer.color;
                color.a = rtShift * 0.77f;
                plankDisplayRenderer.color = color;
                color = plankTopRenderer.color;
                color.a = rtShift * 0.77f;
                plankTopRenderer.color = color;
                color = plankDownRenderer.color;
                color.a = rtShift * 0.77f;
                plankDownRenderer.color = color;
                enterShift += Time.deltaTime;
            }
            trans.Translate(0f, elapsedTime * -songPlayer.SpeedF, 0);
        }

        internal void Recycle()
        {
            // isLeft is fixed at creation, so a plank always returns to the pool of the side it
            // was built and rotated for.
            if (isLeft)
            {
                plankController.RecycleLeftPlank(this);
            }
            else
            {
                plankController.RecycleRightPlank(this);
            }
            trans.gameObject.SetActive(false);
        }
    }
}

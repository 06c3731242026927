/*
 * Scrolls the song-select camera in whole steps along a fixed vector, driven by arrow keys,
 * gamepad buttons, taps, long presses, drags and swipes. Every move either runs the MovingCamera
 * coroutine or writes the camera position directly while dragging. Each path first calls
 * StopAllCoroutines, so only one move runs at a time. Update turns the camera position into a
 * signed step count every frame and reports each change to the select controller. targetOffset
 * holds the step where the current move should end, and Start must run before input because it
 * sets the anchor, the interval and the offsets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoveSongScript : MonoBehaviour {
    //索歌界面
    public SelectSongController selectSongController;
    //摄像机位置
    public Transform cameraTrans;
    //摄像机基点位置
    private Vector3 cameraAchP;
    //手势捕捉器
    public GameObject gesturesObject;
    //曲目间隔距离
    private float songInterval;
    //偏移值
    private int targetOffset;
    //上一帧偏移值
    private int lastFramOffset;
    //当前偏移值
    private int currentOffset;
    //移动速度参数
    private float vAddition;
    //已经长按
    private bool longPressed;
    //拖动进度
    private float dragPrograss;
    //移动基点摄像机位置
    private Vector3 onDrgCamP;
    //拖动操作时间偏离量
    private float dragShift;
    //拖动时接触点识别
    private int dragFingerIndex = -1;
    //拖动操作等待时间
    private float dragWait=0.15f;
    //是否正在拖动
    private bool draging;
    //拖动起始偏移值
    private int dragStartOffset;
    //是否为滑动操作
    private bool swiping;
    //是否有过一次滑动操作
    private bool thisSwiped;
    //上一次滑动速度
    private float lastSwipingSpeed;
    //曲目移动方向位置
    private Vector3 songIntervalPosition = new Vector3(860, 440, 570);
    //选定曲目区域
    private float[] selectSongArea = new float[4];
    //修改设置键
    internal bool InModNoMove = false;
    //选曲状态下
    internal bool SelectingSong = false;
    //可以主动操作
    internal bool ButtonCanUsing = false;

    //当前曲目偏移值
    internal int CurrentOffset
    { get { return currentOffset; } }

    /// <summary>
    /// Runs once. The anchor starts at the camera's scene position and is raised 2000 units in y
    /// for hard mode. songInterval is the length of songIntervalPosition, about 1121.65 since
    /// 860²+440²+570² = 1258100. vAddition scales fling speed by screen density: 1.5 at 160 dpi and
    /// about 1.14 at 480 dpi.
    /// </summary>
    private void Start () {
        InModNoMove = false;
        //更新摄像机位置信息
        cameraAchP = cameraTrans.position;
        //按难易度更新摄像机基点位置
        cameraAchP += (selectSongController.isHard ? 1 : 0) * new Vector3(0, 2000, 0);
        //计算两曲目间隔距离
        songInterval = Vector3.Distance(Vector3.zero,songIntervalPosition);
        //计算选中曲目区域
        selectSongArea[0] = Screen.width / 4;
        // Indices 0 and 1 bound x and indices 2 and 3 bound y, marking the middle half of the
        // screen; on 1920x1080 that is x 480..1440 and y 270..810, with integer division done
        // before the value is stored as a float.
        selectSongArea[1] = Screen.width * 3 / 4;
        selectSongArea[2] = Screen.height / 4;
        selectSongArea[3] = Screen.height * 3 / 4;
        //根据屏幕密度计算速度系数
        vAddition = 1.5f - (Screen.dpi - 160f) / 880f;
        //按当前数值更新摄像机位置
        cameraTrans.position = GetTargetPosition(selectSongController.songIndex);
        // Signed step distance: the length from the anchor to the camera, negated when the camera
        // has lower x than the anchor. currentOffset is still 0 here, so the camera sits at anchor
        // plus songIndex steps and rounding gives songIndex back.
        float v = Vector3.Distance(cameraAchP, cameraTrans.position) * Mathf.Sign(cameraTrans.position.x - cameraAchP.x);
        //计算当前偏移值以及上一帧偏移值
        currentOffset = (int)Mathf.Round(v / songInterval);
        // Making the last-frame and target values equal keeps the first Update from reporting a
        // move to the controller.
        lastFramOffset = currentOffset;
        //计算目标偏移值
        targetOffset = currentOffset;
    }

    //从设置返回按其他曲目刷新
    public void ResetStart(int offsetIndex)
    {
        // Cancels any running move so it cannot overwrite the new position; GetTargetPosition adds
        // offsetIndex to the offset still stored before this reset.
        StopAllCoroutines();
        //更新摄像机位置
        cameraTrans.position = GetTargetPosition(offsetIndex);
        float v = Vector3.Distance(cameraAchP, cameraTrans.position) * Mathf.Sign(cameraTrans.position.x - cameraAchP.x);
        //更新当前偏移值以及上一帧偏移值
        currentOffset = (int)Mathf.Round(v / songInterval);
        lastFramOffset = currentOffset;
        //更新目标偏移值
        targetOffset = currentOffset;
    }

    /// <summary>
    /// Keys and gamepad buttons are read only when the controller is not moving, buttons are usable
    /// and no finger touches the screen; the offset tracking at the end runs every frame
    /// regardless.
    /// </summary>
    private void Update () {
        if (!selectSongController.Moving)
        {
            if (ButtonCanUsing)
            {
                //没有选择曲目状态下
                if (!SelectingSong)
                {
                    if (Input.touchCount == 0)
                    {
                        if (Input.GetKeyDown(KeyCode.LeftArrow)||Input.GetButtonDown("jb11")){
                            ClickToMoveOneLeft(true);
                        }
                        else if (Input.GetKeyDown(KeyCode.RightArrow)||Input.GetButtonDown("jb9")){
                            ClickToMoveOneLeft(false);
                        }
                        else if (Input.GetKeyDown(KeyCode.Escape)||Input.GetButtonDown("jb0")){
                            selectSongController.AccountExit();
                        }
                    }
                }
                //选择曲目状态下
                else if (selectSongController.eventSystem.enabled)
                {
                    if (Input.GetKeyDown(KeyCode.Escape)||Input.GetButtonDown("jb0"))
                    {
                        selectSongController.BackToSelectSong();
                    }
                }
            }
        }
        // Closes the help overlay on Escape or jb0 only while its background color is exactly
        // black, independent of the checks above.
        if (selectSongController.selectSpeedScript.helpeBgImage)
        {
            if (selectSongController.selectSpeedScript.helpeBgImage.color == Color.black)
            {
                if (Input.GetKeyDown(KeyCode.Escape)||Input.GetButtonDown("jb0"))
                {
                    selectSongController.selectSpeedScript.CancleHelp();
                }
            }
        }
        // Repeats the signed step measure from Start each frame, so moves made by coroutines or
        // drags are seen as whole-step changes.
        float v = Vector3.Distance(cameraAchP, cameraTrans.position) * Mathf.Sign(cameraTrans.position.x - cameraAchP.x);
        //更新当前偏移值
        currentOffset = Mathf.RoundToInt(v / songInterval);
        //滑动数量与上一帧数值不一致时，进行偏移
        if (lastFramOffset != currentOffset)
        {
            // Sends the signed number of steps crossed since last frame; going from 2 to 4 in one
            // frame sends 2.
            selectSongController.MoveBySong(currentOffset - lastFramOffset);
            lastFramOffset = currentOffset;
            //当前偏移值与目标偏移值一致，且不处于拖动状态下时，进行自身移动指令
            if (currentOffset == targetOffset && !draging)
            {
                // Called only when the step just reached is the planned end of the move and no
                // drag is active.
                selectSongController.MoveAsideSong();
            }
        }
    }

    //点击进行单次滑动
    public void ClickToMoveOneLeft(bool left)
    {
        //正在较难选择不能进行以下操作
        if (!selectSongController.difficultButtonBreatheScript.enabled)
        {
            // No move while the difficulty button's breathing script is disabled.
            return;
        }
        //计算动画
        selectSongController.MoveSongStart();
        // Left is one step of -1 and right +1, animated over 3 seconds of accumulated deltaTime.
        StopAllCoroutines();
        //滑动
        StartCoroutine(MovingCamera(3, left ? -1 : 1, false));
    }

    // 单指接触在屏幕上
    void OnFingerDown()
    {
        //长按判定先否
        longPressed = false;
    }
    // 点击
    void OnTap(TapGesture gesture)
    {
        //长按
        if (longPressed)
        {
            selectSongController.MoveAsideSong();
        }
            //短按
        else
        {
            //当前点击选中在屏幕范围内
            if (selectSongArea[0] < gesture.Position.x && gesture.Position.x < selectSongArea[1] && selectSongArea[2] < gesture.Position.y && gesture.Position.y < selectSongArea[3])
            {
                // Refreshes currentOffset from the camera position before comparing it with
                // targetOffset, because a move may still be running.
                Update();
                //需要进行滑动操作
                if (CurrentOffset != targetOffset)
                {
                    // An unfinished move is replaced by one that settles on the nearest whole step
                    // (offset 0) over 1 second before the song is selected.
                    StopAllCoroutines();
                    swiping = false;
                    StartCoroutine(MovingCamera(1, 0, false));
                    selectSongController.MoveAsideSong();
                }
                selectSongController.SelectCurrentSong();
            }
            //不处于修改模式
            else if(!(InModNoMove))
            {
                //左右滑动
                if(Screen.height / 6 < gesture.Position.y && gesture.Position.y < Screen.height * 5 / 6)
                {
                    // Side taps count only in the middle two thirds of the height; on a 1920-wide
                    // screen x below 384 steps left and x above 1536 steps right.
                    if (gesture.Position.x < Screen.width / 5)
                    {
                        ClickToMoveOneLeft(true);
                    }
                    //右滑动
                    else if (gesture.Position.x > Screen.width * 4 / 5)
                    {
                        ClickToMoveOneLeft(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the press as long, so the tap that follows calls MoveAsideSong instead of selecting,
    /// and settles an unfinished move on the nearest step over 2 seconds.
    /// </summary>
    void OnLongPress(LongPressGesture gesture)
    {
        //执行长按后操作
        longPressed = true;
        dragShift = 0;
        //需要进行滑动
        if (longPressed && CurrentOffset != targetOffset)
        {
            StopAllCoroutines();
            swiping = false;
            StartCoroutine(MovingCamera(2, 0, false));
        }
    }

    /// <summary>
    /// Only the finger that started the drag is followed, and dragFingerIndex is -1 when no drag is
    /// tracked. The camera follows the finger only after 0.15 seconds of Updated phases.
    /// </summary>
    void OnDrag(DragGesture gesture)
    {
        //选曲界面不执行效果
        if (InModNoMove)
        {
            return;
        }
        //获得拖动触点
        FingerGestures.Finger finger = gesture.Fingers[0];
        //拖动开始时
        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            dragFingerIndex = finger.Index;
            dragPrograss = 0;
            //清空滑动操作记录
            thisSwiped = false;
            //清空拖动状态
            draging = false;
            dragShift = 0;
        }
        //检查触点
        else if (finger.Index == dragFingerIndex)
        {
            //拖动中时
            if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                //拖动操作等待
                if (dragShift < dragWait && !draging)
                {
                    // Only the deltaTime of Updated frames counts toward dragWait, so a drag
                    // shorter than that never takes over the camera.
                    dragShift += Time.deltaTime;
                    if (dragShift >= dragWait)
                    {
                        //进行拖动
                        draging = true;
                        StopAllCoroutines();
                        swiping = false;
                        selectSongController.MoveSongStart();
                        // The position and step count at the moment dragging begins are the base
                        // for following the finger and for the snap decision at release.
                        onDrgCamP = cameraTrans.position;
                        dragStartOffset = currentOffset;
                    }
                }

                //拖动状态中，计算拖动相关效果
                if (draging)
                {
                    // Converts pixels to steps: at 160 dpi each pixel is 0.0041 step, so about 244
                    // pixels of leftward motion move one step forward; the factor shrinks by
                    // 6.25e-6 per extra dpi.
                    dragPrograss += -gesture.DeltaMove.x * (0.0041f - (Screen.dpi - 160f) * 6.25e-06f);
                    cameraTrans.position = onDrgCamP + dragPrograss * songIntervalPosition;
                }
            }
            //拖动结束
            else
            {
                //拖动结束时间处于滑动操作等待时间内
                if (!thisSwiped)
                {
                    // Runs only if no swipe arrived since the drag started, since OnSwipe sets
                    // thisSwiped and starts its own fling. Speed is the last frame's horizontal
                    // pixel delta over deltaTime, and above 3000 it becomes a fling.
                    float v = -gesture.DeltaMove.x / Time.deltaTime;
                    if (Mathf.Abs(v) > 3000f)
                    {
                        MoveCameraByVelocity(v);
                    }
                    else
                    {
                        StopAllCoroutines();
                        //当前位置偏移值
                        float songPixOffsetValue = Vector3.Distance(cameraAchP, cameraTrans.position) * Mathf.Sign(cameraTrans.position.x - cameraAchP.x);
                        //当前偏移值
                        float songPixOffsetIndex = (songPixOffsetValue - dragStartOffset * songInterval) / songInterval;
                        // Keeps the signed fractional part of the steps moved since the drag
                        // began: 1.3 gives 0.3 and offset +1, while -0.7 gives 0.7 and offset -1.
                        // Between 0.05 and 0.5 moves one step that way over 8 seconds; any other
                        // value settles back over 5.
                        songPixOffsetIndex -= (int)songPixOffsetIndex;
                        int offset = (int)Mathf.Sign(songPixOffsetIndex);
                        songPixOffsetIndex = Mathf.Abs(songPixOffsetIndex);
                        //当前进度在滑动起始点处
                        if (0.05f < songPixOffsetIndex && songPixOffsetIndex < 0.5f)
                        {
                            //非直接滑动时计算滑动动作
                            if (!draging)
                            {
                                selectSongController.MoveSongStart();
                            }
                            //滑动
                            StartCoroutine(MovingCamera(8, offset, false));
                        }
                        //当前进度在滑动起始点外
                        else
                        {
                            //回滚
                            StartCoroutine(MovingCamera(5, 0, false));
                            selectSongController.MoveAsideSong();
                        }
                    }
                }
                //清空拖动菜状态
                dragFingerIndex = -1;
                // Reset on every end phase, so the next drag must start again and wait dragWait.
                draging = false;
            }
        }
    }
    /// <summary>
    /// Vertical swipes are ignored. Speed is at least 3000, with its sign opposite to the
    /// horizontal move, so a leftward swipe is positive.
    /// </summary>
    void OnSwipe(SwipeGesture gesture)
    {
        //在设置界面下不执行
        if (InModNoMove)
        {
            return;
        }

        if ((gesture.Direction == FingerGestures.SwipeDirection.Up || gesture.Direction == FingerGestures.SwipeDirection.Down))
            return;

        thisSwiped = true;
        float v = Mathf.Sign(-gesture.Move.x) * (gesture.Velocity < 3000f ? 3000f : gesture.Velocity);

        //滑动操作中，再次滑动时增加一定的速度
        if (swiping && Mathf.Sign(lastSwipingSpeed) == Mathf.Sign(v))
        {
            // A repeated same-direction swipe during a fling adds speed that grows with the steps
            // still to go; with 2 remaining it adds sqrt(2·5400000)·0.5 ≈ 1643.
            float v_value = Mathf.Sqrt(Mathf.Abs(targetOffset - currentOffset) * 5400000) * 0.5f;
            v += Mathf.Sign(v) * v_value;
        }

        lastSwipingSpeed = v;
        MoveCameraByVelocity(v);
    }

    //在选择界面中根据难易度进行操作
    internal void ChangeDifficultly()
    {
        // Shifts the anchor 2000 units up when isHard is true and down otherwise, disables the
        // gesture object, and moves the camera over 3 seconds to the same step on the new anchor.
        bool isHard = selectSongController.isHard;
        cameraAchP += (isHard ? 1 : -1) * new Vector3(0, 2000, 0);
        gesturesObject.SetActive(false);
        StopAllCoroutines();
        StartCoroutine(MovingCamera(3, 0, false));
    }

    //依照速度计算滑动
    private void MoveCameraByVelocity(float velocity)
    {
        //进行速度换算
        //速度调整
        float v = Mathf.Abs(velocity * vAddition);
        //速度上限
        v =v > 6300f ? 6300f : v;
        //最大动画时间
        int time = 441;
        //动画时间系数
        float timecoefficient = v / time*1.3f;
        // At 160 dpi a velocity of 4000 becomes 6000, giving a duration of 6000/441·1.3 ≈ 17.7 and
        // a distance of 6000²/882 ≈ 40816. Dividing by 9000 and truncating gives 4 steps. The 6300
        // cap limits a fling to 5 steps, and a duration below 1 is raised to 1.
        timecoefficient = timecoefficient < 1 ? 1 : timecoefficient;
        //计算偏移距离
        float addOffset = v * v / (2 * time);
        //偏移数量
        int offset = (int)(Mathf.Sign(velocity) * addOffset / 9000f);

        // A scaled speed under about 2817 yields no whole step, so MoveAsideSong is called instead
        // of MoveSongStart.
        if (offset != 0)
        {
            selectSongController.MoveSongStart();
        }
        else
        {
            selectSongController.MoveAsideSong();
        }

        StopAllCoroutines();
        StartCoroutine(MovingCamera(timecoefficient, offset, true));
    }

    /// <summary>
    /// Sets targetOffset first so Update can tell when the last step is reached. Interpolates from
    /// the start position by elapsed deltaTime over moveTime through the SimpleTween curve, then
    /// sets the target exactly, so a moveTime of 0 or less jumps straight there.
    /// </summary>
    private IEnumerator MovingCamera(float moveTime, int offset, bool swip)
    {
        //滑动计算
        swiping = swip ? true : false;
        //计算目标偏移数值
        targetOffset = CurrentOffset + offset;

        Vector3 startPosition = cameraTrans.position;
        Vector3 targetPosition = GetTargetPosition(offset);

        {
            //当前进度量
            float moveShift = 0;
            while (moveShift < moveTime)
            {
                //计算当前位置
                float progress = moveShift / moveTime;
                cameraTrans.position = Vector3.Lerp(startPosition, targetPosition, Musync.SimpleTween.PowFastInSlowOut(27, progress));
                // Waits one frame; deltaTime is added after the wait, so the first frame shows
                // progress 0.
                yield return 0;
                moveShift += Time.deltaTime;
            }
        }

        //以上量计算结束，结算摄像机位置
        cameraTrans.position = targetPosition;
        // Reached only when the move completes; a stopped coroutine skips this, and its callers
        // clear swiping themselves.
        swiping = false;
    }

    //计算目标位置
    //计算规则：摄像机起始位置 + (当前偏移值 + 目标偏移值) * 单曲偏移量
    Vector3 GetTargetPosition(int offset)
    {
        // Counts from the step last measured by Update or Start, so offset 0 settles on the
        // nearest whole step and ±1 moves one step from there.
        return cameraAchP + (CurrentOffset + offset) * songIntervalPosition;
    }
}

/*
 * Keeps static input state shared by a play scene: Reset binds the scene's ITouchResponse and
 * clears everything, then each frame UpdateTouchs turns touches into FingerTouch objects and
 * UpdateButtons does the same for gamepad buttons. A new finger is stored by fingerId, appended to
 * the list of the screen half where it began, and handed to the response; later phases update that
 * same object until the finger ends. Note scripts poll GetFingerTouchs or
 * GetFingerTouchButtonsByTrack and read onScreen to decide whether a hold continues.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 触摸与按键输入：把屏幕上的手指交给游戏场景判定，并记录每半屏按住的手指
/// </summary>
public static class TouchButtonClass
{
    /// <summary>
    /// 接收新按下手指的场景（由它按左右半屏选择轨道）
    /// </summary>
    public interface ITouchResponse
    {
        void AddTouch(FingerTouch fingerTouch);
    }

    /// <summary>
    /// 一根手指：按下后一直是同一个对象，抬起时 onScreen 变为 false
    /// </summary>
    public class FingerTouch
    {
        public Touch touch;
        public bool onScreen;
    }

    /// <summary>
    /// 各轨道对应的手柄按键（0 号不用）
    /// </summary>
    public static string[] ButtonNamesByTrack = { "", "jb0", "jb1", "jb2", "jb3", "jb4", "jb5", "jb6", "jb7" };

    static ITouchResponse touchResponse;
    static readonly Dictionary<int, FingerTouch> fingersById = new Dictionary<int, FingerTouch>();
    // 左半屏（1-4轨）与右半屏（5-8轨）上按住的手指，按按下先后排列
    static readonly List<FingerTouch>[] fingersByHalf = { new List<FingerTouch>(), new List<FingerTouch>() };
    static readonly FingerTouch[] buttonTouchs = new FingerTouch[9];

    public static void Reset(ITouchResponse response)
    {
        touchResponse = response;
        fingersById.Clear();
        fingersByHalf[0].Clear();
        fingersByHalf[1].Clear();
        for (int i = 0; i < buttonTouchs.Length; i++) buttonTouchs[i] = null;
    }

    /// <summary>
    /// Splits at half the current resolution's width in integer pixels; for a width of 1920, any x
    /// below 960 is half 0.
    /// </summary>
    static int Half(Vector2 position)
    {
        return position.x < Screen.currentResolution.width / 2 ? 0 : 1;
    }

    public static void UpdateTouchs()
    {
        foreach (var touch in Input.touches)
        {
            FingerTouch fingerTouch;
            if (touch.phase == TouchPhase.Began)
            {
                fingerTouch = new FingerTouch { touch = touch, onScreen = true };
                fingersById[touch.fingerId] = fingerTouch;
                // A finger stays in the half where it began, even if it later slides across the
                // middle.
                fingersByHalf[Half(touch.position)].Add(fingerTouch);
                if (touchResponse != null) touchResponse.AddTouch(fingerTouch);
            }
            else if (fingersById.TryGetValue(touch.fingerId, out fingerTouch))
            {
                fingerTouch.touch = touch;
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    fingerTouch.onScreen = false;
                    fingersById.Remove(touch.fingerId);
                    // Removing it from both lists avoids having to recompute which half it began
                    // in.
                    fingersByHalf[0].Remove(fingerTouch);
                    fingersByHalf[1].Remove(fingerTouch);
                }
            }
        }
    }

    /// <summary>
    /// 按下手柄按键：交给场景的 AddButton(轨道)
    /// </summary>
    public static void UpdateButtons()
    {
        for (int track = 1; track < ButtonNamesByTrack.Length; track++)
        {
            bool down = Input.GetButtonDown(ButtonNamesByTrack[track]);
            // A button that has been pressed once has its held state refreshed every frame, so
            // onScreen turns false on release while the object is kept for reuse.
            if (buttonTouchs[track] != null) buttonTouchs[track].onScreen = Input.GetButton(ButtonNamesByTrack[track]);
            if (!down) continue;
            if (buttonTouchs[track] == null) buttonTouchs[track] = new FingerTouch { onScreen = true };
            // AddButton is found by reflection as a public method on the response's runtime type
            // and called with the track; a response without such a method gets no button presses.
            var addButton = touchResponse == null ? null : touchResponse.GetType().GetMethod("AddButton");
            if (addButton != null) addButton.Invoke(touchResponse, new object[] { track });
        }
    }

    /// <summary>
    /// 该轨道所在半屏上按住的手指（最后一个是最新按下的）
    /// </summary>
    public static List<FingerTouch> GetFingerTouchs(int track)
    {
        // Tracks 1–4 map to the left list and 5–8 to the right; the live list is returned, so a
        // caller that keeps it sees later presses and releases.
        return fingersByHalf[track < 5 ? 0 : 1];
    }

    public static FingerTouch GetFingerTouchButtonsByTrack(int track)
    {
        return buttonTouchs[track];
    }

    public static int GetTouchNumber()
    {
        return fingersById.Count;
    }
}

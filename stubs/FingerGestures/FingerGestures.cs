// Stand-in for FingerGestures: the gesture types MoveSongScript reads, and one recognizer component that turns
// the first touch of Input into the messages FingerGestures sends (OnFingerDown, OnTap, OnLongPress, OnDrag,
// OnSwipe) to its target object.
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
    public enum SwipeDirection { Right, Left, Up, Down }

    public class Finger
    {
        public int Index { get; internal set; }
    }

    public interface IFingerList
    {
        Finger this[int index] { get; }
    }

    internal class FingerList : IFingerList
    {
        readonly Finger finger;
        public FingerList(Finger finger) { this.finger = finger; }
        public Finger this[int index] { get { return finger; } }
    }

    const float MoveTolerance = 10f, LongPressDuration = 0.8f, SwipeMinDistance = 50f, SwipeMaxDuration = 0.5f;

    /// <summary>The object whose scripts receive the gesture messages (this one when not set).</summary>
    public GameObject target;
    Vector2 start, last;
    float heldTime;
    bool down, moved, longPressed;
    int fingerId;

    void Update()
    {
        if (Input.touchCount == 0) return;
        // Only touch 0 is read, so every gesture has one finger, whereas FingerGestures tracks
        // several fingers at once.
        var touch = Input.GetTouch(0);
        var fingers = new FingerList(new Finger { Index = touch.fingerId });
        if (touch.phase == TouchPhase.Began)
        {
            down = true; moved = false; longPressed = false; heldTime = 0;
            start = last = touch.position; fingerId = touch.fingerId;
            Send("OnFingerDown");
            return;
        }
        if (!down || touch.fingerId != fingerId) return;
        heldTime += Time.deltaTime;
        var delta = new Vector2(touch.position.x - last.x, touch.position.y - last.y);
        last = touch.position;
        if (!moved && Vector3.Distance(touch.position, start) > MoveTolerance)
        {
            moved = true;
            Send("OnDrag", new DragGesture { Fingers = fingers, Position = touch.position, Phase = ContinuousGesturePhase.Started });
        }
        bool ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
        var move = new Vector2(touch.position.x - start.x, touch.position.y - start.y);
        // A quick move is a swipe, recognized as the finger lifts and sent before the drag ends.
        if (ended && moved && move.x * move.x + move.y * move.y >= SwipeMinDistance * SwipeMinDistance && heldTime <= SwipeMaxDuration)
            Send("OnSwipe", new SwipeGesture
            {
                Fingers = fingers, Position = touch.position, Move = move,
                Velocity = Mathf.Sqrt(move.x * move.x + move.y * move.y) / Mathf.Max(heldTime, Time.deltaTime),
                Direction = Mathf.Abs(move.x) >= Mathf.Abs(move.y) ? (move.x > 0 ? SwipeDirection.Right : SwipeDirection.Left) : (move.y > 0 ? SwipeDirection.Up : SwipeDirection.Down)
            });
        if (moved)
            Send("OnDrag", new DragGesture { Fingers = fingers, Position = touch.position, DeltaMove = delta, Phase = ended ? ContinuousGesturePhase.Ended : ContinuousGesturePhase.Updated });
        else if (!longPressed && heldTime >= LongPressDuration)
        {
            longPressed = true;
            Send("OnLongPress", new LongPressGesture { Fingers = fingers, Position = touch.position });
        }
        if (!ended) return;
        down = false;
        if (!moved) Send("OnTap", new TapGesture { Fingers = fingers, Position = touch.position });
    }

    void Send(string message, params object[] args)
    {
        foreach (var c in (target ? target : gameObject).GetComponents<MonoBehaviour>()) Engine.Send(c, message, args);
    }
}

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public class Gesture
{
    public FingerGestures.IFingerList Fingers { get; internal set; }
    public Vector2 Position { get; internal set; }
}

public class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase { get; internal set; }
}

public class TapGesture : Gesture { }
public class LongPressGesture : Gesture { }

public class DragGesture : ContinuousGesture
{
    public Vector2 DeltaMove { get; internal set; }
}

public class SwipeGesture : Gesture
{
    public FingerGestures.SwipeDirection Direction { get; internal set; }
    public Vector2 Move { get; internal set; }
    public float Velocity { get; internal set; }
}

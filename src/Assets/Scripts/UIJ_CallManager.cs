/*
 * Publishes a static instance and, one frame after start, raises OnStatusChange with Status.random
 * so subscribed UIJ_DaCallBang objects begin swinging.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIJ_CallManager : MonoBehaviour
{
    public static UIJ_CallManager Instance;
    public static List<UIJ_DaCallBang> calls;
    public static System.Action<Status> OnStatusChange;

    public UIJ_CallManager()
    {
    }

    private void Awake()
    {
        Instance = this;
    }

    private IEnumerator Start()
    {
        // Waiting one frame lets objects that subscribe in their own Start register before the
        // event fires.
        yield return null;

        print("Begin Random");
        OnStatusChange(Status.random);
    }
}

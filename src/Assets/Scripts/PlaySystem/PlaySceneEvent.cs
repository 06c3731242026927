/*
 * Static play-scene lifecycle callbacks; ClearAllEvent drops every subscriber, so components must
 * subscribe again.
 */
using System;
using UnityEngine;

public class PlaySceneEvent
{
    public static Action OnInit;
    public static Action<PlayInfo> OnBeginPlay;
    public static Action<PlayInfo> OnPlayTick;

    public static void ClearAllEvent() {
        OnInit = null;
        OnBeginPlay = null;
        OnPlayTick = null;
    }
}

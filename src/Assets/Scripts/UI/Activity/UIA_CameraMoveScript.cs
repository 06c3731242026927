/*
 * Moves the main camera sideways and tilts it as notes shift the play area between tracks, and
 * brings it home once the shifts are undone. MoveAndAnchor opens a shift and adds to a track
 * anchor, and PositionA closes shifts. Each starts a coroutine that pans x, y and rotation, while
 * Update separately eases z toward the near or far stand depth. SetStand blocks new shifts but not
 * returns.
 */
using System.Collections;
using UnityEngine;

public class UIA_CameraMoveScript : MonoBehaviour
{
    private Transform cameraTrans;
    /// <summary>
    /// Count of open shifts; above zero Update aims at positionB's depth, otherwise at positionA's.
    /// </summary>
    private int subInB;
    private float upDownShift;
    private int moveAnchor;
    private Vector3 anchorPoint = new Vector3(0f, 1640.5f, 551.9f);
    private Vector3 positionA = new Vector3(0, -700, -300f);
    private Vector3 positionB = new Vector3(0, -700, -259.2f);
    private float defaultMoveTime = 0.3f;
    private float moveOffsetX = -40.8f;
    private bool canMove = true;

    private void Start()
    {
        cameraTrans = Camera.main.transform;
    }

    internal void SetStand()
    {
        canMove = false;
    }

    private void Update()
    {
        if (upDownShift < defaultMoveTime)
        {
            upDownShift += Time.deltaTime;
            float pro = upDownShift / defaultMoveTime;
            Vector3 cameraPosition = cameraTrans.position;
            float stand = subInB > 0 ? positionB.z : positionA.z;
            cameraTrans.position = new Vector3(cameraPosition.x, cameraPosition.y, Mathf.Lerp(cameraPosition.z, stand, pro));
        }
    }

    public void PositionA(int returnTrack, int returnCount)
    {
        moveAnchor += returnTrack;
        // The anchor is clamped to -4..4, so repeated shifts cannot push the camera past the
        // outermost position.
        moveAnchor = moveAnchor < -4 ? -4 : moveAnchor > 4 ? 4 : moveAnchor;
        subInB -= returnCount;
        if (subInB < 1)
        {
            moveAnchor = 0;
            subInB = 0;
            upDownShift = 0f;
            StopAllCoroutines();
            StartCoroutine(MovingCamera(positionA, defaultMoveTime));
        }
    }

    public void MoveAndAnchor(int disTrack, long moveTimeL)
    {
        if (!canMove)
        {
            return;
        }
        // Depth easing restarts only for the first open shift, so stacked shifts do not replay the
        // zoom.
        upDownShift = subInB > 0 ? upDownShift : 0f;
        subInB++;
        moveAnchor += disTrack;
        moveAnchor = moveAnchor < -4 ? -4 : moveAnchor > 4 ? 4 : moveAnchor;

        Vector3 targetPosition = new Vector3(moveAnchor * moveOffsetX, 0f, 0f) + positionB;
        // Anchors beyond ±1 are spaced more tightly. Anchor 3 gives x = 2.0 * -40.8 = -81.6
        // instead of -122.4, and because moveOffsetX is negative, positive anchors move toward
        // negative x.
        switch (moveAnchor)
        {
            case -4:
                targetPosition = new Vector3(-2.5f * moveOffsetX, 0f, 0f) + positionB;
                break;
            case -3:
                targetPosition = new Vector3(-2.0f * moveOffsetX, 0f, 0f) + positionB;
                break;
            case -2:
                targetPosition = new Vector3(-1.5f * moveOffsetX, 0f, 0f) + positionB;
                break;
            case 2:
                targetPosition = new Vector3(1.5f * moveOffsetX, 0f, 0f) + positionB;
                break;
            case 3:
                targetPosition = new Vector3(2.0f * moveOffsetX, 0f, 0f) + positionB;
                break;
            case 4:
                targetPosition = new Vector3(2.5f * moveOffsetX, 0f, 0f) + positionB;
                break;
        }

        // moveTimeL is scaled by 1e-7 to seconds and floored at 0.3; for example, 2,000,000 gives
        // 0.2, which is raised to 0.3.
        float moveTime = moveTimeL * 0.0000001f;
        moveTime = moveTime > defaultMoveTime ? moveTime : defaultMoveTime;
        StopAllCoroutines();
        StartCoroutine(MovingCamera(targetPosition, moveTime));
    }

    private IEnumerator MovingCamera(Vector3 targetPosition, float moveTime)
    {
        Vector3 startPosition = cameraTrans.position;
        Quaternion startRotation = cameraTrans.rotation;
        Quaternion targetRotation = CalculateRotation(targetPosition);

        float moveShift = 0f;
        while (moveShift < moveTime)
        {
            float progress = moveShift / moveTime;
            // Moves under 0.5 s lerp from the current pose each frame and ease out quickly; longer
            // moves lerp linearly from the start pose. z is kept so that Update controls depth
            // until the final snap.
            Vector3 newPosition = Vector3.Lerp(moveTime < 0.5f ? cameraTrans.position : startPosition, targetPosition, progress);
            newPosition.z = cameraTrans.position.z;
            cameraTrans.position = newPosition;
            cameraTrans.rotation = Quaternion.Lerp(moveTime < 0.5f ? cameraTrans.rotation : startRotation, targetRotation, progress);
            yield return 0;
            moveShift += Time.deltaTime;
        }
        cameraTrans.position = targetPosition;
        cameraTrans.rotation = targetRotation;
    }

    private Quaternion CalculateRotation(Vector3 targetPosition)
    {
        float targetRotationX = Mathf.Atan2(anchorPoint.z - targetPosition.z, anchorPoint.y - targetPosition.y) * 57.29578f + 270f;
        float targetRotationY = Mathf.Atan2(anchorPoint.x - targetPosition.x, anchorPoint.y - targetPosition.y);
        // Pitch is the y-z angle to anchorPoint in degrees plus 270. Roll is -2 degrees per anchor
        // step, so anchor 3 gives -6, and a return is level because PositionA clears the anchor
        // first.
        return Quaternion.Euler(new Vector3(targetRotationX, targetRotationY, -2 * moveAnchor));
    }
}

/*
 * Scrolls a column of tunnel segments downward along Y at the song player's SpeedF. Segments that
 * fall below overLine are disabled into a cache, and the column is refilled until its top reaches
 * startDistance. Segments are spaced thickness apart. Each new segment is taken from the front of
 * the cache or built from six randomly picked prefab pieces with fixed local positions, rotations
 * and alpha values.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIJ_TunnelController : MonoBehaviour
{
    public UIJ_SongPlayer songPlayer;
    public GameObject[] tunnelPrefabs;
    public Transform tunnelStockpile;
    private List<Transform> tunnelCaches;
    private List<Transform> tunnelList;
    private const float thickness = 1180f;
    private const float overLine = -300f;
    private float distance;
    private Vector3[] UI_B_Position = new Vector3[]{ new Vector3(   -100,  -650,   70), new Vector3(-360, -650, -30), new Vector3(   -200, -650, -335), new Vector3(    100, -650,   70), new Vector3( 360, -650, -30), new Vector3(    200, -650, -335) };
    private Vector3[] UI_B_EulerAngles = new Vector3[]{ new Vector3(0f, 160f, 90f),  new Vector3(0f, 160f, 90f), new Vector3(0f, 200f, 90f), new Vector3(0f,  20f, 90f), new Vector3(0f,  20f, 90f), new Vector3(0f, 340f, 90f) };
    private float[] UI_B_Alpha = new float[]{ 0.58f, 0.9f, 0.8f, 0.58f, 0.9f, 0.8f };
    public float startDistance = 10000f;

    private void Start()
    {
        this.tunnelCaches = new List<Transform>();
        this.tunnelList = new List<Transform>();
        // Start lays segments from overLine upward in thickness steps. With the defaults these are
        // at -300, 880, 2060 and so on up to 9140, nine segments in all.
        this.distance = overLine;
        while (this.distance < this.startDistance)
        {
            this.AddTunnel(new Vector3(0f, this.distance, 0f));
            this.distance += thickness;
        }
    }

    private void Update()
    {
        // The per-frame distance scales with frame time, so the scroll speed does not depend on
        // frame rate.
        float move = Time.deltaTime * this.songPlayer.SpeedF;
        for (int i = 0; i < this.tunnelList.Count; i++)
        {
            this.tunnelList[i].Translate(0f, -move, 0f);
            if (this.tunnelList[i].position.y < overLine)
            {
                this.tunnelList[i].gameObject.SetActive(false);
                this.tunnelCaches.Add(this.tunnelList[i]);
                // Decrementing i keeps the loop on the element that shifted into this slot after
                // the removal.
                this.tunnelList.RemoveAt(i--);
            }
        }
        // Refilling starts from the height of the last tracked entry, or from overLine when none
        // remain. Here the step is added before placing, so each new segment sits one thickness
        // above the previous top.
        this.distance = ((this.tunnelList.Count > 0) ? this.tunnelList[this.tunnelList.Count - 1].position.y : overLine);
        while (this.distance < this.startDistance)
        {
            this.distance += thickness;
            this.AddTunnel(new Vector3(0f, this.distance, 0f));
        }
    }

    private void AddTunnel(Vector3 startPosition)
    {
        Transform tunnel = null;
        if (this.tunnelCaches.Count > 0)
        {
            tunnel = this.tunnelCaches[0];
            this.tunnelCaches.RemoveAt(0);
        }
        else
        {
            tunnel = this.CreateTunnel();
        }
        tunnel.gameObject.SetActive(true);
        tunnel.position = startPosition;
        this.tunnelList.Add(transform);
    }

    private Transform CreateTunnel()
    {
        Transform tunnel = new GameObject("UIJ_tunnel").transform;
        tunnel.gameObject.SetActive(false);
        tunnel.parent = this.tunnelStockpile;
        for (int i = 0; i < 6; i++)
        {
            Transform piece = Object.Instantiate<GameObject>(this.tunnelPrefabs[Random.Range(0, this.tunnelPrefabs.Length)]).transform;
            piece.parent = tunnel;
            piece.localPosition = UI_B_Position[i];
            piece.eulerAngles = UI_B_EulerAngles[i];
            SpriteRenderer pieceRenderer = piece.GetComponent<SpriteRenderer>();
            pieceRenderer.color = new Color(1f, 1f, 1f, UI_B_Alpha[i]);
            // Pieces 1 and 4 get sortingOrder 1, and the other four keep the value from their
            // prefab.
            if (i == 1 || i == 4)
            {
                pieceRenderer.sortingOrder = 1;
            }
        }
        return tunnel;
    }
}

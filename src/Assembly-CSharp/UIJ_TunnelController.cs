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
        this.distance = -300f;
        while (this.distance < this.startDistance)
        {
            this.AddTunnel(new Vector3(0f, this.distance, 0f));
            this.distance += 1180f;
        }
    }

    private void Update()
    {
        float num = Time.deltaTime * this.songPlayer.SpeedF;
        for (int i = 0; i < this.tunnelList.Count; i++)
        {
            this.tunnelList[i].Translate(0f, -num, 0f);
            if (this.tunnelList[i].position.y < -300f)
            {
                this.tunnelList[i].gameObject.SetActive(false);
                this.tunnelCaches.Add(this.tunnelList[i]);
                this.tunnelList.RemoveAt(i--);
            }
        }
        this.distance = ((this.tunnelList.Count > 0) ? this.tunnelList[this.tunnelList.Count - 1].position.y : -300f);
        while (this.distance < this.startDistance)
        {
            this.distance += 1180f;
            this.AddTunnel(new Vector3(0f, this.distance, 0f));
        }
    }

    private void AddTunnel(Vector3 startPosition)
    {
        Transform transform = null;
        if (this.tunnelCaches.Count > 0)
        {
            transform = this.tunnelCaches[0];
            this.tunnelCaches.RemoveAt(0);
        }
        else
        {
            transform = this.CreateTunnel();
        }
        transform.gameObject.SetActive(true);
        transform.position = startPosition;
        this.tunnelList.Add(transform);
    }

    private Transform CreateTunnel()
    {
        Transform transform = new GameObject("UIJ_tunnel").transform;
        transform.gameObject.SetActive(false);
        transform.parent = this.tunnelStockpile;
        for (int i = 0; i < 6; i++)
        {
            Transform transform2 = Object.Instantiate<GameObject>(this.tunnelPrefabs[Random.Range(0, this.tunnelPrefabs.Length)]).transform;
            transform2.parent = transform;
            transform2.localPosition = UI_B_Position[i];
            transform2.eulerAngles = UI_B_EulerAngles[i];
            SpriteRenderer component = transform2.GetComponent<SpriteRenderer>();
            component.color = new Color(1f, 1f, 1f, UI_B_Alpha[i]);
            if (i == 1 || i == 4)
            {
                component.sortingOrder = 1;
            }
        }
        return transform;
    }
}

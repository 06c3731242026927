/*
 * Scrolls a stack of tunnel segments downward at the song's speed, recycling segments that pass
 * below a fixed line. Segments are spaced 1180 apart from -300 up to startDistance, reused from a
 * first-in, first-out cache, and built from six randomly chosen prefab pieces.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIB_TunnelController : MonoBehaviour
{

    /// <summary>
    /// This is the spacing between segment origins; a segment whose y falls below overLine is
    /// removed.
    /// </summary>
    private const float thickness = 1180f, overLine = -300f; //每次出现隧道后y轴的差   超出线的y轴位置
    public UIB_SongPlayer songPlayer;
    public GameObject[] tunnelPrefabs; //存放隧道的prefab的集合    随机选 
    public Transform tunnelStockpile;  //用于停放隧道的transom
    private List<Transform> tunnelCaches;   //隧道隐藏后的缓存
    private List<Transform> tunnelList;     //当前存在的隧道列表

    /// <summary>
    /// Pieces 3 to 5 mirror pieces 0 to 2: x is negated and the y angle becomes 180 minus the
    /// angle.
    /// </summary>
    private Vector3[] UI_B_Position = new Vector3[] { new Vector3(-100f, -650f, 70f), new Vector3(-360f, -650f, -30f), new Vector3(-200f, -650f, -335f), new Vector3(100f, -650f, 70f), new Vector3(360f, -650f, -30f), new Vector3(200f, -650f, -335f) };
    private Vector3[] UI_B_EulerAngles = new Vector3[] { new Vector3(0f, 160f, 90f), new Vector3(0f, 160f, 90f), new Vector3(0f, 200f, 90f), new Vector3(0f, 20f, 90f), new Vector3(0f, 20f, 90f), new Vector3(0f, 340f, 90f) };
    private float[] UI_B_Alpha = new float[] { 0.58f, 0.9f, 0.8f, 0.58f, 0.9f, 0.8f };

    public float startDistance = 10000f; //隧道生成区域
    private float distance;   //便利存储当前的位置
    // Use this for initialization
    void Start()
    {
        tunnelCaches = new List<Transform>();
        tunnelList = new List<Transform>();
        distance = overLine;
        // With the defaults, segments go at -300, 880 and so on up to 9140, nine in all.
        while (distance < startDistance)
        {
            AddTunnel(new Vector3(0, distance, 0));
            distance += thickness;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A segment's y is always in a list, so the last segment in the list is the highest.
        var lenght = Time.deltaTime * songPlayer.SpeedF;
        for (int i = 0; i < tunnelList.Count; i++)
        {
            tunnelList[i].Translate(0, -lenght, 0);
            if (tunnelList[i].position.y < overLine)
            {
                tunnelList[i].gameObject.SetActive(false);
                tunnelCaches.Add(tunnelList[i]);
                tunnelList.RemoveAt(i--);
            }
        }
        // Starts from the highest segment, or from overLine when none is left, and adds segments
        // above it until the stack reaches startDistance again.
        distance = tunnelList.Count > 0 ? tunnelList[tunnelList.Count - 1].position.y : overLine;
        while (distance < startDistance)
        {
            distance += thickness;
            AddTunnel(new Vector3(0, distance, 0));
        }
    }

    private void AddTunnel(Vector3 startPosition)
    {
        Transform tunnel = null;
        if (tunnelCaches.Count > 0)
        {
            // The oldest cached segment is reused first, keeping its random pieces.
            tunnel = tunnelCaches[0];
            tunnelCaches.RemoveAt(0);
        }
        else
        {
            tunnel = CreateTunnel();
        }
        tunnel.gameObject.SetActive(true);
        tunnel.position = startPosition;
        tunnelList.Add(tunnel);
    }

    private Transform CreateTunnel()
    {
        var parent = new GameObject("UIB_tunnel").transform;
        // The segment starts inactive; AddTunnel activates and places it.
        parent.gameObject.SetActive(false);
        parent.parent = tunnelStockpile;
        for (int i = 0; i < 6; i++)
        {
            var temp = Instantiate(tunnelPrefabs[Random.Range(0, tunnelPrefabs.Length)]).transform;
            temp.parent = parent;
            temp.localPosition = UI_B_Position[i];
            temp.eulerAngles = UI_B_EulerAngles[i];
            var sp = temp.GetComponent<SpriteRenderer>();
            sp.color = new Color(1, 1, 1, UI_B_Alpha[i]);
            // The two pieces at index 1 and 4 draw above the others.
            if (i == 1 || i == 4)
            {
                sp.sortingOrder = 1;
            }
        }
        return parent;
    }

}

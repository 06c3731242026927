/*
 * Spawns pooled cloud sprites at random x positions within a band, after every thickness units of
 * song travel. Each cloud moves along speedDirection scaled by the song speed, fades in over
 * enterTime, and is recycled once its Y drops below overLine. The pool is pre-filled with two
 * clouds per prefab. With noRepeat, GetCloud avoids choosing a cloud whose name matches the
 * previous one. Clouds are registered with the weather controller so their colours follow its
 * changes.
 */
using Musync;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIB_CloudController : MonoBehaviour {
    public UIB_SongPlayer songPlayer;
    UIB_WeatherController weatherController;

    public GameObject[] cloudPrefabs;
	public int orderInLayer;
    public int overLine;
	public float scale;
    public Vector3 startPosition;

    public bool noRepeat;
    string lastCloudName;

    public float widthHalf;
    public Vector3 speedDirection;
    /// <summary>
    /// Song travel between two spawns.
    /// </summary>
    public int thickness;
    float distance;
    public Transform cloudStockpile;
    List<CloudUIB> cloudList = new List<CloudUIB>();
    List<CloudUIB> cloudPrepareList = new List<CloudUIB>();

    bool startPlay = true;

    /// <summary>
    /// Fade-in duration in seconds.
    /// </summary>
    public float enterTime = 2;

    class CloudUIB
    {
        UIB_SongPlayer songPlayer;
        UIB_CloudController cloudController;
        UIB_WeatherController weatherController;
        Transform trans;
        SpriteRenderer spriteRenderer;

        Vector3 speedDirection;
        Vector3 speed;

        float overLine = 800;


        float enterShift;

        public CloudUIB(Transform trans, SpriteRenderer spriteRenderer, UIB_CloudController cloudController)
        {
            this.trans = trans;
            this.spriteRenderer = spriteRenderer;
            this.cloudController = cloudController;
            songPlayer = cloudController.songPlayer;
            weatherController = songPlayer.weatherController;

        }

        public bool Over { get; private set; }

        internal string Name { get { return trans.name; } }

        internal void Start(float overLine, Vector3 startPosition, Vector3 speedDirection)
        {
            this.overLine = overLine;
            Vector3 localScaleNew = trans.localScale;
            // Integer Random.Range(-1, 1) returns -1 or 0, so about half of the starts mirror the
            // cloud. The flip acts on the current scale, so a reused cloud may be flipped back.
            localScaleNew.x *= Random.Range(-1, 1) == 0 ? 1 : -1;
            trans.localScale = localScaleNew;

            trans.position = startPosition;
            trans.gameObject.SetActive(true);
            this.speedDirection = speedDirection;

            speed = songPlayer.SpeedL * speedDirection;

            Color cloudColor = weatherController != null ? weatherController.GetCurrentCloudColor() : Color.white;
            // Starts transparent so the fade-in below can raise alpha.
            cloudColor.a = 0;
            spriteRenderer.color = cloudColor;


            Over = false;

            enterShift = 0;
        }

        internal void Update(float deltaTime)
        {

            if (trans.position.y < overLine)
            {
                Over = true;
            }

            if (enterShift < cloudController.enterTime)
            {
                float progress = enterShift / cloudController.enterTime;

                Color cloudColor = spriteRenderer.color;
                // Fades longer than 5 s use the eased curve; shorter ones are linear. For example,
                // enterTime 2 gives alpha 0.25 after 0.5 s.
                if (cloudController.enterTime > 5)
                {
                    cloudColor.a = SimpleTween.SinFastInSlowOut(progress);
                }
                else
                {
                    cloudColor.a = enterShift / cloudController.enterTime;
                }

                spriteRenderer.color = cloudColor;
                enterShift += deltaTime;
            }



            // Velocity is recomputed only when the song speed changes.
            if (songPlayer.SpeedChanged)
            {
                speed = songPlayer.SpeedL * speedDirection;
            }
            trans.position = deltaTime * speed + trans.position;
        }

        internal void Recycle()
        {
            trans.gameObject.SetActive(false);
            cloudController.RecycleClould(this);
        }
    }

    void Awake()
    {
		// Tunnel mode 0 disables the cloud layer entirely.
		if(PlayerPrefs.GetInt("TunnelMode", 1) == 0)
		{
			this.gameObject.SetActive(false);
		}
    }

    void Start()
    {
        weatherController = songPlayer.weatherController;
        // Starting at thickness makes the first moving frame spawn a cloud at once.
        distance = thickness;
        PrepareCloud();
    }

    void Update()
    {
        if (startPlay)
        {
            distance += Time.deltaTime * songPlayer.SpeedF;
            if (distance > thickness)
            {
                // Resetting to zero drops any overshoot past thickness.
                distance = 0;
                CloudUIB cloudUIB = GetCloud();
                cloudUIB.Start(overLine, new Vector3(
                    Random.Range(startPosition.x - widthHalf, startPosition.x + widthHalf),
                    startPosition.y,
                    startPosition.z), speedDirection);
                cloudList.Add(cloudUIB);
            }
        }
        for (int i = 0; i < cloudList.Count; i++)
        {
            cloudList[i].Update(Time.deltaTime);
            if (cloudList[i].Over)
            {
                cloudList[i].Recycle();
                cloudList.RemoveAt(i--);
            }
        }
    }

    CloudUIB GetCloud()
    {
        CloudUIB cloudUIB = null;
        if (cloudPrepareList.Count > 0)
        {
			// Picks a random pooled cloud so prefabs are mixed.
			int randIndex = Random.Range(0, cloudPrepareList.Count);
			cloudUIB = cloudPrepareList[randIndex];
            cloudPrepareList.RemoveAt(randIndex);
        }
        else
        {
            cloudUIB = CreateACloud();
        }

        if (noRepeat)
        {
            CloudUIB cloudTemp = cloudUIB;
            // On a name clash, the pool is searched for a cloud with a different name.
            if (cloudUIB.Name == lastCloudName)
            {
                cloudTemp = null;
                for (int i = 0; i < cloudPrepareList.Count; i++)
                {
                    if (cloudPrepareList[i].Name != lastCloudName)
                    {
                        cloudTemp = cloudPrepareList[i];
                        cloudPrepareList.RemoveAt(i);
                        break;
                    }
                }

                // The rejected cloud goes back to the pool. This also guarantees that the final
                // fallback to pool slot 0 has an entry.
                cloudUIB.Recycle();

                if (cloudTemp == null && cloudPrefabs.Length > 1)
                {
                    // Creates up to ten new clouds looking for a different name; each rejected one
                    // is pooled.
                    for (int i = 0; i < 10; i++)
                    {
                        cloudTemp = CreateACloud();
                        if (cloudTemp.Name != lastCloudName)
                        {
                            break;
                        }
                        else
                        {
                            cloudTemp.Recycle();
                            cloudTemp = null;
                        }
                    }

                }

                if(cloudTemp == null)
                {
                    cloudTemp = cloudPrepareList[0];
                    cloudPrepareList.RemoveAt(0);
                }

            }

            lastCloudName = cloudTemp.Name;
            cloudUIB = cloudTemp;

        }

        return cloudUIB;
    }

    CloudUIB CreateACloud()
    {
        // Names follow the prefab, so noRepeat compares prefab choices.
        GameObject cloud = Instantiate(cloudPrefabs[Random.Range(0, cloudPrefabs.Length)]);

        SpriteRenderer spriteRenderer = cloud.GetComponent<SpriteRenderer>();

		spriteRenderer.sortingOrder = orderInLayer;
        if (weatherController != null)
        {
            weatherController.AddCloudSpriteRenderer(spriteRenderer);
        }
        cloud.transform.parent = cloudStockpile;
        // Multiplies the prefab's own scale by the shared scale factor.
        cloud.transform.localScale = cloud.transform.localScale * scale;
        return new CloudUIB(cloud.transform, spriteRenderer, this);
    }

    void PrepareCloud()
    {
        for (int i = 0; i < cloudPrefabs.Length; i++)
        {
            // Two instances per prefab are created and pooled up front.
            for (int k = 0; k < 2; k++)
            {
                CreateACloud().Recycle();
            }
        }
    }

    void RecycleClould(CloudUIB clouldUIB)
    {
        cloudPrepareList.Add(clouldUIB);
    }
}

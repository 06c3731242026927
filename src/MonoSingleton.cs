/*
 * Keeps one live instance per MonoBehaviour subclass T: reading Instance creates a host GameObject
 * if none exists, and Awake registers the first component while destroying any later duplicate's
 * GameObject.
 */
using UnityEngine;

public class MonoSingleton<T>: MonoBehaviour where  T:MonoSingleton<T>
{
	private static T instance;
	public static T Instance
	{
		get
		{
			if(instance == null)
			{
				GameObject gameObject = new GameObject(typeof(T).ToString());
				// AddComponent runs Awake at once, which assigns instance before the return below.
				gameObject.AddComponent<T>();
			}
			return instance;
		}
	}
	void Awake()
	{
		if(instance!=null)
		{
			print("重复单例实例"+GetType());
			print("将删除该场景的新实例");
			Destroy(this.gameObject);
		}
		else
		{
			instance = GetComponent<T>();
			Init();
		}
	}
	protected virtual void Init()
	{
	}
	void OnDestroy()
	{
		if(instance == this)
		{
			CleanUp ();
			instance = null;
			print(typeof(T) + " Instance has destroied");
		}
	}
	protected virtual  void CleanUp()
	{
	}
	public static T Check()
	{
		return Instance;
	}
}

/*
 * Static helpers for loading Resources assets, spawning prefabs and several Transform, GameObject
 * and audio shortcuts. LoadAll and LoadText share one dictionary cache keyed by the lowercased
 * asset name, and ClearCache empties it before asking Unity to unload assets. The Instantiate
 * overloads build on one another: they load, then clone, then parent and finally place the object.
 * The extension methods cover delayed calls through coroutines, swapping transforms, destroying
 * children, single-entry event triggers and one-shot sound playback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Unity 游戏助手类
/// </summary>
public static partial class AlleriaUnity
{
	private const bool USE_CACHE = true;
	
	/// <summary>
	/// 对象缓存
	/// </summary>
	private static Dictionary<string, object> _objectCache;

	/// <summary>
	/// 静态构造方法
	/// </summary>
	static AlleriaUnity()
	{
		_objectCache = new Dictionary<string, object>();
	}

	/// <summary>
	/// 清除缓存
	/// </summary>
	public static void ClearCache()
	{
		// The cache is cleared before UnloadUnusedAssets, because assets still held in the
		// dictionary stay referenced and would not be unloaded.
		_objectCache.Clear();
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	/// <summary>
	/// 加载任意资源
	/// </summary>
	/// <typeparam name="T">资源类型</typeparam>
	/// <param name="useCache">是否使用缓存</param>
	/// <param name="names">资源名</param>
	/// <returns>资源</returns>
	public static T LoadAny<T>(bool useCache, params string[] names) where T : UnityEngine.Object
	{
		// Names are tried in order and the first non-null load wins; an empty names array returns
		// null.
		T t = null;
		for (int i = 0; i < names.Length; i++)
		{
			t = Load<T>(names[i], useCache);
			if (t != null)
			{
				break;
			}
		}

		return t;
	}

	/// <summary>
	/// 加载多个资源
	/// </summary>
	/// <typeparam name="T">资源类型</typeparam>
	/// <param name="name">资源名</param>
	/// <param name="useCache">是否使用缓存</param>
	/// <returns>资源</returns>
	public static T[] LoadAll<T>(string name, bool useCache = true) where T : UnityEngine.Object
	{
		// Lowercasing makes the lookup case-insensitive, and names that differ only in case share
		// one entry.
		string key = name.ToLower();
		if (_objectCache.ContainsKey(key))
		{
			// A cached entry is returned even when useCache is false. If the entry was stored as
			// another type, the as cast yields null.
			return _objectCache[key] as T[];
		}

		T[] ret = Resources.LoadAll<T>(name);
		if (useCache)
		{
			_objectCache.Add(key, ret);
		}

		return ret;
	}

	/// <summary>
	/// 加载文本
	/// </summary>
	/// <param name="name">文本名</param>
	/// <param name="useCache">是否使用缓存</param>
	/// <returns>文本</returns>
	public static string LoadText(string name, bool useCache = false)
	{
		string key = name.ToLower();
		if (_objectCache.ContainsKey(key))
		{
			// LoadText and LoadAll share the same dictionary, so a cached text and a cached array
			// with the same lowercased name would use one key.
			return _objectCache[key] as string;
		}

		TextAsset asset = (TextAsset)Resources.Load(name, typeof(TextAsset));
		string ret = asset.text;
		if (useCache)
		{
			_objectCache.Add(key, ret);
		}

		return ret;
	}
	
	/// <summary>
	/// 实例化对象
	/// </summary>
	/// <typeparam name="T">对象类型</typeparam>
	/// <param name="name">资源名</param>
	/// <param name="useCache">是否使用缓存</param>
	/// <returns>对象</returns>
	public static T Instantiate<T>(string name, bool useCache = true) where T : UnityEngine.Object
	{
		T t = Load<T>(name, useCache);
		if (t == null)
		{
			return null;
		}

		// Returns a clone, so the loaded original stays untouched for later calls.
		return UnityEngine.Object.Instantiate<T>(t);
	}

	/// <summary>
	/// 实例化对象
	/// </summary>
	/// <typeparam name="T">对象类型</typeparam>
	/// <param name="name">对象名</param>
	/// <param name="parent">Transform</param>
	/// <param name="useCache">是否使用缓存</param>
	/// <returns>对象</returns>
	public static T Instantiate<T>(string name, Transform parent, bool useCache = true) where T : UnityEngine.Object
	{
		T t = Instantiate<T>(name, useCache);
		// Parenting applies only to GameObject results and a non-null parent; SetParent with false
		// keeps local values, then the position is reset to the parent's origin.
		if (t != null && t is GameObject && parent != null)
		{
			Transform trans = (t as GameObject).transform;
			trans.SetParent(parent, false);
			trans.localPosition = Vector3.zero;
		}

		return t;
	}
	
	/// <summary>
	/// 实例化对象
	/// </summary>
	/// <typeparam name="T">对象类型</typeparam>
	/// <param name="name">对象名</param>
	/// <param name="parent">Transform</param>
	/// <param name="position">位置</param>
	/// <param name="isLocal">是否相对容器</param>
	/// <param name="useCache">是否使用缓存</param>
	/// <returns>对象</returns>
	public static T Instantiate<T>(string name, Transform parent, Vector3 position, bool isLocal = false, bool useCache = true) where T : UnityEngine.Object
	{
		T t = Instantiate<T>(name, parent, useCache);
		if (t != null && t is GameObject)
		{
			Transform trans = (t as GameObject).transform;
			// With isLocal, the position is relative to the parent. Otherwise it is a world
			// position, which overrides the zero local position set by the parent overload.
			if (isLocal)
			{
				trans.localPosition = position;
			}
			else
			{
				trans.position = position;
			}
		}

		return t;
	}
	
	/// <summary>
	/// 延迟执行 Action
	/// </summary>
	/// <param name="monoBehaviour">MonoBehaviour</param>
	/// <param name="action">Action</param>
	/// <param name="time">时间</param>
	/// <returns>Coroutine</returns>
	public static Coroutine Invoke(this MonoBehaviour monoBehaviour, System.Action action, float time)
	{
		// The coroutine runs on the given MonoBehaviour, so stopping that coroutine or
		// deactivating its object cancels the call; the returned Coroutine can be used to stop it.
		return monoBehaviour.StartCoroutine(InvokeImpl(action, time));
	}

	/// <summary>
	/// 延迟执行 Action 的实现
	/// </summary>
	/// <param name="action">Action</param>
	/// <param name="time">时间</param>
	/// <returns>IEnumerator</returns>
	private static IEnumerator InvokeImpl(System.Action action, float time)
	{
		// WaitForSeconds uses scaled time, so a time scale of 0 holds the call back.
		yield return new WaitForSeconds(time);
		action();
	}

	/// <summary>
	/// 交换两个 Transform 的信息
	/// </summary>
	/// <param name="transform1">transform1</param>
	/// <param name="transform2">transform2</param>
	public static void Exchange(this Transform transform1, Transform transform2)
	{
		// Transform1's values are saved first because they are overwritten before transform2
		// receives them. Position and rotation are swapped in world space, scale in local space.
		Vector3 pos = transform1.position;
		Quaternion rotation = transform1.rotation;
		Vector3 scale = transform1.localScale;

		transform1.position = transform2.position;
		transform1.rotation = transform2.rotation;
		transform1.localScale = transform2.localScale;

		transform2.position = pos;
		transform2.rotation = rotation;
		transform2.localScale = scale;
	}
	
	/// <summary>
	/// 清除子对象
	/// </summary>
	/// <param name="transform">Transform</param>
	public static void ClearChildren(this Transform transform)
	{
		if (transform != null)
		{
			var children = transform.GetEnumerator();
			while (children.MoveNext())
			{
				var child = (Transform)children.Current;
				if (child != null)
				{
					// Destruction is deferred until the end of the frame, so the enumeration is
					// not disturbed and the children still exist until then.
					GameObject.DestroyObject(child.gameObject);
				}
			}
		}
	}
	
	/// <summary>
	/// 获取对应名字的子对象组件
	/// </summary>
	/// <typeparam name="T">Component 类型</typeparam>
	/// <param name="transform">Transform</param>
	/// <param name="childName">子对象名</param>
	/// <returns>T</returns>
	public static T GetChildComponent<T>(this Transform transform, string childName) where T : UnityEngine.Object
	{
		// Find accepts a direct child name or a slash path; if nothing matches, child is null and
		// GetComponent cannot run.
		Transform child = transform.Find(childName);
		return child.GetComponent<T>();
	}

	/// <summary>
	/// 切换对象的激活状态
	/// </summary>
	/// <param name="obj">GameObject</param>
	public static void ToggleActive(this GameObject obj)
	{
		obj.SetActive(!obj.activeSelf);
	}
	
	/// <summary>
	/// 设置对象的所有的子对象状态
	/// </summary>
	/// <param name="gameObject">GameObject</param>
	/// <param name="active">State</param>
	public static void SetActiveWithChildren(this GameObject gameObject, bool active)
	{
		// Only direct children are set; deeper descendants keep their own active flags.
		for (int i = 0; i < gameObject.transform.childCount; i++)
		{
			gameObject.transform.GetChild(i).gameObject.SetActive(active);
		}

		gameObject.SetActive(active);
	}

	/// <summary>
	/// 添加事件触发
	/// </summary>
	/// <param name="gameObject">GameObject</param>
	/// <param name="action">Action(UnityAction)</param>
	/// <param name="triggerType">Type</param>
	public static void AddEventTrigger(this GameObject gameObject, UnityAction action, EventTriggerType triggerType)
	{
		EventTrigger eventTrigger = gameObject.GetComponent<EventTrigger>();
		if (eventTrigger == null)
		{
			eventTrigger = gameObject.AddComponent<EventTrigger>();
		}

		EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();
		// The event data is ignored and only the parameterless action is called.
		triggerEvent.AddListener((eventData) =>
		{
			action();
		});

		EventTrigger.Entry entry = new EventTrigger.Entry
		{
			callback = triggerEvent,
			eventID = triggerType
		};

		// Existing entries are cleared, so each call replaces every earlier trigger on this object
		// and only the latest action and event type remain.
		eventTrigger.triggers.Clear();
		eventTrigger.triggers.Add(entry);
	}

	/// <summary>
	/// 从 Html 字符串创建颜色
	/// </summary>
	/// <param name="str">字符</param>
	/// <returns>颜色</returns>
	public static Color ColorFromHtmlString(string str)
	{
		Color ret = Color.white;
		ColorUtility.TryParseHtmlString(str, out ret);
		return ret;
	}

	/// <summary>
	/// 获取相对 Canvas 的位置
	/// </summary>
	/// <param name="transform">Transform</param>
	/// <returns>Vector3</returns>
	public static Vector3 GetLocalPositionInCanvas(this Transform transform)
	{
		Vector3 pos = Vector3.zero;

		Transform t = transform;
		// Local positions are summed up the parent chain until an object with a Canvas component
		// is reached; that object's own position is excluded, and parent rotation and scale are
		// ignored. For example, a child at (10,0,0) under a panel at (5,5,0) directly below the
		// canvas gives (15,5,0).
		while (t != null && t.GetComponent<Canvas>() == null)
		{
			pos += t.localPosition;
			t = t.parent;
		}

		return pos;
	}
	
	/// <summary>
	/// 播放声音
	/// </summary>
	/// <param name="go">GameObject</param>
	/// <param name="soundName">Audio name</param>
	/// <param name="volScale">vol</param>
	public static void PlaySound(this GameObject go, string soundName, float volScale = 1f)
	{
		// The clip is always loaded through the cache; a null clip plays nothing.
		AudioClip audioClip = Load<AudioClip>(soundName, true);
		PlaySound(go, audioClip, volScale);
	}

	/// <summary>
	/// 播放声音
	/// </summary>
	/// <param name="go">GameObject</param>
	/// <param name="audio">AudioClip</param>
	/// <param name="volScale">vol</param>
	public static void PlaySound(this GameObject go, AudioClip audio, float volScale = 1f)
	{
		if (audio != null)
		{
			AudioSource source = go.GetComponent<AudioSource>();
			if (source == null)
			{
				// An AudioSource is added the first time only, and PlayOneShot lets several clips
				// overlap on it.
				source = go.AddComponent<AudioSource>();
			}

			source.PlayOneShot(audio, volScale);
		}
	}
	
	/// <summary>
	/// 开关声音
	/// </summary>
	/// <param name="on">on</param>
	public static void ToggleGlobalAudio(bool on = true)
	{
		// Pause is written only when the requested state differs from the current one.
		if (!on && !AudioListener.pause)
		{
			AudioListener.pause = true;
		}
		else if (on && AudioListener.pause)
		{
			AudioListener.pause = false;
		}
	}

	/// <summary>
	/// 设置声音大小
	/// </summary>
	/// <param name="vol">Vol</param>
	public static void SetGlobalAudioVolume(float vol = 1f)
	{
		AudioListener.volume = vol;
	}
}

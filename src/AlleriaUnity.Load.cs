/*
 * The Unity helper class's single-asset loading: Load reads one Resources asset through the same
 * lowercased-name cache that LoadAll and LoadText use, and LoadAny without the cache flag uses the
 * cache.
 */
using UnityEngine;

public static partial class AlleriaUnity
{
	/// <summary>
	/// 加载资源
	/// </summary>
	/// <typeparam name="T">资源类型</typeparam>
	/// <param name="name">资源名</param>
	/// <param name="useCache">是否使用缓存</param>
	/// <returns>资源</returns>
	public static T Load<T>(string name, bool useCache = true) where T : UnityEngine.Object
	{
		string key = name.ToLower();
		if (_objectCache.ContainsKey(key))
		{
			return _objectCache[key] as T;
		}

		T ret = Resources.Load<T>(name);
		if (useCache && ret != null)
		{
			_objectCache.Add(key, ret);
		}

		return ret;
	}

	/// <summary>
	/// 加载任意资源(使用缓存)
	/// </summary>
	/// <typeparam name="T">资源类型</typeparam>
	/// <param name="names">资源名</param>
	/// <returns>资源</returns>
	public static T LoadAny<T>(params string[] names) where T : UnityEngine.Object
	{
		return LoadAny<T>(USE_CACHE, names);
	}
}

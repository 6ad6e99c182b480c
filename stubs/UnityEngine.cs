// Stand-in for the Unity engine: the members this project calls and the behaviour its jobs rest on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace UnityEngine;

public class Object
{
	public string name;
	/// <summary>
	/// The cast means passing a component throws here, while Unity's Destroy also removes single
	/// components. The object goes only when Sweep runs at the end of the frame.
	/// </summary>
	public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);
	public static GameObject Instantiate(GameObject original) => Engine.Wake(Engine.Copy(original));

	public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
	{
		GameObject copy = Engine.Copy(original);
		(copy.transform.position, copy.transform.rotation) = (position, rotation);
		return Engine.Wake(copy);
	}
}

public class GameObject : Object
{
	public bool activeSelf = true, destroyed;
	internal readonly List<Component> components = new();
	public Transform transform { get; }
	public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); Engine.objects.Add(this); }
	public bool activeInHierarchy => activeSelf && transform.parent?.gameObject.activeInHierarchy != false;
	/// <summary>
	/// Only activation wakes objects. Deactivating sends no OnDisable, unlike Unity.
	/// </summary>
	public void SetActive(bool value) { bool was = activeInHierarchy; activeSelf = value; if (!was) Engine.Wake(this); }
	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

	public Component AddComponent(Type type)
	{
		var component = (Component)Activator.CreateInstance(type);
		component.gameObject = this;
		components.Add(component);
		return component;
	}

	public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	public T GetComponentInChildren<T>() => Engine.Tree(this).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
}

public class Component : Object
{
	public GameObject gameObject { get; internal set; }
	public Transform transform => gameObject.transform;
	public T GetComponent<T>() => gameObject.GetComponent<T>();
	public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
}

public class MonoBehaviour : Component
{
	internal bool awoken, started;
	public static void print(object message) => Console.WriteLine(message);
	public void Invoke(string methodName, float time) => StartCoroutine(Later(methodName, time));
	/// <summary>
	/// The routine starts even on an inactive object, where Unity refuses to start it. Frame then
	/// drops it at its first check.
	/// </summary>
	public void StartCoroutine(IEnumerator routine) { if (routine.MoveNext()) Engine.routines.Add((this, routine)); }
	IEnumerator Later(string methodName, float time) { yield return new WaitForSeconds(time); Send(methodName); }
	internal void Send(string message, params object[] args) =>
		GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
}

public class Transform : Component, IEnumerable
{
	public Vector3 localPosition, localScale = new(1, 1, 1);
	public Quaternion localRotation = Quaternion.identity;
	internal readonly List<Transform> children = new();
	Transform parentTransform;
	public Transform parent { get => parentTransform; set => SetParent(value, true); }
	Quaternion parentRotation => parent?.rotation ?? Quaternion.identity;
	Vector3 parentPosition => parent?.position ?? default;

	public Vector3 position { get => parentPosition + parentRotation * localPosition; set => localPosition = Quaternion.Inverse(parentRotation) * (value - parentPosition); }
	public Quaternion rotation { get => parentRotation * localRotation; set => localRotation = Quaternion.Inverse(parentRotation) * value; }
	public Vector3 forward { get => rotation * new Vector3(0, 0, 1); set => rotation = Quaternion.LookRotation(value); }
	public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
	public void Rotate(Vector3 eulers) => localRotation *= Quaternion.Euler(eulers.x, eulers.y, eulers.z);
	public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
	public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

	public void SetParent(Transform parent, bool worldPositionStays)
	{
		(Vector3 p, Quaternion r) = (position, rotation);
		parentTransform?.children.Remove(this);
		parentTransform = parent;
		parent?.children.Add(this);
		if (worldPositionStays) (position, rotation) = (p, r);
	}
}

public class Rigidbody : Component { public Vector3 velocity; public bool isKinematic, useGravity = true; }
public class SphereCollider : Component { public float radius = 0.5f; }
public class Collision { }
/// <summary>
/// Here it counts as visible whenever it is active in hierarchy, while Unity reports whether any
/// camera renders it.
/// </summary>
public class Renderer : Component { public bool isVisible => gameObject.activeInHierarchy; }
public class TextMesh : Component { public string text = ""; public int fontSize; public float characterSize = 1; }
public class TextAsset : Object { public string text; }
public record WaitForSeconds(float seconds) { internal float left = seconds; }
public class RequireComponent(Type type) : Attribute;
public class AsyncOperation { public bool allowSceneActivation = true, isDone; internal string scene; }
/// <summary>
/// It is fixed at Engine.step, 0.02, for each Frame, while in Unity it is the measured frame time.
/// </summary>
public static class Time { public static float deltaTime; }
/// <summary>
/// It is fixed at 1080 here, while Unity gives the real screen height in pixels.
/// </summary>
public static class Screen { public static int height = 1080; }
public enum SystemLanguage { Dutch, English, German, Unknown }

/// <summary>
/// Returns the first camera on an active object and ignores tags, while Unity picks the first
/// enabled camera tagged MainCamera.
/// </summary>
public class Camera : Component { public bool orthographic; public float orthographicSize = 5, fieldOfView = 60; public static Camera main => Engine.Live<Camera>().FirstOrDefault(); }

public static class Mathf
{
	public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;
	public static int RoundToInt(float f) => (int)MathF.Round(f);
	public static float Tan(float f) => MathF.Tan(f);
}

public static class Random
{
	static readonly System.Random random = new();
	public static float value => random.NextSingle();
	public static int Range(int min, int max) => random.Next(min, max);
}

public record struct Vector2(float x, float y) { public float magnitude => MathF.Sqrt(x * x + y * y); }

public record struct Vector3(float x, float y, float z)
{
	public static Vector3 up => new(0, 1, 0);
	public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => a + -1 * b;
	public static Vector3 operator *(float d, Vector3 a) => new(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator *(Vector3 a, float d) => d * a;
	public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
	public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
	public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : this;
	public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
	public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
	public override string ToString() => FormattableString.Invariant($"({x:0.00}, {y:0.00}, {z:0.00})");
}

public record struct Quaternion(float x, float y, float z, float w)
{
	public static Quaternion identity => new(0, 0, 0, 1);
	public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

	public static Quaternion operator *(Quaternion a, Quaternion b) => new(
		a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
		a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
		a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
		a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

	public static Vector3 operator *(Quaternion q, Vector3 v)
	{
		Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
		return new(r.x, r.y, r.z);
	}

	static Quaternion Axis(float degrees, float x, float y, float z)
	{
		float half = degrees * Mathf.Deg2Rad / 2, sin = MathF.Sin(half);
		return new(x * sin, y * sin, z * sin, MathF.Cos(half));
	}

	public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
	public static Quaternion LookRotation(Vector3 f) => Euler(-MathF.Asin(f.normalized.y) * Mathf.Rad2Deg, MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
}

public static class Application
{
	public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "vrcard");
	public static SystemLanguage systemLanguage =>
		Enum.TryParse(new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName, out SystemLanguage l) ? l : SystemLanguage.Unknown;
}

public static class Resources
{
	/// <summary>
	/// Always returns a TextAsset read from the first file named path plus an extension, or null,
	/// while Unity loads whatever asset type is stored.
	/// </summary>
	public static Object Load(string path) =>
		Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*").Select(f => new TextAsset { text = File.ReadAllText(f) }).FirstOrDefault();
}

public static class PlayerPrefs
{
	static string Folder => Path.Combine(Application.persistentDataPath, "PlayerPrefs");
	public static string GetString(string key) => File.Exists(Path.Combine(Folder, key)) ? File.ReadAllText(Path.Combine(Folder, key)) : "";
	public static void SetString(string key, string value) => File.WriteAllText(Path.Combine(Directory.CreateDirectory(Folder).FullName, key), value);
	public static void DeleteAll() { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); }
}

public class WWWForm
{
	internal readonly Dictionary<string, string> fields = new();
	public void AddField(string fieldName, string value) => fields[fieldName] = value;
}

public class WWW
{
	public string text = "", error;

	/// <summary>
	/// The constructor blocks until the reply arrives, while Unity's WWW runs in the background and
	/// is waited on.
	/// </summary>
	public WWW(string url, WWWForm form)
	{
		try { text = new HttpClient().PostAsync(url, new FormUrlEncodedContent(form.fields)).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result; }
		catch (Exception e) { error = e.GetBaseException().Message; }
	}
}

// The host's side.
public static class Engine
{
	public const float step = 0.02f;
	public static readonly List<GameObject> objects = new();
	internal static readonly List<GameObject> doomed = new();
	internal static readonly List<(MonoBehaviour owner, IEnumerator steps)> routines = new();
	internal static AsyncOperation pending;
	static readonly Dictionary<string, Action> scenes = new();
	static readonly HashSet<(SphereCollider, SphereCollider)> touching = new();
	static bool building;

	public static void AddScene(string name, Action build) => scenes[name] = build;
	public static void Run(float seconds) { for (int i = 0; i < MathF.Round(seconds / step); i++) Frame(); }
	public static T Find<T>() => objects.SelectMany(o => o.components).OfType<T>().FirstOrDefault();
	public static List<T> Live<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToList();
	public static string PathOf(GameObject o) => (o.transform.parent == null ? "" : PathOf(o.transform.parent.gameObject) + "/") + o.name;
	internal static IEnumerable<GameObject> Tree(GameObject o) => o.transform.children.SelectMany(c => Tree(c.gameObject)).Prepend(o);

	// Objects a builder makes wake once it has set their fields.
	public static void LoadScene(string name)
	{
		doomed.AddRange(objects.Where(o => o.transform.parent == null));
		Sweep();
		building = true;
		scenes[name]();
		building = false;
		objects.Where(o => o.transform.parent == null).ToList().ForEach(o => Wake(o));
	}

	public static void Frame()
	{
		Time.deltaTime = step;
		if (pending?.allowSceneActivation == true)
		{
			LoadScene(pending.scene);
			(pending.isDone, pending) = (true, null);
		}
		foreach (MonoBehaviour b in Live<MonoBehaviour>())
		{
			if (!b.started) { b.started = true; b.Send("Start"); }
			b.Send("Update");
		}
		foreach (Rigidbody body in Live<Rigidbody>().Where(b => !b.isKinematic))
		{
			if (body.useGravity) body.velocity += new Vector3(0, -9.81f * step, 0);
			body.transform.position += body.velocity * step;
		}
		List<SphereCollider> colliders = Live<SphereCollider>();
		foreach (SphereCollider a in colliders)
			foreach (SphereCollider b in colliders.SkipWhile(c => c != a).Skip(1))
				if (Vector3.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius) touching.Remove((a, b));
				else if (touching.Add((a, b))) { Collide(a.gameObject); Collide(b.gameObject); }
		foreach (var r in routines.ToList())
			if (r.owner.gameObject.destroyed || !r.owner.gameObject.activeInHierarchy || !(r.steps.Current is AsyncOperation { isDone: false }
				|| r.steps.Current is WaitForSeconds w && (w.left -= step) > 0 || r.steps.MoveNext())) routines.Remove(r);
		Sweep();
	}

	static void Collide(GameObject self) => self.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Send("OnCollisionEnter", new Collision()));

	static void Sweep()
	{
		foreach (GameObject d in doomed.SelectMany(Tree).ToList())
		{
			d.destroyed = true;
			objects.Remove(d);
		}
		doomed.ForEach(o => o.transform.parent?.children.Remove(o.transform));
		doomed.Clear();
	}

	internal static GameObject Wake(GameObject o)
	{
		if (building || !o.activeInHierarchy) return o;
		foreach (MonoBehaviour b in o.components.OfType<MonoBehaviour>().ToList())
		{
			if (!b.awoken) { b.awoken = true; b.Send("Awake"); }
			b.Send("OnEnable");
		}
		foreach (Transform child in o.transform) Wake(child.gameObject);
		return o;
	}

	internal static GameObject Copy(GameObject original)
	{
		var map = new Dictionary<Object, Object>();
		GameObject copy = Clone(original, map);
		foreach (var (from, to) in map.Where(p => p.Key is Component))
			foreach (FieldInfo field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				field.SetValue(to, field.GetValue(from) is Object o && map.TryGetValue(o, out Object own) ? own : field.GetValue(from));
		return copy;
	}

	static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
	{
		var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
		(map[original], map[original.transform]) = (copy, copy.transform);
		foreach (Component c in original.components.Skip(1)) map[c] = copy.AddComponent(c.GetType());
		foreach (Transform child in original.transform) Clone(child.gameObject, map).transform.SetParent(copy.transform, false);
		return copy;
	}
}

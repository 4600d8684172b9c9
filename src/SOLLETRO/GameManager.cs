/*
 * Drives the game's behaviours from one manager that survives scene loads: its Unity FixedUpdate,
 * Update and LateUpdate call the matching V-method on each registered behaviour that is enabled
 * and active in the hierarchy. Behaviours enter through RegisterBehaviour, which wakes and starts
 * them at once, or through their own Start, which queues them until the next FixedUpdate or
 * Update. The _awoken and _started sets limit Register to one VAwake and one VStart per behaviour,
 * but a scene load queues every live behaviour for one more VStart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using SOLLETRO.Utils;

namespace SOLLETRO
{
	/// <summary>
	/// Runs the V-methods of the registered behaviours
	/// </summary>
	public class GameManager : MonoBehaviour
	{
		private static GameManager _instance;
		public static GameManager instance
		{
			get
			{
				// Built on first access, and TimerUtil is registered before any other behaviour.
				if (_instance == null)
				{
					GameObject go = new GameObject("GameManager");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<GameManager>();
					_instance.RegisterBehaviour(go.AddComponent<TimerUtil>(), true, true);
					SceneManager.sceneLoaded += _instance.OnSceneLoaded;
				}
				return _instance;
			}
		}

		private readonly List<GameBehaviour> _behaviours = new List<GameBehaviour>();
		private readonly HashSet<GameBehaviour> _awoken = new HashSet<GameBehaviour>();
		private readonly HashSet<GameBehaviour> _started = new HashSet<GameBehaviour>();
		private readonly List<GameBehaviour> _pending = new List<GameBehaviour>();
		private List<GameBehaviour> _kept = new List<GameBehaviour>();

		public void RegisterBehaviour(GameObject go, bool awake = true, bool start = true, bool children = true)
		{
			// With children, the search also reaches inactive objects, because of the true
			// argument.
			GameBehaviour[] behaviours = children ? go.GetComponentsInChildren<GameBehaviour>(true) : go.GetComponents<GameBehaviour>();
			Register(behaviours, awake, start);
		}

		public void RegisterBehaviour(GameBehaviour behaviour, bool awake, bool start)
		{
			Register(new[] { behaviour }, awake, start);
		}

		public void UnregisterBehaviour(GameBehaviour behaviour)
		{
			_behaviours.Remove(behaviour);
		}

		public void OnBehaviourStarted(GameBehaviour behaviour)
		{
			_pending.Add(behaviour);
		}

		private void Register(IList<GameBehaviour> behaviours, bool awake, bool start)
		{
			// Duplicates are not added twice, but the awake and start steps still see the whole
			// list. Every behaviour in the list is woken before any of them is started.
			foreach (GameBehaviour b in behaviours.Where(b => !_behaviours.Contains(b)))
				_behaviours.Add(b);
			// With awake false, VAwake is deferred: the behaviour's own Start later queues it and
			// ProcessPending wakes it then.
			if (awake)
				foreach (GameBehaviour b in behaviours.Where(b => _awoken.Add(b)))
					b.VAwake();
			if (start)
				foreach (GameBehaviour b in behaviours.Where(b => _started.Add(b)))
					b.VStart();
		}

		private void ProcessPending()
		{
			if (_pending.Count > 0)
			{
				// Entries already destroyed compare equal to null under Unity's overloaded == and
				// are dropped here.
				GameBehaviour[] pending = _pending.Where(b => b != null).ToArray();
				_pending.Clear();
				Register(pending, true, true);
			}
			if (_kept.Count > 0)
			{
				GameBehaviour[] kept = _kept.Where(b => b != null).ToArray();
				_kept.Clear();
				foreach (GameBehaviour b in kept)
					b.VStart();
			}
		}

		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			// Takes every live behaviour, so that the next ProcessPending calls VStart on each one
			// again even though _started already holds it.
			_kept = _behaviours.Where(b => b != null).ToList();
		}

		private IEnumerable<GameBehaviour> Running()
		{
			// The array is a snapshot, so registering or unregistering during a loop leaves the
			// loop unchanged. The null checks in the loops skip behaviours destroyed earlier in
			// the same pass.
			_behaviours.RemoveAll(b => b == null);
			return _behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy).ToArray();
		}

		private void FixedUpdate()
		{
			ProcessPending();
			foreach (GameBehaviour b in Running())
				if (b != null) b.VFixedUpdate();
		}

		private void Update()
		{
			ProcessPending();
			foreach (GameBehaviour b in Running())
				if (b != null) b.VUpdate();
		}

		private void LateUpdate()
		{
			// LateUpdate does not process the queue, so behaviours queued after Update wait for
			// the next FixedUpdate or Update.
			foreach (GameBehaviour b in Running())
				if (b != null) b.VLateUpdate();
		}

		private void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}
	}
}

/*
 * Drives the particle systems, legacy Animations and Animators listed on an effect prefab. Play
 * restarts every one of them at timeScale, and Stop halts particles and animations and disables
 * the animators. SetTimeScale pushes a new speed to particles and animators. Play(duration) also
 * starts a coroutine that returns the object to GameObjectPool when the delay ends. SetActive maps
 * to Play or Stop.
 */
using System;
using System.Collections;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace pure.scene.asset
{
	/// <summary>
	///     用于特效预制物控制
	/// </summary>
	public abstract class FxBulletPrefab_Dll : MonoBehaviour
	{
		/// <summary>
		///     一般特效
		/// </summary>
		[SerializeField] private Animation[] _animations = new Animation[0];

		[SerializeField] private ParticleSystem[] _particles = new ParticleSystem[0];

		/// <summary>
		///     3d的动画
		/// </summary>
		[SerializeField] private Animator[] _animators = new Animator[0];

		[NonSerialized] public float timeScale = 1;

		/// <summary>
		/// Stops the particles and asks for a scale of 1. If timeScale is already near 1,
		/// SetTimeScale returns early and re-applies no speeds.
		/// </summary>
		internal void OnEnable()
		{
			if (_particles != null)
				for (var i = 0; i < _particles.Length; i++)
					if (_particles[i])
						_particles[i].Stop();

			SetTimeScale(1);
		}

		/// <summary>
		///     停止特效
		/// </summary>
		public void Stop()
		{
			if (_particles != null)
				foreach (var e in _particles)
					if (e)
						e.Stop();
			if (_animations != null)
				foreach (var e in _animations)
					if (e)
						e.Stop();
			// Animators have no stop here, so they are frozen by disabling them.
			if (_animators != null)
				foreach (var e in _animators)
					if (e)
						e.enabled = false;
		}

		public void Play(float duration)
		{
			Play();
			StartCoroutine(delay_play(duration));
		}

		/// <summary>
		///     播放特效
		/// </summary>
		public void Play()
		{
			if (_particles != null)
				foreach (var e in _particles)
					if (e)
					{
						// main is a module handle, and writes through it change the particle
						// system itself.
						var main = e.main;
						e.Stop();
						main.simulationSpeed = timeScale;
						// The false argument limits Play to this system, since child systems are
						// listed in the array themselves.
						e.Play(false);
					}

			if (_animations != null)
				foreach (var e in _animations)
					if (e)
					{
						e.Stop();
						e.Play();
					}

			if (_animators != null)
				foreach (var e in _animators)
					if (e)
					{
						e.speed = timeScale;
						e.enabled = true;
					}
		}

		public void SetTimeScale(float scale)
		{
			// Changes within 0.001 are ignored, so going from 1 to 1.0005 does nothing.
			if (Mathf.Abs(scale - timeScale) <= 0.001f) return;

			timeScale = scale;

			if (_particles != null)
				foreach (var e in _particles)
					if (e)
					{
						var main = e.main;
						main.simulationSpeed = timeScale;
					}

			if (_animators != null)
				foreach (var e in _animators)
					if (e)
						e.speed = scale;
		}

		/// <summary>
		/// Steps the delay enumerator once per frame, then returns the whole object to the pool.
		/// </summary>
		private IEnumerator delay_play(float due)
		{
			var e = CoroutineTask.Delay(due);
			while (e.MoveNext()) yield return null;
			GameObjectPool.Back(gameObject);
		}
		
		public void SetActive(bool val)
		{
			if (val)
			{
				Play();
			}
			else
			{
				Stop();
			}
		}
		
	}
}

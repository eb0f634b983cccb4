/*
 * Set records the dissolve state wanted for a bullet, and Tick pushes it to the bullet's materials
 * only when it differs from what was last applied. The renderers under the bullet's BulletRenderer
 * are gathered on first need and reused.
 */
using System;
using System.Collections.Generic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.material;
using UnityEngine;

namespace game.ai.firefx {
	public class BulletDissolver : IAuxInternalTick {
		struct shader_val {
			internal bool  vis;
			internal float val;

			internal bool same(shader_val v) {
				// A tolerance stops tiny float differences from setting the shader again on every
				// tick.
				return v.vis == vis && Math.Abs(v.val - val) < 0.00001f;
			}
		}

		IBullet _bullet;

		shader_val _set;
		shader_val _current;

		List<Material> _materials;
		List<Renderer> _renderers;

		public void SetEntity(IEntity entity) {
			_bullet = entity as IBullet;
		}

		public void Enter() {

		}

		public void Tick(double now) {
			if (_set.same(_current))
				return;

			make_material();
			// With no BulletRenderer yet, _materials stays null, so the next Tick tries again.
			if (_materials == null)
				return;

			// The keyword and the threshold are compared apart, so only the part that changed is
			// set.
			if (_set.vis != _current.vis) {
				_materials.EnableKey(ShaderProperty.KDissolveOn, _set.vis);
				_current.vis = _set.vis;
			}

			if (Math.Abs(_set.val - _current.val) > 0.00001f) {
				_renderers.SetFloat(ShaderProperty.DissolveThreshold, _set.val);
				_current.val = _set.val;
			}
		}

		/// <summary>
		/// Runs its search only while nothing is gathered; once built, the lists are kept, so
		/// renderers added later are not picked up.
		/// </summary>
		void make_material() {
			if (_materials != null)
				return;

			var renderer = _bullet.GetAttach<BulletRenderer>();
			if (renderer == null)
				return;

			var go = renderer.gameObject;
			_renderers = new List<Renderer>();
			go.GetComponentsInChildren(_renderers);

			_materials = new List<Material>();
			foreach (var r in _renderers)
				_materials.AddRange(r.materials);
		}

		public void Set(bool ok, float val) {
			this._set = new shader_val {
				vis = ok,
				val = val
			};
		}

		public void Exit() {
		}
	}
}

/*
 * Collects named progress slots for a scene load and exposes their sum as one progress source for
 * an attached progress bar.
 */
using System;
using System.Collections.Generic;
using game.mediator;
using pure.utils.task;

namespace game.scene
{
	public class SceneLoadData : IProgressable
	{
		public class Slot
		{
			public string? name;
			public float progress;
		}

		public string? scene { get; set; }

		public string? extra { get; set; }
		
		public MediatorCore? transitionPanel { get; set; }

		private readonly List<Slot> _slots = new();

		private IProgressBar? _bar;
		public IProgressBar? progressBar
		{
			get => _bar;
			set
			{
				if (_bar == value)
				{
					return;
				}
				if (_bar != null)
				{
					_bar.Remove(this);
				}
				_bar = value;
				if (_bar != null)
				{
					_bar.Add(this);
				}
			}
		}

		/// <summary>
		/// Names are unique: asking for an existing name returns that slot, so two users of the
		/// same name share progress.
		/// </summary>
		public Slot AddSlot(string value)
		{
			for (var i = 0; i < _slots.Count; i++)
			{
				if (_slots[i].name == value)
				{
					return _slots[i];
				}
			}

			var s = new Slot
			{
				name = value
			};
			_slots.Add(s);
			return s;
		}
		
		/// <summary>
		/// Sums slot progress into the current value; with slots at 1, 0.5 and 0 it reports 1.5 of
		/// 3. It does nothing when no bar is attached.
		/// </summary>
		public void Update()
		{
			if (_bar == null)
			{
				return;
			}
			var total = 0f;
			for (var i = 0; i < _slots.Count; i++)
			{
				total += _slots[i].progress;
			}
			_current = total;
			_bar.Update();
		}
		
		private float _current;
		
		string IProgressable.description => "Scene Loading";

		float IProgressable.currentValue => _current;

		/// <summary>
		/// At least 1, so an empty slot list never gives a zero total.
		/// </summary>
		float IProgressable.totalValue => Math.Max(1, _slots.Count);
	}
}

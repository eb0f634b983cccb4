/*
 * Keeps one queue of FocusArrow per tutor group id in a static dictionary. Add creates a group's
 * queue on first use and appends an arrow for the node, unless an arrow with the same guid is
 * already queued. UpdateNow drives every queue once per call. Within a queue, arrows are updated
 * in order, and the queue stops at the first arrow still in progress. If an arrow failed, arrows
 * are undone backward from it until one returns to Running. RemoveGroup and Clear dispose queues,
 * which stops their arrows and returns the pooled list.
 */
using System.Collections.Generic;

using Pool  = pure.utils.memory.ListPool<game.tutor.FocusArrow>;

namespace game.tutor{
	using LuaAttri = pure.lua.LuaNameSpaceAttribute;
	[XLua.LuaCallCSharpAttribute(XLua.GenFlag.No)]
	[LuaAttri]
	public class ArrowQueue : System.IDisposable	{
		static readonly Dictionary<long, ArrowQueue> m_queue = new Dictionary<long, ArrowQueue>();

		[LuaAttri]
		static public void Add(ITutorNode node)
		{
			var groupId = node.groupId;
			ArrowQueue groupQue;
			if(!m_queue.TryGetValue(groupId, out groupQue))
			{
				groupQue = new ArrowQueue(groupId);
				m_queue.Add(groupId, groupQue);
			}

			groupQue.insert(node);
		}

		[LuaAttri]
		static public void RemoveGroup(long node)
		{
			ArrowQueue groupQue;
			if(m_queue.TryGetValue(node, out groupQue))
			{
				groupQue.Dispose();
				m_queue.Remove(node);
			}
		}

		[XLua.BlackList] static internal void Clear()
		{
			foreach(var kv in m_queue)
			{
				kv.Value.Dispose();
			}
			m_queue.Clear();
		}
		[XLua.BlackList] static internal void UpdateNow(double now)
		{
			foreach(var kv in m_queue)
			{
				kv.Value.update(now);
			}
		}

		List<FocusArrow> _list = Pool.Get();
		internal ArrowQueue(long id)
		{
			nodeId = id;
		}

		internal long nodeId {get; }
		void insert(ITutorNode node)
		{
			var id = node.guid;
			for(int i = 0; i < _list.Count; i ++)
			{
				if(_list[i].guid == id) return;
			}
			var arrow = new FocusArrow(node);
			_list.Add(arrow);
		}

		void update(double now)
		{
			int N = -1;
			for(int i = 0; i < _list.Count; ++i)
			{
				var ar = _list[i];
				ar.Update(now);
				// An arrow that is still in progress blocks the arrows after it, so later arrows
				// in this group are not updated during this call.
				if(ar.status == FocusArrow.Status.Running || ar.status == FocusArrow.Status.Loading || ar.status == FocusArrow.Status.Wait)
				{
					return;
				}
				if(ar.status == FocusArrow.Status.Failure)
				{
					N = i;
					break;
				}
			}
			if( N != -1)
			{
				// Undo walks back from the failed arrow toward the front and stops at the first
				// arrow whose Undo puts it back into Running.
				for(int i = N; i >= 0; i--)
				{
					var ar = _list[i];
					ar.Undo();
					if(ar.status == FocusArrow.Status.Running)
					{
						return;
					}
				}
			}
		}

		bool _disposed = false;
		internal void do_dispose()
		{
			// The _disposed flag makes later calls do nothing, so the list is stopped and returned
			// to the pool once even if both Dispose and the finalizer run.
			if(_disposed) return;
			_disposed = true;
			if(_list != null)
			{
				foreach(var i in _list)
				{
					i.Stop();
				}
				Pool.Release(_list);
				_list = null;
			}
		}

		~ArrowQueue()
		{
			do_dispose();
		}

		public void Dispose()
		{
			do_dispose();
			System.GC.SuppressFinalize(this);
		}
	}
}

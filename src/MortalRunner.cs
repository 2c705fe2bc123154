/*
 * Keeps IMortal objects in insertion order. Once Run starts a scheduler coroutine, it advances
 * each object by the frame's delta time every frame. Objects reporting IsDead are removed and
 * released. Close stops the coroutine and releases the rest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex {
	public class MortalRunner : IClosable {
		readonly LinkedList<IMortal> objects = new LinkedList<IMortal>();
		Scheduler.UpdateHandle handleRun;

		public int Count {
			get {
				return objects.Count;
			}
		}

		public void Add(IMortal m)
		{
			// Null objects are ignored, so the loop never sees one.
			if(m == null )
				return;
			objects.AddLast(m);
		}

		public void Close()
		{
			handleRun.Invalidate();
			objects.ReleaseOrDestroyOrCloseItems();
			objects.Clear();
		}

		public void Run()
		{
			ScheduleExtension.StartSchedulerUpdate(CO_Run(), ref handleRun);
		}

		IEnumerator CO_Run()
		{
			while(true) {
				var tdelta = Time.deltaTime;
				LinkedListNode<IMortal> next;
				// next is read before updating, so removing the current node does not break the
				// walk. Objects appended during the pass are reached in the same frame.
				for(var node = objects.First; node != null; node = next) {
					next = node.Next;
					var m = node.Value;
					m.UpdateTime(tdelta);
					// 객체 제거
					if(m.IsDead) {
						objects.Remove(node);

						if(m == null)
							continue;

						m.ReleaseOrDestroyOrClose();
					}
				}

				yield return null;
			}
		}
	}
}

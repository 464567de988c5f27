/*
 * Keeps an undo/redo list of Entry objects, with pos marking the last applied entry. insert drops
 * any redoable tail before appending, and undo and redo move pos one entry and report whether
 * another step remains. Sequences nest by a depth count. Closing the outermost sequence folds
 * every entry inserted since it started into one CompositeEntry, so that a single undo reverses
 * them all, while abortSequence ends a sequence without merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace core.util {
	public class History {
		List<Entry> entries = new List<Entry>();
		/// <summary>
		/// -1 means nothing to undo, and pos+1 is the next index to redo.
		/// </summary>
		int pos = -1;
		int sequenceCount = 0;
		int? sequencingFrom = null;

		public bool isSequencing {
			get {
				return sequencingFrom != null;
			}
		}
		public bool canUndo {
			get {
				return 0 <= pos;
			}
		}

		public bool canRedo {
			get {
				return pos+1 < entries.Count;
			}
		}

		public void reset() {
			entries.Clear();
			pos = -1;
			sequenceCount = 0;
			sequencingFrom = null;
		}

		/// <summary>
		/// With five entries and pos 2, entries 3 and 4 are removed, the new entry lands at index 3
		/// and pos becomes 3.
		/// </summary>
		public void insert(Entry entry) {
			if(pos + 1 < entries.Count) {
				int removeCount = entries.Count - 1 - pos;
				entries.RemoveRange(pos + 1, removeCount);
			}
			pos = entries.Count;
			entries.Add(entry);
		}

		public bool undo() {
			if(0 <= pos) {
				for(; ; ) {
					Entry e = entries[pos];
					pos=pos - 1;
					e.undo();
					break;
				}
			}
			return 0 <= pos;
		}
		public bool redo() {
			if(pos+1< entries.Count) {
				for(; ; ) {
					pos =pos+ 1;
					entries[pos].redo();
					break;
				}
			}
			return pos+1 < entries.Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void startSequence() {
			Assert.assert(0 <= sequenceCount);
			Assert.assert(sequenceCount != 0 || !sequencingFrom.HasValue);
			++sequenceCount;
			if(sequenceCount == 1) {
				// Only the outermost start records where the group begins; nested starts just
				// deepen the count.
				sequencingFrom = pos + 1;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void closeSequence() {
			Assert.assert(0 < sequenceCount && sequencingFrom.HasValue);
			--sequenceCount;
			if(sequenceCount == 0) {
				int from = sequencingFrom.Value;
				sequencingFrom = null;

				Assert.assert(from <= entries.Count);
				// Zero or one new entries are left unwrapped.
				if(1 < entries.Count - from) {
					CompositeEntry a = new CompositeEntry();
					for(int i = from; i < entries.Count; ++i) {
						a.AddEntry(entries[i]);
					}
					entries.RemoveRange(from, entries.Count - from);
					insert(a);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void abortSequence() {
			Assert.assert(0 < sequenceCount && sequencingFrom.HasValue);
			--sequenceCount;
			if(sequenceCount == 0) {
				sequencingFrom = null;
			}
		}

		public abstract class Entry {
			public abstract void undo();
			public abstract void redo();
		}

		private class CompositeEntry : Entry {
			History history = new History();
			public void AddEntry(Entry a) {
				history.insert(a);
			}
			/// <summary>
			/// Each inner undo reports whether more remain, so this rolls back every child, last
			/// first.
			/// </summary>
			public override void undo() {
				while(history.undo());
			}

			public override void redo() {
				while(history.redo());
			}
		}
	}
}

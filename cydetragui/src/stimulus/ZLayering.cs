/*
 * Keeps an ordered list of stimulus items for each base z-index and moves items within that list.
 * Each item's zIndex is kept equal to base plus list slot plus one. Adding either appends at the
 * top or places an item at its stored zIndex, and removing shifts the items above it down by one.
 * A move clamps the requested index to the list's range, then bubbles the item along by swaps. The
 * target moves one step further past each neighbour that does not overlap the item.
 */
using core.project;
using core.util;
using core.vecmath;

using cydetra.gui.design;

using System;
using System.Collections.Generic;
using System.Linq;

namespace cydetra.gui.stimulus {
	public class ZLayering {
		public enum ZIndexChange { Bottom, Down, Up, Top, };
		private const int BACKGROUND_LAYER = 0;
		private const int TOOLTIP_LAYER = 1073741823;
		private const int TOOLTIP_ZINDEX = 2147483646;
		private Dictionary<int, List<StimulusContent>> _layering;

		public ZLayering() {
			_layering = new();
			_layering[BACKGROUND_LAYER] = new();
			_layering[TOOLTIP_LAYER] = new();
		}

		public void clear() {
			_layering[BACKGROUND_LAYER].Clear();
			_layering[TOOLTIP_LAYER].Clear();
		}

		public void add(StimulusContent content) {
			if(content.zIndex == content.BaseZIndex)
				append(content);
			else
				insert(content);
		}

		private void insert(StimulusContent content) {
			Assert.assert(_layering.TryGetValue(content.BaseZIndex, out List<StimulusContent> list));
			Assert.assert(!list.Contains(content));

			// An item with zIndex base+3 goes to slot 2, and a shorter list is padded with nulls
			// so that slot exists.
			int idx = content.zIndex - content.BaseZIndex;
			while(list.Count < idx)
				list.Add(null);

			Assert.assert(list[idx-1] == null);
			list[idx-1] = content;
		}

		private void append(StimulusContent content) {
			if(_layering.TryGetValue(content.BaseZIndex, out var list)) {
				Assert.assert(!list.Contains(content));
				list.Add(content);
				// The first item appended to a list gets base+1, the second gets base+2.
				content.zIndex = content.BaseZIndex + list.Count;
			} else { // custom z-index
				// A base with no list leaves the item untracked at its base index.
				content.zIndex = content.BaseZIndex;
			}
		}
		
		public void remove(StimulusContent content) {
			Assert.assert(content.BaseZIndex != TOOLTIP_ZINDEX);
			Assert.assert(_layering.TryGetValue(content.BaseZIndex, out var list));

			int idx = list.FindIndex(0, ex => ex == content);
			Assert.assert(idx != -1);

			list.RemoveAt(idx);
			// Items above the removed slot move down one, so zIndex stays base plus slot plus one.
			for(int i = idx; i < list.Count; i++) {
				list[i].zIndex--;
			}
		}

		public int update(StimulusContent content, ZIndexChange change) {
			Assert.assert(content.BaseZIndex != TOOLTIP_ZINDEX);
			switch(change) {
			case ZIndexChange.Bottom: return setZIndex(content, int.MinValue);
			case ZIndexChange.Down: return setZIndex(content, content.zIndex - 1);
			case ZIndexChange.Up: return setZIndex(content, content.zIndex + 1);
			case ZIndexChange.Top: return setZIndex(content, int.MaxValue);
			}
			Assert.fail();
			throw new ArgumentOutOfRangeException(nameof(change));
		}

		public int setZIndex(StimulusContent content, int newZIndex) {
			Assert.assert(content.BaseZIndex != TOOLTIP_ZINDEX);
			Assert.assert(_layering.TryGetValue(content.BaseZIndex, out var list));

			// With base 0 and items A, B, C at 1, 2, 3, moving A to Top clamps int.MaxValue to 3,
			// giving idx 0 and target 2; two swaps leave B, C, A, and A returns 3.
			newZIndex = Math.Clamp(newZIndex, content.BaseZIndex + 1, content.BaseZIndex + list.Count);
			var idx = list.FindIndex(0, ex => ex == content);
			var target = newZIndex - content.BaseZIndex - 1;
			Assert.assert(idx != -1);
			Assert.assert(content.zIndex == content.BaseZIndex + idx + 1);
			Assert.assert(0 <= target && target < list.Count);

			if(target < idx) {
				for(int j = idx; target < j; j--) {
					swap(list, j, j - 1);
					// If the last-swapped content doesn't overlap with the current one,
					// decrease `target`.
					if(!Rect2d.intersected(list[j].rect, list[j - 1].rect, rightClosure: true)) {
						target = Math.Max(0, target - 1);
					}
				}
			} else {
				for(int j = idx; j < target; j++) {
					swap(list, j, j + 1);
					// If the last-swapped content doesn't overlap with the current one,
					// increase `target`.
					if(!Rect2d.intersected(list[j].rect, list[j + 1].rect, rightClosure: true)) {
						target = Math.Min(target + 1, list.Count - 1);
					}
				}
			}
			return content.zIndex;
		}
		private static void swap(List<StimulusContent> _layer, int i, int j) {
			var aux = _layer[i];
			_layer[i] = _layer[j];
			_layer[j] = aux;

			// The zIndex values stay with the slots, not the items, so each slot keeps its base
			// plus slot plus one value.
			var tmp = _layer[i].zIndex;
			_layer[i].zIndex = _layer[j].zIndex;
			_layer[j].zIndex = tmp;
		}
	}
}

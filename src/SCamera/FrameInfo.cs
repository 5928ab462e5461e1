/*
 * Describes a frame layout by its size fields and an ordered list of rectangles. Its shot count is
 * the number of rectangles added, and GetFrameRect returns them by insertion order, throwing for
 * an index outside the list.
 */
using System.Collections.Generic;
using System.Windows;

namespace FunShot.SCamera
{
	public class FrameInfo
	{
		public int FrameType;
		public int PaddingWidth;
		public int FrameWidth;
		public int FrameHeight;
		public Rect FullFrameRect;
		public List<Rect> _FrameRects;

		public FrameInfo()
		{
			_FrameRects = new List<Rect>();
		}

		public int GetFrameMaxShot()
		{
			return this._FrameRects.Count;
		}

		public Rect GetFrameRect(int frameIndex)
		{
			return this._FrameRects[frameIndex];
		}

		public void AddFrameRect(Rect rect)
		{
			this._FrameRects.Add(rect);
		}
		
	}
}

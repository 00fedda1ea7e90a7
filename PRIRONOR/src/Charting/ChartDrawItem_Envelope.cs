using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// An envelope: three rows (prices), row 0 between rows 1 and 2, each from the leftmost to the
	/// rightmost of the points' X. Its handles are the rows' left ends (0, 1, 2) and right ends
	/// (6, 7, 8).
	/// </summary>
	public class ChartDrawItem_Envelope : ChartDrawItem
	{
		public ChartDrawItem_Envelope() : base(DrawType.Envelope, 3)
		{
		}

		private PointF Corner(float x, int row) => RotatePoint(new PointF(x, PixelCoord[row].Y));

		public override IEnumerable<KeyValuePair<int, PointF>> Handles()
		{
			float left = PixelCoord.Min(p => p.X), right = PixelCoord.Max(p => p.X);
			for (int row = 0; row < 3; row++)
			{
				yield return new KeyValuePair<int, PointF>(row, Corner(left, row));
				yield return new KeyValuePair<int, PointF>(6 + row, Corner(right, row));
			}
		}

		public override IEnumerable<PointF[]> Segments()
		{
			float left = PixelCoord.Min(p => p.X), right = PixelCoord.Max(p => p.X);
			for (int row = 0; row < 3; row++)
				yield return new[] { Corner(left, row), Corner(right, row) };
		}
	}
}

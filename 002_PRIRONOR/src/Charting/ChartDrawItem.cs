using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A drawing on a chart pane. Coords hold its points in chart values, PixelCoord the same
	/// points in pixels; a rotated item keeps its unrotated shape in PixelCoord and the shape on
	/// screen in RotatedPixelCoord, turned by RotateAngle (radians) around CenterPoint.
	/// </summary>
	public class ChartDrawItem
	{
		/// <summary>
		/// The cursor over an item's rotate handle.
		/// </summary>
		public static Cursor RotateCursor = Cursors.SizeAll;

		/// <summary>
		/// How near (pixels) the pointer must be to a point or a segment to hit it.
		/// </summary>
		public const int DetectDistance = 5;

		public ChartDrawItem(DrawType drawType, int relevantCoords)
		{
			DrawType = drawType;
			RelevantCoords = relevantCoords;
			Coords = new ChartXY[relevantCoords];
			PixelCoord = new PointF[relevantCoords];
			RotatedPixelCoord = new PointF[relevantCoords];
		}

		public DrawType DrawType { get; }
		/// <summary>
		/// The number of points that make the item.
		/// </summary>
		public int RelevantCoords { get; }
		public ChartXY[] Coords;
		public PointF[] PixelCoord;
		public PointF[] RotatedPixelCoord;
		public DrawItemFlags Flags { get; set; }
		public float RotateAngle { get; set; }
		public PointF CenterPoint { get; private set; }
		public bool WasDragged { get; set; }
		public string Hint { get; set; }
		public List<Image> HintImages { get; set; }
		public List<string> HintPatterns { get; set; }
		/// <summary>
		/// The item's fill hatch; empty is the default one.
		/// </summary>
		public string DrawingHatch { get; set; } = "";

		/// <summary>
		/// Takes the centre of the points as the centre of rotation.
		/// </summary>
		public void CalcRotation()
		{
			var points = PixelCoord.Take(RelevantCoords).ToList();
			CenterPoint = new PointF(points.Average(p => p.X), points.Average(p => p.Y));
		}

		public PointF RotatePoint(PointF p) => Turn(p, RotateAngle);

		public PointF UnrotatePoint(PointF p) => Turn(p, -RotateAngle);

		private PointF Turn(PointF p, float angle)
		{
			double dx = p.X - CenterPoint.X, dy = p.Y - CenterPoint.Y, cos = Math.Cos(angle), sin = Math.Sin(angle);
			return new PointF((float)(CenterPoint.X + dx * cos - dy * sin), (float)(CenterPoint.Y + dx * sin + dy * cos));
		}

		/// <summary>
		/// Brings the rotated copy of a point in line with its moved pixel point.
		/// </summary>
		public void ResetPixelCoords(int point)
		{
			RotatedPixelCoord[point] = RotatePoint(PixelCoord[point]);
		}

		/// <summary>
		/// Keeps the points' X between the left and right pixels.
		/// </summary>
		public void ClipPixels(int left, int right)
		{
			for (int i = 0; i < RelevantCoords; i++)
				PixelCoord[i].X = Math.Max(left, Math.Min(right, PixelCoord[i].X));
		}

		/// <summary>
		/// The point under (x, y) inside area, with the cursor for it: a point's index and a size
		/// cursor, 5 (move the whole item) and the cross on a segment, or -1 and the default cursor.
		/// </summary>
		public int Detect(Rectangle area, int x, int y, out Cursor cursor)
		{
			cursor = Cursors.Default;
			if (!area.Contains(x, y)) return -1;
			var p = new PointF(x, y);
			for (int i = 0; i < RelevantCoords; i++)
				if (Math.Abs(RotatedPixelCoord[i].X - x) <= DetectDistance && Math.Abs(RotatedPixelCoord[i].Y - y) <= DetectDistance)
				{
					cursor = Cursors.SizeAll;
					return i;
				}
			for (int i = 1; i < RelevantCoords; i++)
				if (ChartWindow.DistanceOfPointToLine(RotatedPixelCoord[i - 1], RotatedPixelCoord[i], p) <= DetectDistance)
				{
					cursor = Cursors.Cross;
					return 5;
				}
			return -1;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A drawing on a chart pane. Coords hold its points in chart values, PixelCoord the same
	/// points in pixels; a rotated item keeps its unrotated shape in PixelCoord and the shape on
	/// screen in RotatedPixelCoord, turned by RotateAngle (radians) around CenterPoint. The
	/// chart's layout keeps the items with their pane, chart values, angle and options.
	/// </summary>
	[XmlInclude(typeof(ChartDrawItem_Line)), XmlInclude(typeof(ChartDrawItem_Envelope))]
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

		/// <summary>
		/// How far (pixels) the rotate handle is above the item's centre.
		/// </summary>
		public const int RotateHandleDistance = 20;

		/// <summary>
		/// An item read from the layout; its pixels come with its pane's axes.
		/// </summary>
		public ChartDrawItem()
		{
		}

		public ChartDrawItem(DrawType drawType, int relevantCoords)
		{
			DrawType = drawType;
			Coords = new ChartXY[relevantCoords];
			PixelCoord = new PointF[relevantCoords];
			RotatedPixelCoord = new PointF[relevantCoords];
		}

		public DrawType DrawType { get; set; }
		/// <summary>
		/// The number of points that make the item.
		/// </summary>
		public int RelevantCoords => Coords.Length;
		/// <summary>
		/// The pane the item is on.
		/// </summary>
		public int Pane;
		public ChartXY[] Coords;
		[XmlIgnore]
		public PointF[] PixelCoord;
		[XmlIgnore]
		public PointF[] RotatedPixelCoord;
		public DrawItemFlags Flags { get; set; }
		public float RotateAngle { get; set; }
		[XmlIgnore]
		public PointF CenterPoint { get; private set; }
		[XmlIgnore]
		public bool WasDragged { get; set; }
		public string Hint { get; set; }
		[XmlIgnore]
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
		/// A copy to edit, with its own points.
		/// </summary>
		public ChartDrawItem Copy()
		{
			var copy = (ChartDrawItem)MemberwiseClone();
			copy.Coords = (ChartXY[])Coords.Clone();
			copy.PixelCoord = (PointF[])PixelCoord.Clone();
			copy.RotatedPixelCoord = (PointF[])RotatedPixelCoord.Clone();
			return copy;
		}

		/// <summary>
		/// The handle that turns the item: above its centre, turned with it.
		/// </summary>
		public PointF RotateHandle => RotatePoint(new PointF(CenterPoint.X, PixelCoord.Take(RelevantCoords).Min(p => p.Y) - RotateHandleDistance));

		/// <summary>
		/// The point under (x, y) inside area, with the cursor for it: 10 and the rotate cursor on
		/// the rotate handle, a handle's index (Handles) and a size cursor, 5 (move the whole
		/// item) and the cross on a segment, or -1 and the default cursor.
		/// </summary>
		public int Detect(Rectangle area, int x, int y, out Cursor cursor)
		{
			cursor = Cursors.Default;
			if (!area.Contains(x, y)) return -1;
			var p = new PointF(x, y);
			if (Near(RotateHandle, p))
			{
				cursor = RotateCursor;
				return 10;
			}
			foreach (var handle in Handles())
				if (Near(handle.Value, p))
				{
					cursor = Cursors.SizeAll;
					return handle.Key;
				}
			foreach (var segment in Segments())
				if (ChartWindow.DistanceOfPointToLine(segment[0], segment[1], p) <= DetectDistance)
				{
					cursor = Cursors.Cross;
					return 5;
				}
			return -1;
		}

		private static bool Near(PointF a, PointF b) => Math.Abs(a.X - b.X) <= DetectDistance && Math.Abs(a.Y - b.Y) <= DetectDistance;

		/// <summary>
		/// The handles by index, on screen: the item's points.
		/// </summary>
		public virtual IEnumerable<KeyValuePair<int, PointF>> Handles()
		{
			for (int i = 0; i < RelevantCoords; i++)
				yield return new KeyValuePair<int, PointF>(i, RotatedPixelCoord[i]);
		}

		/// <summary>
		/// The segments drawn, on screen: from each point to the next.
		/// </summary>
		public virtual IEnumerable<PointF[]> Segments()
		{
			for (int i = 1; i < RelevantCoords; i++)
				yield return new[] { RotatedPixelCoord[i - 1], RotatedPixelCoord[i] };
		}

		/// <summary>
		/// Paints the item's segments, its handles and its rotate handle.
		/// </summary>
		public void Paint(Graphics g, Pen pen)
		{
			foreach (var segment in Segments())
				g.DrawLine(pen, segment[0], segment[1]);
			foreach (var handle in Handles())
				g.FillRectangle(pen.Brush, handle.Value.X - 3, handle.Value.Y - 3, 6, 6);
			var rotate = RotateHandle;
			g.DrawEllipse(pen, rotate.X - 4, rotate.Y - 4, 8, 8);
		}
	}
}

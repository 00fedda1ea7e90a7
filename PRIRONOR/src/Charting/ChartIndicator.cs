using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// An indicator shown on a chart pane, with its legend's rectangle and the pixels it drew
	/// per layer for hit tests.
	/// </summary>
	public class ChartIndicator
	{
		public ChartIndicator(Indicator indicator)
		{
			Indicator = indicator;
		}

		public Indicator Indicator { get; }
		public Rectangle LegendRect;
		/// <summary>
		/// The compile errors of a paintbar's script; null or empty for none.
		/// </summary>
		public string CompileErrors;
		/// <summary>
		/// The region the indicator drew on each layer.
		/// </summary>
		public readonly System.Collections.Generic.Dictionary<Indicator.Layer, Region> Drawn = new System.Collections.Generic.Dictionary<Indicator.Layer, Region>();

		/// <summary>
		/// Whether the indicator drew at (x, y) on the layer.
		/// </summary>
		public bool Detect(Indicator.Layer layer, int x, int y)
		{
			return Drawn.TryGetValue(layer, out Region region) && region.IsVisible(x, y);
		}
	}
}

// Stand-in for Steema TeeChart (Steema.TeeChart), a chart renderer that no package registry serves.
namespace Steema.TeeChart
{
	/// <summary>
	/// The axes of a TChart: Bottom is horizontal, Left and Right are vertical.
	/// </summary>
	public class Axes
	{
		internal Axes(TChart tChart)
		{
			Left = new Axis(tChart, false, false);
			Right = new Axis(tChart, false, true);
			Bottom = new Axis(tChart, true, false);
		}

		public Axis Left { get; }

		public Axis Right { get; }

		public Axis Bottom { get; }
	}
}

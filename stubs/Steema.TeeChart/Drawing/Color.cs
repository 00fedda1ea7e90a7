// Stand-in for Steema TeeChart (Steema.TeeChart), a chart renderer that no package registry serves.
namespace Steema.TeeChart.Drawing
{
	/// <summary>
	/// A colour as the chart library hands it out; converts from System.Drawing.Color.
	/// </summary>
	public struct Color
	{
		readonly System.Drawing.Color value;

		Color(System.Drawing.Color value)
		{
			this.value = value;
		}

		public static implicit operator Color(System.Drawing.Color value) => new Color(value);
	}
}

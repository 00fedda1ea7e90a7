using System.Drawing;
using DynamicExpresso;
using DynamicExpresso.Exceptions;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A paintbar: a user script, a condition on a bar's Open, High, Low, Close and Volume, that
	/// colours the bars it holds for. A script that does not compile colours none and keeps its
	/// errors, which its legend shows.
	/// </summary>
	public class Ind_Paintbar : Indicator
	{
		private readonly Lambda _condition;

		public Ind_Paintbar(string script)
		{
			Script = script;
			try
			{
				_condition = new Interpreter().Parse(script, typeof(bool), new Parameter("Open", typeof(double)), new Parameter("High", typeof(double)),
					new Parameter("Low", typeof(double)), new Parameter("Close", typeof(double)), new Parameter("Volume", typeof(double)));
			}
			catch (ParseException ex)
			{
				CompileErrors = ex.Message;
			}
		}

		public string Script { get; }
		public string CompileErrors { get; }
		public Color Color = Color.FromArgb(96, Color.Orange);

		/// <summary>
		/// Whether the script holds for the bar.
		/// </summary>
		public bool Paints(ChartCandle c) => _condition != null && (bool)_condition.Invoke(c.Open, c.High, c.Low, c.Close, c.Volume);

		public override string ToString() => "Paintbar " + Script;
	}
}

using System.Drawing;

namespace PRIRONOR.Properties
{
	/// <summary>
	/// The program's images, embedded in it (blank placeholders where the art is missing).
	/// </summary>
	internal static class Resources
	{
		private static Image Load(string name)
		{
			using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("PRIRONOR.Properties." + name + ".png"))
				return new Bitmap(Image.FromStream(stream));
		}

		internal static Image whitecirclex => Load(nameof(whitecirclex));
		internal static Image blackcirclex => Load(nameof(blackcirclex));
		internal static Image CopySmall => Load(nameof(CopySmall));
	}
}

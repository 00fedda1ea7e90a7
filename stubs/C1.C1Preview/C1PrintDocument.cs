// Stand-in for the ComponentOne Preview library (C1.C1Preview), a paid library that no package
// registry serves: a print document that holds the rendered images, one page each.
using System.Collections.Generic;
using System.Drawing;

namespace C1.C1Preview
{
	/// <summary>
	/// A document for print preview: the images rendered into it, in order, one page each.
	/// </summary>
	public class C1PrintDocument
	{
		readonly List<Image> _pages = new List<Image>();

		public IReadOnlyList<Image> Pages => _pages;

		/// <summary>
		/// Adds a page holding the image.
		/// </summary>
		public void AddImage(Image image)
		{
			_pages.Add(image);
		}
	}
}

using System;
using System.IO;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Reads a server reply page front to back. A skip or read that does not find what it looks for
	/// throws EndOfStreamException, which the callers take as "not present".
	/// </summary>
	public class MTPageReader
	{
		private readonly string _source;
		private int _position = 0;

		public MTPageReader(string source)
		{
			_source = source ?? "";
		}

		/// <summary>
		/// Moves past the closing '&gt;' of the next &lt;tag element. When it is missing, throws
		/// EndOfStreamException if throwAtEnd is true, else returns false and stays put.
		/// </summary>
		public bool SkipToTag(string tag, bool throwAtEnd)
		{
			int start = FindTag(tag);
			if (start < 0)
			{
				if (throwAtEnd) throw new EndOfStreamException("Tag <" + tag + "> not found");
				return false;
			}
			_position = _source.IndexOf('>', start) + 1;
			return true;
		}

		/// <summary>
		/// Returns the text up to the next &lt;tag element (e.g. "/Status" for &lt;/Status&gt;) and moves past it.
		/// </summary>
		public string ReadToTag(string tag)
		{
			int start = FindTag(tag);
			if (start < 0) throw new EndOfStreamException("Tag <" + tag + "> not found");
			string text = _source.Substring(_position, start - _position);
			_position = _source.IndexOf('>', start) + 1;
			return text;
		}

		/// <summary>
		/// Returns the text up to the marker and moves to the marker.
		/// </summary>
		public string ReadTo(string marker)
		{
			int start = _source.IndexOf(marker, _position, StringComparison.Ordinal);
			if (start < 0) throw new EndOfStreamException("'" + marker + "' not found");
			string text = _source.Substring(_position, start - _position);
			_position = start;
			return text;
		}

		/// <summary>
		/// Whether the text occurs at or after the position.
		/// </summary>
		public bool Exists(string text)
		{
			return _source.IndexOf(text, _position, StringComparison.Ordinal) >= 0;
		}

		/// <summary>
		/// Whether the text occurs at or after the position (as Exists).
		/// </summary>
		public bool ExistsS(string text)
		{
			return Exists(text);
		}

		/// <summary>
		/// Goes back to the start of the page.
		/// </summary>
		public void Rewind()
		{
			_position = 0;
		}

		public string GetSourceFromPosition()
		{
			return _source.Substring(_position);
		}

		/// <summary>
		/// The index of the next "&lt;tag" whose name ends there (followed by '&gt;', '/' or a space) and
		/// whose '&gt;' exists; -1 when there is none.
		/// </summary>
		private int FindTag(string tag)
		{
			string open = "<" + tag;
			int index = _source.IndexOf(open, _position, StringComparison.Ordinal);
			while (index >= 0)
			{
				int after = index + open.Length;
				if (after < _source.Length && (_source[after] == '>' || _source[after] == '/' || char.IsWhiteSpace(_source[after])))
					return _source.IndexOf('>', after) < 0 ? -1 : index;
				index = _source.IndexOf(open, after, StringComparison.Ordinal);
			}
			return -1;
		}
	}
}

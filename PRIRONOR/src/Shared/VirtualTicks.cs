using PRIRONOR.StoredData;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// A symbol's ticks in SData read a page (ticksPerPage ticks) at a time, straight from the
	/// symbol's tick store; index 0 is the oldest tick.
	/// </summary>
	public class VirtualTicks
	{
		private readonly SymbolData _symbol;
		private readonly int _ticksPerPage;
		private TickQuote[] _page = new TickQuote[0];
		private int _pageStart;

		public VirtualTicks(SymbolData symbol, int ticksPerPage)
		{
			_symbol = symbol;
			_ticksPerPage = ticksPerPage;
		}

		public int Count
		{
			get { return _symbol.NumTicks; }
		}

		/// <summary>
		/// The tick at index; its page is read from the store when the index leaves the page read last.
		/// </summary>
		public TickQuote this[int index]
		{
			get
			{
				if (index < _pageStart || index >= _pageStart + _page.Length)
					ReadPage(index / _ticksPerPage * _ticksPerPage);
				return _page[index - _pageStart];
			}
		}

		private void ReadPage(int start)
		{
			_symbol.SymbolLock.EnterReadLock();
			try
			{
				int count = System.Math.Max(0, System.Math.Min(_ticksPerPage, _symbol.NumTicks - start));
				_page = new TickQuote[count];
				for (int i = 0; i < count; i++) _page[i] = _symbol.GetTick(start + i);
				_pageStart = start;
			}
			finally
			{
				_symbol.SymbolLock.ExitReadLock();
			}
		}
	}
}

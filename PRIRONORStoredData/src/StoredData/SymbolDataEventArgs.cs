using System;

namespace PRIRONOR.StoredData
{
	public class SymbolDataEventArgs : EventArgs
	{
		public SymbolDataEventArgs(SymbolDataChangeType changeType)
		{
			ChangeType = changeType;
		}

		public SymbolDataChangeType ChangeType { get; private set; }
	}
}

using System;

namespace PRIRONOR
{
	/// <summary>
	/// The data of a change of the symbol of a link group.
	/// </summary>
	public class SymbolLinkChangedArgs : EventArgs
	{
	}
}

using System.IO;

namespace PRIRONOR
{
	/// <summary>
	/// A symbol by its name; the base of the stored records, which write the name first in their
	/// streams.
	/// </summary>
	public class MTSymbol
	{
		public MTSymbol(string sym)
		{
			Symbol = sym;
		}

		public MTSymbol(MTSymbol symbol)
			: this(symbol.Symbol)
		{
		}

		public string Symbol { get; private set; }

		/// <summary>
		/// Writes the symbol name (a null name is written as empty).
		/// </summary>
		public virtual void ToStream(BinaryWriter writer)
		{
			writer.Write(Symbol ?? "");
		}

		/// <summary>
		/// Reads the symbol name that ToStream wrote.
		/// </summary>
		public virtual void FromStream(BinaryReader reader)
		{
			Symbol = reader.ReadString();
		}
	}
}

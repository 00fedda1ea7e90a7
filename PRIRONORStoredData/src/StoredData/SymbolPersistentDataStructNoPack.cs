namespace PRIRONOR.StoredData
{
	/// <summary>
	/// A symbol's quote and reference fields as SymbolPersistentData keeps them in memory.
	/// </summary>
	public struct SymbolPersistentDataStructNoPack
	{
		public double Last;
		public double Bid;
		public double Ask;
		public char BidExch;
		public char AskExch;
		public long TimeStampTicks;
		public long ExDivDateTicks;
		/// <summary>
		/// The volume as older records carry it; newer ones use VolumeDouble.
		/// </summary>
		public long Volume;
		public double VolumeDouble;
		public double High;
		public double Low;
		public float BidSize;
		public float AskSize;
		public float LastVol;
		public int NumTrades;
		public double Volatility;
		public char ExchangeChar;
		public bool Marginable;
		public ShortableEnum Shortable;
		public double PrevClose;
		public double Open;
		public double AvgVol;
		public double Low52;
		public double High52;
		public double PE;
		public double Earnings;
		public double NAV;
		public double Dividend;
		public double Yield;
		public long FloatShares;
		public long MarketCap;
		public long SharesOutstanding;
		public float MinTickSize;
		public int CostMultiplier;
		public long PreviousVolume;
		public char UPC;
		public double OpenInterest;
		public double TimeValue;
		public int DaysToExpiration;
		public double Delta;
		public double Gamma;
		public double Theta;
		public double Vega;
		public double Rho;
		public double InOutOfMoney;
		public float VWAP;
		public long LastBackfillDataDate;
		public long FirstBackfillDataDate;
		public int LastHistBackfillDataDate;
		public int FilterCriteriaHash;
		public SymbolDataFlag SymbolFlags;

		public void CopyTo(ref SymbolPersistentDataStruct target)
		{
			target.Last = Last;
			target.Bid = Bid;
			target.Ask = Ask;
			target.BidExch = BidExch;
			target.AskExch = AskExch;
			target.TimeStampTicks = TimeStampTicks;
			target.ExDivDateTicks = ExDivDateTicks;
			target.Volume = Volume;
			target.VolumeDouble = VolumeDouble;
			target.High = High;
			target.Low = Low;
			target.BidSize = BidSize;
			target.AskSize = AskSize;
			target.LastVol = LastVol;
			target.NumTrades = NumTrades;
			target.Volatility = Volatility;
			target.ExchangeChar = ExchangeChar;
			target.Marginable = Marginable;
			target.Shortable = Shortable;
			target.PrevClose = PrevClose;
			target.Open = Open;
			target.AvgVol = AvgVol;
			target.Low52 = Low52;
			target.High52 = High52;
			target.PE = PE;
			target.Earnings = Earnings;
			target.NAV = NAV;
			target.Dividend = Dividend;
			target.Yield = Yield;
			target.FloatShares = FloatShares;
			target.MarketCap = MarketCap;
			target.SharesOutstanding = SharesOutstanding;
			target.MinTickSize = MinTickSize;
			target.CostMultiplier = CostMultiplier;
			target.PreviousVolume = PreviousVolume;
			target.UPC = UPC;
			target.OpenInterest = OpenInterest;
			target.TimeValue = TimeValue;
			target.DaysToExpiration = DaysToExpiration;
			target.Delta = Delta;
			target.Gamma = Gamma;
			target.Theta = Theta;
			target.Vega = Vega;
			target.Rho = Rho;
			target.InOutOfMoney = InOutOfMoney;
			target.VWAP = VWAP;
			target.LastBackfillDataDate = LastBackfillDataDate;
			target.FirstBackfillDataDate = FirstBackfillDataDate;
			target.LastHistBackfillDataDate = LastHistBackfillDataDate;
			target.FilterCriteriaHash = FilterCriteriaHash;
			target.SymbolFlags = SymbolFlags;
		}
	}
}

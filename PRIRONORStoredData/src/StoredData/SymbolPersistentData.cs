using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using static PRIRONOR.Shared.MTUtil;
using Newtonsoft.Json;
using System.Threading;
using System.Xml.Serialization;
using System.Globalization;


namespace PRIRONOR.StoredData
{
	/// <summary>
	/// Represents stored data for a symbol, such as current quote, historical data, etc.
	/// Used for persistent data and inter-process communications.
	/// </summary>
	public class SymbolPersistentData : MTSymbol
	{
		protected SymbolPersistentDataStructNoPack _data;

		private char[] _companyname;
		private char[] _exchange;
		private char[] _timeframeID;
		private char[] _defaultTimeframeID;

		public double Last {
				get { return _data.Last; }
				set {
					if (_data.Last != value)
					{
						// With no bid quote, a trade price drives the bid direction flags instead.
						// A zero last means no earlier price, so a rise from zero sets no flag,
						// and a drop to zero is ignored too.
						if (_data.Bid == 0.0)
						{
							if ((value > _data.Last) && (_data.Last != 0.0))
							{
								_data.SymbolFlags &= ~SymbolDataFlag.BidChange_Down;
								_data.SymbolFlags |= SymbolDataFlag.BidChange_Up;
							}
							else if ((value < _data.Last) && (value != 0.0))
							{
								_data.SymbolFlags &= ~SymbolDataFlag.BidChange_Up;
								_data.SymbolFlags |= SymbolDataFlag.BidChange_Down;								
							}
						}
						if (_data.Ask == 0.0)
						{
							if ((value > _data.Last) && (_data.Last != 0.0))
							{
								_data.SymbolFlags &= ~SymbolDataFlag.AskChange_Down;
								_data.SymbolFlags |= SymbolDataFlag.AskChange_Up;
							}
							else if ((value < _data.Last) && (value != 0.0))
							{
								_data.SymbolFlags &= ~SymbolDataFlag.AskChange_Up;
								_data.SymbolFlags |= SymbolDataFlag.AskChange_Down;
							}
						}
					}
					// Last is stored even when unchanged. The flags are only touched when it
					// actually moves.
					_data.Last = value;
				}
			}

		public double Bid {
				get { return _data.Bid; }
				set {
					if (_data.Bid != value)
					{
						// The up or down flag is set only between two nonzero prices. Moving from
						// zero, or to zero, keeps the previous direction. Up and Down are kept
						// exclusive so BidTick and AskTick show one state.
						if ((value > _data.Bid) && (_data.Bid != 0.0))
						{
							_data.SymbolFlags &= ~SymbolDataFlag.BidChange_Down;
							_data.SymbolFlags |= SymbolDataFlag.BidChange_Up;
						}
						else if ((value < _data.Bid) && (value != 0.0))
						{
							_data.SymbolFlags &= ~SymbolDataFlag.BidChange_Up;
							_data.SymbolFlags |= SymbolDataFlag.BidChange_Down;							
						}
						_data.Bid = value;
					}
				}
			}

		public double Ask {
				get { return _data.Ask; }
				set {
					if (_data.Ask != value)
					{
						if ((value > _data.Ask) && (_data.Ask != 0.0))
						{
							_data.SymbolFlags &= ~SymbolDataFlag.AskChange_Down;
							_data.SymbolFlags |= SymbolDataFlag.AskChange_Up;
						}
						else if ((value < _data.Ask) && (value != 0.0))
						{
							_data.SymbolFlags &= ~SymbolDataFlag.AskChange_Up;
							_data.SymbolFlags |= SymbolDataFlag.AskChange_Down;							
						}
						_data.Ask = value;
					}
				}
			}

		public char BidExch {
				get { return _data.BidExch; }
				set { _data.BidExch = value; }
			}

		public char AskExch {
				get { return _data.AskExch; }
				set { _data.AskExch = value; }
			}

		public string BidExchCode {
				get { return ExchangeGetCode(_data.BidExch); }
			}

		public string AskExchCode {
				get { return ExchangeGetCode(_data.AskExch); }
			}

		public DateTime TimeStamp {
			get
			{
				try
				{
					// The DateTime constructor throws when the ticks are out of range, for example
					// on corrupt stream data. The error is logged and a zero DateTime is returned
					// instead.
					return new DateTime(_data.TimeStampTicks);
				}
				catch (Exception ee)
				{
					if (MTLogging.Level(0))
						MTError.AddError(MTErrorObj.ErrorTypes.Software, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Continue, string.Format("Bad Timestamp: {0}", _data.TimeStampTicks), null, ee, "SymbolPersistentData");
				}
				return new DateTime(0);
			}
			set { _data.TimeStampTicks = value.Ticks; }
		}
		
		public DateTime ExDivDate {
			get
			{
				try
				{
					return new DateTime(_data.ExDivDateTicks);
				}
				catch (Exception ee)
				{
					if (MTLogging.Level(0))
						MTError.AddError(MTErrorObj.ErrorTypes.Software, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Continue, string.Format("Bad Timestamp: {0}", _data.ExDivDateTicks), null, ee, "SymbolPersistentData");
				}
				return new DateTime(0);
			}
			// Only the date part is stored; the time of day is dropped.
			set { _data.ExDivDateTicks = value.Date.Ticks; }
		}

		public double Volume {
				get { return _data.VolumeDouble; }
				set { _data.VolumeDouble = value; }
			}

		public double High {
				get { return _data.High; }
				set { _data.High = value; }
			}

		public double Low {
				get { return _data.Low; }
				set { _data.Low = value; }
			}

		public float BidSize {
				get { return _data.BidSize; }
				set { _data.BidSize = value; }
			}

		public float AskSize {
				get { return _data.AskSize; }
				set { _data.AskSize = value; }
			}

		public float LastVol {
				get { return _data.LastVol; }
				set { _data.LastVol = value; }
			}

		public int NumTrades {
				get { return _data.NumTrades; }
				set { _data.NumTrades = value; }
			}

		public double Volatility {
				get { return _data.Volatility; }
				set { _data.Volatility = value; }
			}

		public char ExchangeChar {
				get { return _data.ExchangeChar; }
				set { _data.ExchangeChar = value; }
			}

		public bool Marginable {
				get { return _data.Marginable; }
				set { _data.Marginable = value; }
			}

		public ShortableEnum Shortable {
				get { return _data.Shortable; }
				set { _data.Shortable = value; }
			}

		/// <summary>
		/// Raw previous close price... must check quote ask/bids
		/// </summary>
		public double PrevCloseRaw {
				get { return _data.PrevClose; }
				set { _data.PrevClose = value; }
			}

		public double Open {
				get { return _data.Open; }
				set { _data.Open = value; }
			}

		public double AvgVol {
				get { return _data.AvgVol; }
				set { _data.AvgVol = value; }
			}

		public double Low52 {
				get { return _data.Low52; }
				set { _data.Low52 = value; }
			}

		public double High52 {
				get { return _data.High52; }
				set { _data.High52 = value; }
			}

		public double PE {
				get { return _data.PE; }
				set { _data.PE = value; }
			}

		public double Earnings {
				get { return _data.Earnings; }
				set { _data.Earnings = value; }
			}

		public double NAV {
				get { return _data.NAV; }
				set { _data.NAV = value; }
			}

		public double Dividend {
				get { return _data.Dividend; }
				set { _data.Dividend = value; }
			}

		public double Yield {
				get { return _data.Yield; }
				set { _data.Yield = value; }
			}

		/// <summary>
		/// in shares
		/// </summary>
		public long FloatShares {
				get { return _data.FloatShares; }
				set { _data.FloatShares = value; }
			}

		public char BidTick {
				get
				{
					if ((SymbolFlags & SymbolDataFlag.BidChange_Down) != 0)
						return 'D';
					else if ((SymbolFlags & SymbolDataFlag.BidChange_Up) != 0)
						return 'U';
					else
						return ' ';
				}
			}

		public char AskTick {
				get
				{
					if ((SymbolFlags & SymbolDataFlag.AskChange_Down) != 0)
						return 'D';
					else if ((SymbolFlags & SymbolDataFlag.AskChange_Up) != 0)
						return 'U';
					else
						return ' ';
				}
			}

		public long MarketCap {
				get { return _data.MarketCap; }
				set { _data.MarketCap = value; }
			}

		public long SharesOutstanding {
				get { return _data.SharesOutstanding; }
				set { _data.SharesOutstanding = value; }
			}

		/// <summary>
		/// Minimum price change.  e.g, .01 for equities, .25 for /ES
		/// Guarenteed return value that if MinTickSize is not already 
		/// set with an override, it returns an educated price based
		/// on the symbol type (such as /ES, etc)
		/// </summary>
		public float MinTickSize {
				get
				{
					// A stored value of zero means there is no override, so a step is derived from
					// the symbol type, the exchange and, for some exchanges, the current Last
					// price. The derived step is returned but never stored, so it can change as
					// Last changes.
					if (_data.MinTickSize == 0)
					{
						float f = .01F;

						MTSymbolContract contract = new MTSymbolContract(Symbol);
						switch (contract.SymbolType)
						{
							case SymbolType.Equity:
							case SymbolType.ETF:
							case SymbolType.Index:
								{
									if (string.IsNullOrWhiteSpace(contract.Exchange) || (contract.Exchange == "US"))
									{
										// medium price penny stocks
										if ((Last < 1.0) && (Last != 0.0))
											f = .0001F;
									}
									else
									{
										switch (contract.Exchange)
										{
											case "BIT":
											case "MI":
											case "MTA":
											case "ITA":
												// Price bands are checked in ascending order, so the
												// first upper bound that fits wins. For example, a
												// Last of 3.2 falls in the band up to 5.0 and gets
												// .002.
												double price = Last;
												if (price == 0)
												{
												}
												else if (price <= 0.5)
													f = .0001F;
												else if (Last <= 1.0)
													f = .0005F;
												else if (Last <= 2.0)
													f = .001F;
												else if (Last <= 5.0)
													f = .002F;
												else if (Last <= 10.0)
													f = .005F;
												else if (Last <= 50.0)
													f = .01F;
												else if (Last <= 100.0)
													f = .05F;
												else
													f = .10F;
												break;

											case "ASX":
												if (Last == 0)
												{
												}
												else if (Last <= .10)
													f = .001F;
												else
												{
													if (Last <= 2.0)
														f = .005F;
													else
														f = .01F;
												}
												break;
												
											default:
												break;
										}
									}
								}
								break;

							case SymbolType.Option:
							case SymbolType.OptionAlt:
							case SymbolType.OptionPenny:
								// based on my experience, .05 can be a large percentage of an 
								// option contract value, so I use .01 here... better to cross
								// in spreads than to not get filled at all for an option
								break;

							case SymbolType.Futures:
								{
									switch (contract.Symbol)
									{
											// CME
										case "NQ":
										case "ES":
											f = .25F;
											break;

										case "E7":
											f = .0001F;
											break;
										case "TF":
											f = .1F;
											break;

										case "DAX":
											f = 0.5F;
											break;

										case "YM":
											f = 1F;
											break;
										case "ZN":
											// The ZN step is 1/64.
											f = (float)0.015625;
											break;

										// A futures root not listed here falls back to .001.
										default:
											f = .001F;
											break;
									}
								}
								break;
								
							case SymbolType.Forex:
							case SymbolType.Fixed:
								f = .00001F;
								break;
								
							case SymbolType.Crypto:
								f = 0.0000000001F;
								break;
						}

						return f;
					}

					return _data.MinTickSize;
				}
				set { _data.MinTickSize = value; }
			}

		public int NumDigits {
				get
				{
					// The digit count is read from the invariant-culture text of the float step, written
					// with up to ten decimals so that small steps such as 0.00001 are not printed in
					// exponent form. For example, "0.0001" has its dot at index 1 and a length of 6,
					// so it has 6 - 1 - 1 = 4 digits.
					string MTS = this.MinTickSize.ToString("0.##########", CultureInfo.InvariantCulture);

					int idx = MTS.IndexOf('.');

					// A whole step such as 1 has no dot in its text, so it has zero digits.
					if (idx < 0)
						return 0;

					return (MTS.Length - idx) - 1;
				}
			}

		/// <summary>
		/// the cost multipler for the symbol, or the PPP (points per point)... 
		/// since it has to be an int to support low level conversions, fractional
		/// values are stored negated and scaled by 1000
		/// </summary>
		public double CostMultiplier {
				get
				{
					if (_data.CostMultiplier == 0)
					{
						double dAns = 1;
						switch (MTSymbolContract.GetSymbolType(Symbol))
						{
							case SymbolType.Futures:
							case SymbolType.FuturesOption:
							case SymbolType.Option:
							case SymbolType.OptionPenny:
							case SymbolType.OptionAlt:
							case SymbolType.Fixed:
								{
									if (!string.IsNullOrWhiteSpace(Symbol))
									{
										MTSymbolContract contract = new MTSymbolContract(Symbol);
										dAns = contract.CostMultiplier;
									}
								}
								break;
						}

						if ((dAns == 0) || dAns >= 1)
						{
							// Only whole multipliers of one or more, and zero, are cached here; a
							// fractional contract multiplier is recomputed on every read. The
							// compare-exchange writes only while the field is still zero, so a
							// value stored by the setter in the meantime is not overwritten.
							Interlocked.CompareExchange(ref _data.CostMultiplier, (int)dAns, 0);
						}
						else
							return dAns;
					}

					// A negative stored value always marks a scaled fraction, so the sign decides
					// the decoding.
					if (_data.CostMultiplier >= 0)
					{
						return _data.CostMultiplier;
					}
					else
					{
						double flCostMultiplier = _data.CostMultiplier;
						return (flCostMultiplier / -1000);
					}
				}
				set
				{
					// Exactly 1 also takes the scaled branch and is stored as -1000, which still
					// reads back as 1.
					if ((value == 0) || (value > 1))
					{
						_data.CostMultiplier = (int)value;
					}
					else
					{
						// Fractions of one or less are stored negated and scaled by 1000 so they
						// fit the int field. For example, 0.1 is stored as -100 and read back as
						// -100 / -1000 = 0.1. Precision beyond three decimals is dropped by the
						// int cast.
						_data.CostMultiplier = (int)(value * -1000);
					}
				}
			}

		public long PreviousVolume {
				get { return _data.PreviousVolume; }
				set { _data.PreviousVolume = value; }
			}

		public char UPC {
				get { return _data.UPC; }
				set { _data.UPC = value; }
			}

		public double OpenInterest {
				get { return _data.OpenInterest; }
				set { _data.OpenInterest = value; }
			}

		public double TimeValue {
				get { return _data.TimeValue; }
				set { _data.TimeValue = value; }
			}
			
		public double TimeValuePT { get; set; }

		public int DaysToExpiration {
				get { return _data.DaysToExpiration; }
				set { _data.DaysToExpiration = value; }
			}

		public double Delta {
				get { return _data.Delta; }
				set { _data.Delta = value; }
			}

		public double Gamma {
				get { return _data.Gamma; }
				set { _data.Gamma = value; }
			}

		public double Theta {
				get { return _data.Theta; }
				set { _data.Theta = value; }
			}

		public double Vega {
				get { return _data.Vega; }
				set { _data.Vega = value; }
			}

		public double Rho {
				get { return _data.Rho; }
				set { _data.Rho = value; }
			}

		public double InOutOfMoney {
				get { return _data.InOutOfMoney; }
				set { _data.InOutOfMoney = value; }
			}

		public float VWAP {
				get { return _data.VWAP; }
				set { _data.VWAP = value; }
			}

		/// <summary>
		/// the last date (since market close) backfill data from this symbol was requested
		/// </summary>
		public DateTime LastBackfillDataDate {
			get
			{
				try
				{
					return new DateTime(_data.LastBackfillDataDate);
				}
				catch (Exception ee)
				{
					if (MTLogging.Level(0))
						MTError.AddError(MTErrorObj.ErrorTypes.Software, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Continue, string.Format("Bad LastBackfillDataDate: {0}", _data.LastBackfillDataDate), null, ee, "SymbolPersistentData");
				}

				return new DateTime(0);
			}
			set { _data.LastBackfillDataDate = value.Ticks; }
		}

		public DateTime FirstBackfillDataDate {
			get
			{
				try
				{
					return new DateTime(_data.FirstBackfillDataDate);
				}
				catch (Exception ee)
				{
					if (MTLogging.Level(0))
						MTError.AddError(MTErrorObj.ErrorTypes.Software, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Continue, string.Format("Bad FirstBackfillDataDate: {0}", _data.FirstBackfillDataDate), null, ee, "SymbolPersistentData");
				}

				return new DateTime(0);
			}
			set { _data.FirstBackfillDataDate = value.Ticks; }
		}


		/// <summary>
		/// A compressed date (yyyymmdd) of the oldest historical data point
		/// to request for backfill.
		/// </summary>
		public int LastHistBackfillDataDate {
				get { return _data.LastHistBackfillDataDate; }
				set { _data.LastHistBackfillDataDate = value; }
			}

		/// <summary>
		/// a hash of the filter criteria
		/// </summary>
		public int FilterCriteriaHash {
				get { return _data.FilterCriteriaHash; }
				set { _data.FilterCriteriaHash = value; }
			}
		
		public SymbolDataFlag SymbolFlags {
				get { return _data.SymbolFlags; }
				set { _data.SymbolFlags = value; }
			}

		public virtual string TimeFrameID {
				get { return internalTimeFrameID; }
				set { internalTimeFrameID = value; }
			}

		/// <summary>
		/// Used for future expansion or overriding.
		/// </summary>
		protected string internalTimeFrameID {
				get
				{
					char[] charr = new char[1];

					// Trimming NUL chars turns the fixed-size buffer back into the string that was
					// stored.
					return new string(_timeframeID).Trim(charr);
				}

				set { _setStringSync(value, _timeframeID); }
			}


		/// <summary>
		/// The default time frame, as defined by the end user, or an Algo, or the program (code), etc.
		/// </summary>
		public virtual string DefaultTimeFrameID {
				get
				{
					char[] charr = new char[1];

					return new string(_defaultTimeframeID).Trim(charr);
				}

				set { _setStringSync(value, _defaultTimeframeID); }
			}

		public string Description {
				get { return this.CompanyName; }
			}

		public string CompanyName {
				get
				{
					char[] charr = new char[1];

					string S = new string(_companyname).Trim(charr);
						
					// This placeholder text is reported as an empty name.
					if (S == "Symbol not found")
						return "";
						
					return S;
				}
				set { _setStringSync(value, _companyname); }
			}

		public string Exchange {
				get
				{
					char[] charr = new char[1];

					string S = new string(_exchange).Trim(charr);
					
					return S;
				}
				set { _setStringSync(value, _exchange); }
			}

		/// <summary>
		/// True if this is can be in a portfolio... portfolio symbols have
		/// a price associated with them, instead of a market quote.  They
		/// are generally options, but could also be models/algo's or baskets.
		/// </summary>
		[XmlIgnore]
		public bool IsPortfolio {
			get
			{
				return((_data.SymbolFlags & SymbolDataFlag.PortfolioSymbol) != 0);
			}
		}

		[XmlIgnore]
		public bool HasVolume {
			get
			{
				// A portfolio symbol counts as having no volume even when NoVolume is not set.
				return ((_data.SymbolFlags & (SymbolDataFlag.PortfolioSymbol | SymbolDataFlag.NoVolume)) == 0);
			}
		}
		

		#region Stream Operations

		/// <summary>
		/// Serialize this object to the binary writer, such as a file stream or
		/// MTPipe (interprocess stream)
		/// </summary>
		/// <param name="writer">where to write the stream to (from the lower 
		/// byte streams)</param>
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			
			// write our header details
			SymbolPersistentDataStruct s;
			s = default(SymbolPersistentDataStruct);
			_data.CopyTo(ref s);
			// The record is marshalled through its packed struct layout, so the byte size and
			// field order here must match FromStream and every process that reads the stream.
			int nsize = Marshal.SizeOf(s);
			byte[] buffer = new byte[nsize];
			IntPtr ptr = Marshal.AllocHGlobal(nsize);
			Marshal.StructureToPtr(s, ptr, true);
			Marshal.Copy(ptr, buffer, 0, nsize);
			Marshal.FreeHGlobal(ptr);
			writer.Write(buffer, 0, nsize);

			// write our dynamically sized header details
			writer.Write(_companyname, 0, _companyname.Length);
			writer.Write(_exchange, 0, _exchange.Length);
			writer.Write(_timeframeID, 0, _timeframeID.Length);
			writer.Write(_defaultTimeframeID, 0, _defaultTimeframeID.Length);
		}

		/// <summary>
		/// Read the object from a stream... i.e., a file or MTPipe
		/// </summary>
		/// <param name="reader"></param>
		public override void FromStream(BinaryReader reader)
		{
			base.FromStream(reader);

			SymbolPersistentDataStruct sCopy;
			sCopy = default(SymbolPersistentDataStruct);
			int nsize = Marshal.SizeOf(sCopy);
			byte[] buffer = new byte[nsize];
			IntPtr ptr = Marshal.AllocHGlobal(nsize);
			// A pipe may deliver the struct in pieces, so reading goes on until it is whole; a
			// stream that ends early leaves the end of the buffer zero-filled.
			int nread = 0, n;
			while (nread < nsize && (n = reader.Read(buffer, nread, nsize - nread)) > 0)
				nread += n;
			Marshal.Copy(buffer, 0, ptr, nsize);
			sCopy = (SymbolPersistentDataStruct)Marshal.PtrToStructure(ptr, typeof(SymbolPersistentDataStruct));
			// The read struct replaces every field of _data, including the symbol flags.
			sCopy.CopyTo(ref _data);

			// This handles records that carry only the integer Volume. It is moved into
			// VolumeDouble, and the size fields, which cannot be relied on in that case, are
			// cleared.
			if ((_data.Volume != 0) && (_data.VolumeDouble == 0))
			{  // this should not happen, is a anomoly?
				_data.VolumeDouble = _data.Volume;
				_data.Volume = 0;
				_data.BidSize = 0;
				_data.AskSize = 0;
				_data.LastVol = 0;
			}
			
			Marshal.FreeHGlobal(ptr);

			// read our dynamically sized header details
			reader.Read(_companyname, 0, _companyname.Length);
			reader.Read(_exchange, 0, _exchange.Length);
			reader.Read(_timeframeID, 0, _timeframeID.Length);
			reader.Read(_defaultTimeframeID, 0, _defaultTimeframeID.Length);
		}


		#endregion

		#region Dynamic Data Serialization
		private void _setStringSync(string S, char[] cArr)
		{
			int index;
			char[] charr;

			// A null value zeroes the whole buffer, which the getters trim back to an empty
			// string.
			if (S == null)
			{  // flush out string
				for (int z=0; z<cArr.Length; z++)
					cArr[z] = '\0';
			}
			else
			{
				// initialize our backing buffer
				index = Math.Min(cArr.Length - 1, S.Length);
				cArr[index] = '\0';

				charr = S.ToCharArray();
				for (int a = 0; a < cArr.Length; a++)
				{
					if (a < index)
						cArr[a] = charr[a];
					else
						cArr[a] = '\0';
				}
			}
		}
		#endregion

		/// <summary>
		/// Clears the persistent data stored
		/// </summary>
		/// <param name="CurrentDayClear">If to only clear the current day info</param>
		public virtual void Clear(bool CurrentDayClear = false)
		{
			// Whether this is a portfolio symbol is worked out before _data is reset, because a
			// full clear also wipes the flag that IsPortfolio reads.
			bool isPort = IsPortfolio && (Symbol.Length > 4);

			// A current-day clear keeps the reference data, the greeks, the flags and the tick
			// override. Only the quote and session fields are reset.
			if (CurrentDayClear)
			{
				_data.Bid = 0;
				_data.BidSize = 0;
				_data.Ask = 0;
				_data.AskSize = 0;
				_data.Last = 0;
				_data.LastVol = 0;
				_data.Open = 0.0;
				_data.High = 0.0;
				_data.Low = 0.0;
				_data.PrevClose = 0;
				_data.Volume = 0;
				_data.VolumeDouble = 0;
				_data.PreviousVolume = 0;
				_data.BidExch = '\0';
				_data.AskExch = '\0';
				_data.NumTrades = 0;
			}
			else
				_data = new SymbolPersistentDataStructNoPack();

			if (isPort)
				SymbolFlags |= SymbolDataFlag.PortfolioSymbol | SymbolDataFlag.NoVolume;

			// The names are reset on both kinds of clear. TimeFrameID and DefaultTimeFrameID are
			// kept.
			CompanyName = "";
			Exchange = "";
			TimeValuePT = 0;
		}

			#region ctor
			public SymbolPersistentData(string sym)
		: base(sym)
		{
			// These buffer sizes fix the string part of the stream layout and the longest name
			// each field can hold, which is one char less than the size.
			_companyname = new char[60];
			CompanyName = "";

			_exchange = new char[30];
			Exchange = "";

			_timeframeID = new char[16];
			TimeFrameID = "";

			_defaultTimeframeID = new char[16];
			DefaultTimeFrameID = "";
		}

		public SymbolPersistentData(MTSymbol symbol)
			:
			this(symbol.Symbol)
		{ }
		#endregion
	}
}

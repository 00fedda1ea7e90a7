using System;
using System.Linq;
using PRIRONOR.Util;
using PRIRONOR.Threaded;
using System.Xml.Serialization;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// Result of checking a proposed trade against the restricted-trading periods.
	/// </summary>
	public class TradeSafetyCheckResult
	{
		public bool IsRestricted { get; set; }
		public string Reason { get; set; }
		// Links back to the exact session that caused the block.
		public string TriggeringRecordID { get; set; }

		/// <summary>
		/// This is a single shared instance. A caller that mutates it changes the result for every
		/// other caller too.
		/// </summary>
		public static readonly TradeSafetyCheckResult Allowed = new TradeSafetyCheckResult
		{
			IsRestricted = false
		};
	}
	public class TradeSafety
	{
		public TList<TradeSafetyRec> Sessions { get; set; } = new TList<TradeSafetyRec>();

		/// <summary>
		/// Adds a new time-based restriction.
		/// <para>If a record with the same ID already exists, its start/end/size/value are updated.</para>
		/// <para>If no ID exists, a new GUID is generated and the record is added.</para>
		/// </summary>
		public void Add(TradeSafetyRec rec)
		{
			if (rec == null)
				throw new ArgumentNullException(nameof(rec));

			// don't add the periods already expired.
			if (rec.End <= DateTime.Now)
				return;

			// before we worry about the periods, we need to delete all the sessions that are no longer in effect.
			PurgeExpired(); 


			// 2) If rec.ID is non-empty, try to find an existing session
			if (!string.IsNullOrEmpty(rec.ID))
			{
				var existing = Sessions.FirstOrDefault(s => s.ID == rec.ID);
				if (existing != null)
				{
					// Update existing
					if (rec.Start != default(DateTime)) existing.Start = rec.Start;
					if (rec.End != default(DateTime)) existing.End = rec.End;
					// Zero in an update means "leave unchanged". An update can therefore never set
					// an existing record back to "block all".
					if (rec.MaxSize != 0) existing.MaxSize = rec.MaxSize;
					if (rec.MaxValue != 0) existing.MaxValue = rec.MaxValue;
					return;
				}
			}

			// 3) If no ID or ID not found, this is a brand-new entry
			//    - If ID was empty, generate a new GUID now
			if (string.IsNullOrEmpty(rec.ID))
				rec.ID = Guid.NewGuid().ToString("N");

			//    - If Start was not provided, default to “now”
			if (rec.Start == default(DateTime))
				rec.Start = DateTime.Now;

			//    - Validate size/value (zero means “block all” – that’s allowed here)
			//      We do not throw; zero is meaningful.

			// 4) Add the new record directly
			Sessions.Add(rec);
		}

		/// <summary>
		/// Checks a proposed trade against all active restrictions at <paramref name="asOf"/> (or now).
		/// Returns <see cref="TradeSafetyCheckResult.Allowed"/> if none apply.
		/// </summary>
		public TradeSafetyCheckResult Check(
				Int32 shares,
				decimal price,
				DateTime? asOf = null)
		{
			DateTime now = asOf ?? DateTime.Now;
			PurgeExpired();

			// The first active session that fails a rule decides the result. The limits of all
			// active sessions apply together.
			foreach (var sess in Sessions)
			{
				// The window includes Start and excludes End. Only sessions already over by the
				// clock were purged, so a check at a later asOf keeps the ones still in effect.
				if (now < sess.Start || now >= sess.End)
					continue;  // not in this session's time window

				// 1) Size = 0 → block all opening orders
				if (sess.MaxSize == 0)
					return new TradeSafetyCheckResult
					{
						IsRestricted = true,
						TriggeringRecordID = sess.ID,
						Reason = "All opening orders are restricted during this period."
					};

				// 2) Size bound
				if (shares > sess.MaxSize)
					return new TradeSafetyCheckResult
					{
						IsRestricted = true,
						TriggeringRecordID = sess.ID,
						Reason = $"Order size {shares} exceeds the maximum allowed {sess.MaxSize} shares."
					};

				// 3) Value = 0 → block all opening orders by value
				if (sess.MaxValue == 0)
					return new TradeSafetyCheckResult
					{
						IsRestricted = true,
						TriggeringRecordID = sess.ID,
						Reason = "All opening orders by value are restricted during this period."
					};

				// 4) Value bound
				if (price == 0)
					return new TradeSafetyCheckResult
					{
						IsRestricted = true,
						TriggeringRecordID = sess.ID,
						Reason = "Market orders cannot be value-checked and are restricted during this period."
					};

				// The product is computed in decimal, so large share counts times price cannot
				// overflow an int.
				decimal notional = (decimal)shares * price;
				if (notional > (decimal)sess.MaxValue)
					return new TradeSafetyCheckResult
					{
						IsRestricted = true,
						TriggeringRecordID = sess.ID,
						Reason = $"Order value {notional:C} exceeds the maximum allowed {((decimal)sess.MaxValue):C}."
					};

				// If none of the above limits were exceeded, we simply move on
				// to the next session in the list (or eventually return Allowed).
			}

			// No session caught this trade, so it’s not restricted.
			return TradeSafetyCheckResult.Allowed;
		}

		/// <summary>
		/// Merges another TradeSafety's periods into this one.  
		///  - If a record in “other” has the same ID, we merge it.  
		///  - Otherwise, we add it as a brand-new period.  
		///  - We always keep the later End, and pick the "worst" numeric limits between them.
		/// </summary>
		/// <param name="other">Another TradeSafety instance whose periods need to be merged in.</param>
		public void Merge(TradeSafety other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			// First, purge any expired items so we don’t carry them in.
			var now = DateTime.Now;
			PurgeExpired(now);

			foreach (var incoming in other.Sessions)
			{
				// Skip if the incoming session is already expired:
				if (incoming.End <= now)
					continue;

				// 1) Try to find an existing session with the same ID
				var existing = Sessions.FirstOrDefault(s => s.ID == incoming.ID);
				if (existing == null)
				{
					// 1a) No existing match → just add a clone of incoming
					Sessions.Add(incoming.Clone());
				}
				else
				{
					// 2) We have a matching ID → merge:
					//    • Keep the later End
					if (incoming.End > existing.End)
						existing.End = incoming.End;

					//    • Combine the “most restrictive” MaxSize:
					//      If either existing.MaxSize == 0 or incoming.MaxSize == 0, block all (set to 0)
					//      Otherwise, choose the minimum (stricter) of the two.
					existing.MaxSize = (existing.MaxSize == 0 || incoming.MaxSize == 0) ? 0 : Math.Min(existing.MaxSize, incoming.MaxSize);

					//    • Same logic for MaxValue:
					existing.MaxValue = (existing.MaxValue == 0 || incoming.MaxValue == 0) ? 0 : Math.Min(existing.MaxValue, incoming.MaxValue);
				}
			}
		}

		/// <summary>
		/// Removes any sessions whose End time has already passed.  
		/// </summary>
		private void PurgeExpired(DateTime? asOf = null)
		{
			var now = asOf ?? DateTime.Now;
			// Expired records are removed permanently.
			Sessions.RemoveAll(s => s.End <= now);
		}
	}
	public class TradeSafetyRec
	{
		/// <summary>
		/// A unique identifier for this restricted‐trading period. Optional in constructor;
		/// if empty, the manager will generate a new GUID for it. Adding a record with
		/// an existing ID will update that prior period.
		/// </summary>
		public string ID { get; set; }

		// ── time bounds ─────────────────────────────────────────────────────────
		/// <summary>
		/// The moment (>= DateTime.Now) at which this restricted period begins to take effect.
		/// If left as default(DateTime), it will default to DateTime.Now when added.
		/// </summary>
		public DateTime Start { get; set; }

		/// <summary>
		/// The moment at which this restricted period ends. Once End <= DateTime.Now,
		/// the restriction will no longer be enforced.
		/// </summary>
		public DateTime End { get; set; }


		// ── limits ───────────────────────────────────────────────────────────────
		/// <summary>
		/// If number of Shares.  
		/// • 0 means “block all opening orders.”  
		/// • A positive value blocks opening orders with Shares > MaxSize.
		/// </summary>
		public Int32 MaxSize { get; set; }

		/// <summary>
		/// The maximum allowed estimated notional (Shares × EstPriceUsd ) for any opening order
		/// during this restricted period. If 0, it means:  
		/// “Block all orders with Shares > 0 that satisfy the time and Shares condition,  
		/// regardless of their EstPriceUsd .”  
		/// If > 0, any opening order with Shares>0 AND (Shares × EstPriceUsd ) > MaxValue is blocked.
		/// </summary>
		public Int32 MaxValue { get; set; }

		internal TradeSafetyRec Clone() => new TradeSafetyRec
		{
			ID = ID,
			Start = Start,
			End = End,
			MaxSize = MaxSize,
			MaxValue = MaxValue
		};
	}
}

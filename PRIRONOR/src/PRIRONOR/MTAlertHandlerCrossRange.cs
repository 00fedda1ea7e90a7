/*
 * Raises an alert when a symbol's price crosses a level placed a fixed percentage of the way from
 * the day's low to its high. Each symbol's last seen price is kept in PreviousPrice. ArmAlert
 * seeds it from the current symbol data. QuoteChanged computes the level from the current Low and
 * High, compares the stored price and the new price against it, and then overwrites the stored
 * price. ClearCache drops a symbol's entry, so the next quote re-seeds it from the symbol's own
 * ticks.
 */
using System.Diagnostics;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR
{
    internal class MTAlertHandlerCrossRange : MTAlertHandler
    {
        /// <summary>
        /// Percentage of the day's range, read from the definition's MainPrice. A value of 0 puts
        /// the level at the day's low and 100 puts it at the high.
        /// </summary>
        private readonly double DayRangePercent;
        /// <summary>
        /// Last price seen for each symbol key. A value of 0 means unknown, and no crossing is
        /// tested while either the old or the new price is 0.
        /// </summary>
        private readonly TDictionary<string, double> PreviousPrice = new TDictionary<string, double>();

        public MTAlertHandlerCrossRange(MTAlertManager newManager, MTAlertBase newAlertDef)
            : base(newManager, newAlertDef)
        {
            DayRangePercent = AlertDef.MainPrice;
            // Single-symbol alerts arm their only symbol right away; other categories are not
            // armed here.
            if (newAlertDef.AlertCategory == MTAlertCategory.SingleSymbol)
                ArmAlert(newAlertDef.GetSymbols());
        }

        public override void ClearCache(string key)
        {
            // With the entry gone, the next QuoteChanged reads 0 and seeds the baseline from the
            // tick before the newest.
            PreviousPrice.Remove(key);
        }

        public override void ArmAlert(string key)
        {
            base.ArmAlert(key);
            if (!string.IsNullOrWhiteSpace(key))
            {
                var sdata = MTSettings.CurrentApp.SDATA.FindSymbolItem(key);
                // An unknown symbol gets no entry here; QuoteChanged adds it as 0 on first use.
                if (sdata != null)
                    PreviousPrice.AddIfNotExistsElseUpdate(key, ActionPrice(sdata));
            }
        }

        public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e,
            AlertUpdateResponse callType)
        {
            if (!CanTrigger(dataSource.Symbol)) return AlertUpdateResponse.Handled;
            var prevPrice = PreviousPrice.GetValueAddIfNotExist(dataSource.Symbol, () => 0);
            dataSource.SymbolLock.EnterReadLock();
            try
            {
                // With no ticks there is nothing to compare, so the stored price is left as it is.
                if (dataSource.NumTicks < 1) return AlertUpdateResponse.Handled;
                // A 0 baseline on a symbol with at least two ticks is seeded from the tick before
                // the newest, read under the symbol's read lock.
                if (prevPrice == 0 && dataSource.NumTicks > 1)
                {
                    var pt = dataSource.GetTick(dataSource.NumTicks - 2);
                    prevPrice = PreviousPrice[dataSource.Symbol] = HistPrice(pt);
                }
            }
            finally
            {
                dataSource.SymbolLock.ExitReadLock();
            }
            var curPrice = ActionPrice(dataSource);

            // Example: Low 10, High 20 and DayRangePercent 25 give 10 + 10*25/100 = 12.5. A move
            // from 12.4 to 12.6 is an up-cross, and a move from 12.6 to 12.5 is a down-cross,
            // because reaching the level counts.
            var rangeLevel =
                dataSource.Low + (dataSource.High - dataSource.Low)*DayRangePercent/100;

            if (prevPrice != 0 && curPrice != 0)
            {
                // The previous price is the last quote's, so a level that moves past the price of
                // an earlier cross, as the range widens, is not crossed again.
                if (prevPrice < rangeLevel && curPrice >= rangeLevel)
                {
                    // Each direction fires only if its bit is set in the alert type and the symbol
                    // passes both IsAlertableSymbol and IsRTH.
                    if ((AlertDef.AlertType & MTAlertType.CrossingUpRangePercent) != 0)
                        if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
                        {
                            if (MTLogging.Level(1))
                                if (MTSettings.IsDeveloper)
                                    Debug.WriteLine(string.Format(
                                        "ALERT HANDLER={0}, ID={1}, TRIGGERED RANGE CROSS UP: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPrice={5}, PrevPrice={6}, CurrentPrice={7}",
                                        GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, DayRangePercent, prevPrice,
                                        curPrice));
                            AlertManager.AlertTriggered(this, new AlertTriggerPayload
                            {
                                Key = dataSource.Symbol,
                                AlertType = MTAlertType.CrossingUpRangePercent,
                                Symbol = new MTSymbol(dataSource),
                                TriggerValue = curPrice,
                                TriggerQuote = dataSource.GetLastTick()
                            });
                        }
                }
                else if (prevPrice > rangeLevel && curPrice <= rangeLevel)
                {
                    if ((AlertDef.AlertType & MTAlertType.CrossingDownRangePercent) != 0)
                        if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
                        {
                            if (MTLogging.Level(1))
                                if (MTSettings.IsDeveloper)
                                    Debug.WriteLine(string.Format(
                                        "ALERT HANDLER={0}, ID={1}, TRIGGERED RANGE CROSS DOWN: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPrice={5}, PrevPrice={6}, CurrentPrice={7}",
                                        GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, DayRangePercent, prevPrice,
                                        curPrice));
                            AlertManager.AlertTriggered(this, new AlertTriggerPayload
                            {
                                Key = dataSource.Symbol,
                                AlertType = MTAlertType.CrossingDownRangePercent,
                                Symbol = new MTSymbol(dataSource),
                                TriggerValue = curPrice,
                                TriggerQuote = dataSource.GetLastTick()
                            });
                        }
                }
            }
            // Stored after every quote that gets this far, fired or not, so a cross is reported
            // once until the price returns to the other side of the level.
            PreviousPrice[dataSource.Symbol] = curPrice;
            
            return AlertUpdateResponse.Handled;
        }
    }
}

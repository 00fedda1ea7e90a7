/*
 * Raises alerts when a symbol's price crosses pivot levels. The levels are computed from the high,
 * low and close of the day before the current one, and for two formulas from the current day's
 * open. Per-symbol state lives in Cache as a PerSymbol struct. ArmAlert requests backfill and
 * seeds a price. QuoteChanged decides whether the levels must be rebuilt, rebuilds them from a
 * two-day chart computation, then tests the move from the stored price to the new one against each
 * level. A call made with AlertUpdateResponse.Full returns QueueFullRecalcWAlerts instead of
 * rebuilding inline, and a definition that is not an MTAlertPivotPoints makes every method return
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR
{
    internal class MTAlertHandlerPivotPoint : MTAlertHandler
    {
        /// <summary>
        /// Per-symbol state keyed by symbol. PerSymbol is a struct, so a value read out is a copy,
        /// and every change must be written back with AddIfNotExistsElseUpdate or
        /// UpdateValueIfKeyExists.
        /// </summary>
        private readonly TDictionary<string, PerSymbol> Cache = new TDictionary<string, PerSymbol>();
        /// <summary>
        /// Set only in the constructor, when the definition has the wrong type; ClearCache,
        /// ArmAlert and QuoteChanged all return early while it is true.
        /// </summary>
        private bool ignoreThisAlert;
        /// <summary>
        /// Labels for the levels, in the same order they are added to Points. The list is rebuilt
        /// on each recalculation, read by index when an alert fires, and shared by every symbol
        /// this handler serves.
        /// </summary>
        public List<string> PointNames;

        public MTAlertHandlerPivotPoint(MTAlertManager newManager, MTAlertBase newAlertDef)
            : base(newManager, newAlertDef)
        {
            DoAsyncUpdates = true; // THIS IS BLOCKING ALERT. NEEDS TO BE DONE ASYNC TO AVOID BLOCKING NET THREAD
            if (!(newAlertDef is MTAlertPivotPoints))
            {
                var alertDescr = string.Format("Alert Info: ID={0}, internalSymbols={1}, AlertType={2}, AlertCategory={3}",
                    newAlertDef.ID, newAlertDef.internalSymbols, newAlertDef.AlertType, newAlertDef.AlertCategory);
                var err = string.Format("Alert type ({0}) is incorrect. Should be MTAlertPivotPoints. AlertDesc={1}",
                    newAlertDef.GetType(), alertDescr);
                Trace.WriteLine("MTAlertHandlerPivotPoint CONSTRUCTOR ERROR: " + err, "~ERR~");
                ignoreThisAlert = true;
            }
            else if (newAlertDef.AlertCategory == MTAlertCategory.SingleSymbol)
            {
                ArmAlert(newAlertDef.GetSymbols());
            }
        }

        public override void ClearCache(string key)
        {
            if (ignoreThisAlert) return;
            Cache.Remove(key);
        }

        public override void ArmAlert(string key)
        {
            if (ignoreThisAlert) return;
            base.ArmAlert(key);
            if (!string.IsNullOrWhiteSpace(key))
            {
                // History is requested first, because the levels come from the previous day's
                // bars.
                DataStreamer.RequestBackfill(key);
                var sdata = MTSettings.CurrentApp.SDATA.FindSymbolItem(key);
                if (sdata != null)
                {
                    // Seeds only a price, leaving Points null and NextRecalcTime at 0. The first
                    // quote for this key therefore takes recalc reason 7 and builds the levels.
                    Cache.AddIfNotExistsElseUpdate(key, new PerSymbol(ActionPrice(sdata)));
                    return;
                }
            }
        }

        public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e,
            AlertUpdateResponse callType)
        {
            if (ignoreThisAlert) return AlertUpdateResponse.Handled;
            if (!CanTrigger(dataSource.Symbol)) return AlertUpdateResponse.Handled;
            PerSymbol cacheV;
            // For a missing key cacheV stays the default struct, and the update below does nothing
            // because the key is absent.
            Cache.TryGetValue(dataSource.Symbol, out cacheV);

            if (dataSource.NumTicks < 1)
            {
                // Resetting the count means the next quote that has ticks cannot be skipped by the
                // unchanged-count check.
                cacheV.LastCheckedNumTicks = 0;
                Cache.UpdateValueIfKeyExists(dataSource.Symbol, cacheV);
                return AlertUpdateResponse.Handled;
            }


            // A value of 0 means no rebuild is needed, and any positive value forces one. Reason 6
            // is no cache entry, 7 is levels never built, and 5 is a change other than a quote
            // update. For quote updates, reasons 1 to 4 come from the time checks below.
            var PivotRecalcReason = 0;
            long newKey;
            double newPrice;
            // newKey is the symbol's timestamp in DateTime ticks, compared with the current day's
            // offset bounds.
            var newKeyDT = dataSource.TimeStamp;
            newKey = newKeyDT.Ticks;

            //
            //              RECALC REASONS
            //
            if (!Cache.TryGetValue(dataSource.Symbol, out cacheV))
                PivotRecalcReason = 6;
            else if (cacheV.NextRecalcTime.Ticks == 0)
                PivotRecalcReason = 7;
            else if (e.ChangeType != SymbolDataChangeType.QuoteUpdate)
                PivotRecalcReason = 5;
            else
            {
                // A repeated notification with no new tick is dropped before any work is done.
                if (cacheV.LastCheckedNumTicks == dataSource.NumTicks) return AlertUpdateResponse.Handled;
                // Reason 1 means the time is past the stored day's end. It stands only once the
                // time reaches NextRecalcTime minus one tick; before that it falls back to 0. The
                // later branches fire when the stored time and the new time straddle the day start
                // (2), the session start (3) or the session end (4).
                if (newKey > cacheV.LastOffset.OrigTo)
                {
                    PivotRecalcReason = 1;
                    if (newKey < cacheV.NextRecalcTime.Ticks - 1) PivotRecalcReason = 0;
                    else if (MTLogging.Level(LogLevelFilter.INFORMATION))
                        Trace.WriteLine(
                            string.Format(
                                "MTAlertHandlerPivotPoint recalc reason 1 for ID:{0} symbol {1}. LastDT={2} LastOffset={3}",
                                AlertID, dataSource.Symbol, new DateTime(newKey), cacheV.LastOffset.ForShow), LOGTags.INFO);
                }
                else if (cacheV.PrevDT < cacheV.LastOffset.OrigFrom && !(newKey < cacheV.LastOffset.OrigFrom))
                    PivotRecalcReason = 2;
                else if (cacheV.PrevDT < cacheV.LastOffset.OrigSessionStart && !(newKey < cacheV.LastOffset.OrigSessionStart))
                    PivotRecalcReason = 3;
                else if (cacheV.PrevDT <= cacheV.LastOffset.OrigSessionEnd && newKey > cacheV.LastOffset.OrigSessionEnd)
                    PivotRecalcReason = 4;
            }

            // Compared against the levels below and stored as the next PrevPrice.
            newPrice = ActionPrice(dataSource);
            // Under a Full call a needed rebuild is not done here, and the cache is left
            // untouched. The same reason is therefore found again on the next call.
            if (callType == AlertUpdateResponse.Full && (PivotRecalcReason > 0 || cacheV.Points == null))
                return AlertUpdateResponse.QueueFullRecalcWAlerts;

            // Updated before the rebuild. A rebuild then clears PrevDT and refills it from the
            // tick scan.
            cacheV.LastCheckedNumTicks = dataSource.NumTicks;
            cacheV.PrevDT = newKey;
            if (PivotRecalcReason > 0 || cacheV.Points == null)
            {
                newKeyDT = DateTime.UtcNow;
                // Start time for the duration reported in the completion log message.
                var calcTimeStart = newKeyDT.Ticks;
                newKeyDT = MTUtil.UtcNowSynced;


                // A temporary chart object over this symbol supplies the per-day offsets. The
                // finally block kills and disposes it on every exit, including the early returns.
                var cd = new ChartDataObject("PIVTALERT", dataSource, true);
                try
                {
                    cd.TimeframeID = dataSource.TimeFrameID;
                    // Without a timeframe nothing is computed, and the local changes made to
                    // cacheV above are not written back.
                    if (string.IsNullOrEmpty(cd.TimeframeID)) return AlertUpdateResponse.Handled;


                    cd.NeedsBidAsk = false; //we need only Low, High, Open and Close
                    cd.NumDays = 2; // we'll recalc at midnight EST so we need to process only last 2 days
                    cd.ChartType = MTChartType.KAGIdouble; // this is the fastest method atm
                    cd.CandleSize = 10 * TimeSpan.TicksPerMinute; // this is the fastest method atm
                    cd.ShowExtendedHours = ChartExtendedHoursDisplay.PreMarketAndAfterHours;
                    cd.ForceIgnoreBreaks = true;
                    // Fills Offsets with per-day entries carrying DayHigh, DayLow, DayClose and
                    // DayOpen, which the formulas below use.
                    cd.FullRecalc();

                    var dayOffsets = cd.Offsets;
                    // The newest offset is the current day. Its bounds drive the recalc reasons
                    // above. A symbol without ticks has no day yet and keeps an empty one.
                    cacheV.LastOffset = dayOffsets.Length > 0 ? dayOffsets[dayOffsets.Length - 1] : new TimeOffset();
                    // The chart's next scheduled rebuild time; reason 1 waits for it.
                    cacheV.NextRecalcTime = new DateTime(cd.NextFullRecalcTimeStamp);
                    // Cleared so that, if the scan finds no tick inside the current day, PrevPrice
                    // stays 0 and the empty-levels path below is taken.
                    cacheV.PrevDT = 0;
                    cacheV.PrevPrice = 0;

                    // Reads the symbol's raw ticks directly, under the symbol's read lock.
                    var tsh = new VirtualTicks(cd.Symbol, SData.Current.TicksPerPage);
                    cd.Symbol.SymbolLock.EnterReadLock();
                    try
                    {
                        //fast scan to determine last available quote value in this symbol.
                        //we do NOT use data from cache, as some alert handler may have raided the cache
                        if (dayOffsets.Length > 0)
                        {
                            var os = dayOffsets.Length - 1;
                            // Walks back from the second-to-last tick to the first one that is
                            // neither filtered nor deleted, then breaks. Only that single tick is
                            // ever examined.
                            for (var ix = tsh.Count - 2; ix >= 0; ix--)
                            {
                                if (tsh[ix].IsFilteredOrDeleted) continue;
                                // Scaled by TicksPerMillisecond so the tick time compares with the
                                // offset bounds.
                                var ixts = tsh[ix].QuoteTimeTicks * TimeSpan.TicksPerMillisecond;
                                while (os > 0 && ixts < dayOffsets[os].OrigFrom) os--;
                                // The inner loop has moved os back to the offset that contains the
                                // tick time. If os is still the newest offset, the tick belongs to
                                // the current day and its price becomes the baseline.
                                if (os == dayOffsets.Length - 1)
                                {
                                    switch (AlertDef.AlertFlags & MTAlertFlags.BasedOnMASK)
                                    {
                                        case MTAlertFlags.None:
                                        case MTAlertFlags.BasedOnLASTInsideSpread:
                                            // Example for None or inside-spread: bid 10.00, last
                                            // 10.05 and ask 10.02 give max 10.05, then the min
                                            // with the ask gives 10.02. An ask of 0 leaves the max
                                            // as it is.
                                            cacheV.PrevPrice = Math.Max(tsh[ix].Bid, tsh[ix].Price);
                                            if (tsh[ix].Ask != 0f)
                                                cacheV.PrevPrice = Math.Min(tsh[ix].Ask, cacheV.PrevPrice);
                                            break;
                                        case MTAlertFlags.BasedOnBID:
                                            cacheV.PrevPrice = tsh[ix].Bid;
                                            break;
                                        case MTAlertFlags.BasedOnASK:
                                            cacheV.PrevPrice = tsh[ix].Ask;
                                            break;
                                        case MTAlertFlags.BasedOnLAST:
                                            cacheV.PrevPrice = tsh[ix].Price;
                                            break;
                                    }
                                    // Kept in the same units as newKey for the time checks above.
                                    cacheV.PrevDT = ixts;
                                }
                                break;
                            }
                        }
                    }
                    finally
                    {
                        cd.Symbol.SymbolLock.ExitReadLock();
                    }

                    newKeyDT = DateTime.UtcNow;
                    // Elapsed DateTime ticks, divided by TicksPerMillisecond in the log message.
                    var lastProcessedTimeDiff = newKeyDT.Ticks - calcTimeStart;
                    if (MTLogging.Level(LogLevelFilter.INFORMATION))
                        Trace.WriteLine(
                            string.Format(
                                "MTAlertHandlerPivotPoint recalc FINISHED in {4} ms. Reason {0} for ID:{1} symbol {2}. LastDT={3}",
                                PivotRecalcReason, AlertID, dataSource.Symbol, new DateTime(newKey),
                                lastProcessedTimeDiff/TimeSpan.TicksPerMillisecond), LOGTags.INFO);

                    // The second-newest offset is the previous day and the source for every
                    // formula. With fewer than two offsets, no levels can be built.
                    var lastOffset = cd.Offsets.Length - 2;
                    if (lastOffset < 0)
                    {
                        // An empty, non-null array stops rebuilds caused by missing Points, but
                        // the time-based reasons can still trigger a new one. The crossing loop
                        // skips it because its length is 0.
                        cacheV.Points = new double[0]; //this one wont be recalculated now
                        Cache.AddIfNotExistsElseUpdate(dataSource.Symbol, cacheV);
                        return AlertUpdateResponse.Handled;
                    }
                    // With no current-day baseline price, no crossing can be measured.
                    if (cacheV.PrevPrice == 0)
                    {
                        cacheV.Points = new double[0]; //this one wont be recalculated now
                        Cache.AddIfNotExistsElseUpdate(dataSource.Symbol, cacheV);
                        return AlertUpdateResponse.Handled;
                    }
                    // A previous-day offset whose StartCandle is -1 also yields empty levels.
                    if (cd.Offsets[lastOffset].StartCandle == -1)
                    {
                        cacheV.Points = new double[0]; //this one wont be recalculated now
                        Cache.AddIfNotExistsElseUpdate(dataSource.Symbol, cacheV);
                        return AlertUpdateResponse.Handled;
                    }

                    double rawPP = 0;
                    // The constructor set ignoreThisAlert for any other definition type, so this
                    // cast is not null here.
                    var pivotAlert = AlertDef as MTAlertPivotPoints;
                    var myPoints = new List<double>();
                    // Names are added in the same flag order as the values, so PointNames[ix]
                    // labels Points[ix].
                    PointNames = new List<string>();

                    if (pivotAlert.PPType == MTAlertPivotPoints.PivotFlags.Type_PivotPoints)
                    {
                        // Example with H 110, L 90, C 100: P = 100, R1 = 2*100 - 90 = 110, R2 =
                        // 100 + 20 = 120, R3 = 130, S1 = 90, S2 = 100 + 90 - 110 = 80.
                        rawPP = (dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow + dayOffsets[lastOffset].DayClose)/3;
                        if (pivotAlert.Point_Pivot) myPoints.Add(rawPP);
                        if (pivotAlert.Point_R1) myPoints.Add(2*rawPP - dayOffsets[lastOffset].DayLow);
                        if (pivotAlert.Point_R2) myPoints.Add(rawPP + dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow);
                        if (pivotAlert.Point_R3) myPoints.Add(2*rawPP + dayOffsets[lastOffset].DayHigh - 2*dayOffsets[lastOffset].DayLow);
                        if (pivotAlert.Point_R4) myPoints.Add(3*rawPP + dayOffsets[lastOffset].DayHigh - 3*dayOffsets[lastOffset].DayLow);
                        // TC is the midpoint of high and low, and BC is its mirror about P. With H
                        // 110, L 90, C 104: P = 101.33, TC = 100, BC = 102.67.
                        if (pivotAlert.Point_TC) myPoints.Add(((dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow)/2));
                        if (pivotAlert.Point_BC) myPoints.Add(2 * rawPP - ((dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow)/ 2));
                        if (pivotAlert.Point_S1) myPoints.Add(2 * rawPP - dayOffsets[lastOffset].DayHigh);
                        if (pivotAlert.Point_S2) myPoints.Add(rawPP + dayOffsets[lastOffset].DayLow - dayOffsets[lastOffset].DayHigh);
                        if (pivotAlert.Point_S3) myPoints.Add(2 * rawPP + dayOffsets[lastOffset].DayLow - 2 * dayOffsets[lastOffset].DayHigh);
                        if (pivotAlert.Point_S4) myPoints.Add(3 * rawPP + dayOffsets[lastOffset].DayLow - 3 * dayOffsets[lastOffset].DayHigh);
                        if (pivotAlert.Point_Pivot) PointNames.Add("Pivot");
                        if (pivotAlert.Point_R1) PointNames.Add("Res 1");
                        if (pivotAlert.Point_R2) PointNames.Add("Res 2");
                        if (pivotAlert.Point_R3) PointNames.Add("Res 3");
                        if (pivotAlert.Point_R4) PointNames.Add("Res 4");
                        if (pivotAlert.Point_TC) PointNames.Add("TC");
                        if (pivotAlert.Point_BC) PointNames.Add("BC");
                        if (pivotAlert.Point_S1) PointNames.Add("Sub 1");
                        if (pivotAlert.Point_S2) PointNames.Add("Sub 2");
                        if (pivotAlert.Point_S3) PointNames.Add("Sub 3");
                        if (pivotAlert.Point_S4) PointNames.Add("Sub 4");
                    }

                    if (pivotAlert.PPType == MTAlertPivotPoints.PivotFlags.Type_CamarillaPivots)
                    {
                        rawPP = (dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow + dayOffsets[lastOffset].DayClose) / 3;
                        //Pivot points taken from https://en.wikipedia.org/wiki/Camarilla_pivot_point
                        if (pivotAlert.Point_Pivot) myPoints.Add(rawPP);
                        // Example with H 110, L 90, C 100: H3 = 100 + 20*1.1/4 = 105.5, H4 = 111,
                        // L3 = 94.5, L4 = 89.
                        if (pivotAlert.Point_H3) myPoints.Add(dayOffsets[lastOffset].DayClose + (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow) * 1.1d / 4);
                        if (pivotAlert.Point_H4) myPoints.Add(dayOffsets[lastOffset].DayClose + (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow) * 1.1d / 2);
                        if (pivotAlert.Point_L3) myPoints.Add(dayOffsets[lastOffset].DayClose - (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow) * 1.1d / 4);
                        if (pivotAlert.Point_L4) myPoints.Add(dayOffsets[lastOffset].DayClose - (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow) * 1.1d / 2);
                        if (pivotAlert.Point_Pivot) PointNames.Add("Pivot");
                        if (pivotAlert.Point_H3) PointNames.Add("H3");
                        if (pivotAlert.Point_H4) PointNames.Add("H4");
                        if (pivotAlert.Point_L3) PointNames.Add("L3");
                        if (pivotAlert.Point_L4) PointNames.Add("L4");
                    }

                    if (pivotAlert.PPType == MTAlertPivotPoints.PivotFlags.Type_DeMarkPivots)
                    {
                        // Close and open count as equal when they differ by less than a millionth
                        // of the close. The weighting then favours the close, the low on a down
                        // day, or the high on an up day. Example: H 110, L 90, C 100, O 95 is an
                        // up day, so X = 220 + 90 + 100 = 410, High = 205 - 90 = 115 and Low = 205
                        // - 110 = 95.
                        if (Math.Abs(dayOffsets[lastOffset].DayClose - dayOffsets[lastOffset].DayOpen) < dayOffsets[lastOffset].DayClose / 1000000)
                            rawPP = dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow + dayOffsets[lastOffset].DayClose * 2;
                        else if (dayOffsets[lastOffset].DayClose < dayOffsets[lastOffset].DayOpen)
                            rawPP = dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow * 2 + dayOffsets[lastOffset].DayClose;
                        else
                            rawPP = dayOffsets[lastOffset].DayHigh * 2 + dayOffsets[lastOffset].DayLow + dayOffsets[lastOffset].DayClose;
                        //Pivot points taken from https://en.wikipedia.org/wiki/DeMark_pivot_point
                        if (pivotAlert.Point_High) myPoints.Add(rawPP / 2 - dayOffsets[lastOffset].DayLow);
                        if (pivotAlert.Point_Low) myPoints.Add(rawPP / 2 - dayOffsets[lastOffset].DayHigh);
                        if (pivotAlert.Point_High) PointNames.Add("High");
                        if (pivotAlert.Point_Low) PointNames.Add("Low");
                    }

                    if (pivotAlert.PPType == MTAlertPivotPoints.PivotFlags.Type_FibonacciPivots)
                    {
                        rawPP = (dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow + dayOffsets[lastOffset].DayClose) / 3;
                        //Pivot points taken from https://en.wikipedia.org/wiki/Fibonacci_pivot_point
                        if (pivotAlert.Point_Pivot) myPoints.Add(rawPP);
                        // Example with P 100 and range 20: R1 = 107.64, R2 = 112.36, R3 = 120, S1
                        // = 92.36, S2 = 87.64, S3 = 80.
                        if (pivotAlert.Point_R1) myPoints.Add(rawPP + 0.382d * (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow));
                        if (pivotAlert.Point_R2) myPoints.Add(rawPP + 0.618d * (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow));
                        if (pivotAlert.Point_R3) myPoints.Add(rawPP + (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow));
                        if (pivotAlert.Point_S1) myPoints.Add(rawPP - 0.382d * (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow));
                        if (pivotAlert.Point_S2) myPoints.Add(rawPP - 0.618d * (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow));
                        if (pivotAlert.Point_S3) myPoints.Add(rawPP - (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow));
                        if (pivotAlert.Point_Pivot) PointNames.Add("Pivot");
                        if (pivotAlert.Point_R1) PointNames.Add("Res 1");
                        if (pivotAlert.Point_R2) PointNames.Add("Res 2");
                        if (pivotAlert.Point_R3) PointNames.Add("Res 3");
                        if (pivotAlert.Point_S1) PointNames.Add("Sub 1");
                        if (pivotAlert.Point_S2) PointNames.Add("Sub 2");
                        if (pivotAlert.Point_S3) PointNames.Add("Sub 3");
                    }

                    if (pivotAlert.PPType == MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots)
                    {
                        // lastOffset + 1 is the current day, which exists because lastOffset is
                        // the second-to-last index. Example: H 110, L 90 and open 104 give P =
                        // (110 + 90 + 208)/4 = 102, R1 = 114, S1 = 94.
                        rawPP = (dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow + (2 * dayOffsets[lastOffset + 1].DayOpen)) / 4;
                        //Pivot points taken from https://en.wikipedia.org/wiki/Woodie's_pivot_point
                        if (pivotAlert.Point_Pivot) myPoints.Add(rawPP);
                        if (pivotAlert.Point_R1) myPoints.Add(2 * rawPP - dayOffsets[lastOffset].DayLow);
                        if (pivotAlert.Point_R2) myPoints.Add(rawPP + dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow);
                        if (pivotAlert.Point_R3) myPoints.Add(2 * rawPP + dayOffsets[lastOffset].DayHigh - 2 * dayOffsets[lastOffset].DayLow);
                        // R4 = H + 2*(P - L) + (H - L), and S4 mirrors it. With the values above,
                        // R4 = 110 + 24 + 20 = 154.
                        if (pivotAlert.Point_R4) myPoints.Add((dayOffsets[lastOffset].DayHigh + 2 * (rawPP - dayOffsets[lastOffset].DayLow) + dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow));
                        if (pivotAlert.Point_S1) myPoints.Add(2 * rawPP - dayOffsets[lastOffset].DayHigh);
                        if (pivotAlert.Point_S2) myPoints.Add(rawPP - (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow));
                        if (pivotAlert.Point_S3) myPoints.Add(2 * rawPP + dayOffsets[lastOffset].DayLow - 2 * dayOffsets[lastOffset].DayHigh);
                        if (pivotAlert.Point_S4) myPoints.Add((dayOffsets[lastOffset].DayLow - 2 * (dayOffsets[lastOffset].DayHigh - rawPP) - (dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow)));
                        if (pivotAlert.Point_Pivot) PointNames.Add("Pivot");
                        if (pivotAlert.Point_R1) PointNames.Add("Res 1");
                        if (pivotAlert.Point_R2) PointNames.Add("Res 2");
                        if (pivotAlert.Point_R3) PointNames.Add("Res 3");
                        if (pivotAlert.Point_R4) PointNames.Add("Res 4");
                        if (pivotAlert.Point_S1) PointNames.Add("Sub 1");
                        if (pivotAlert.Point_S2) PointNames.Add("Sub 2");
                        if (pivotAlert.Point_S3) PointNames.Add("Sub 3");
                        if (pivotAlert.Point_S4) PointNames.Add("Sub 4");
                    }

                    if (pivotAlert.PPType == MTAlertPivotPoints.PivotFlags.Type_MyPivots)
                    {
                        // Same pivot as the branch above, but R2 to R4 and S2 to S4 step by whole
                        // multiples of the high-low range HL.
                        rawPP = (dayOffsets[lastOffset].DayHigh + dayOffsets[lastOffset].DayLow + (2 * dayOffsets[lastOffset + 1].DayOpen)) / 4;
                        double HL = dayOffsets[lastOffset].DayHigh - dayOffsets[lastOffset].DayLow;
                        if (pivotAlert.Point_Pivot) myPoints.Add(rawPP);
                        if (pivotAlert.Point_R1) myPoints.Add(2 * rawPP - dayOffsets[lastOffset].DayLow);
                        if (pivotAlert.Point_R2) myPoints.Add(rawPP + HL);
                        if (pivotAlert.Point_R3) myPoints.Add(rawPP + 2*HL);
                        if (pivotAlert.Point_R4) myPoints.Add(rawPP + 3*HL);
                        if (pivotAlert.Point_S1) myPoints.Add(2 * rawPP - dayOffsets[lastOffset].DayHigh);
                        if (pivotAlert.Point_S2) myPoints.Add(rawPP - HL);
                        if (pivotAlert.Point_S3) myPoints.Add(rawPP - 2*HL);
                        if (pivotAlert.Point_S4) myPoints.Add(rawPP - 3*HL);
                        if (pivotAlert.Point_Pivot) PointNames.Add("Pivot");
                        if (pivotAlert.Point_R1) PointNames.Add("Res 1");
                        if (pivotAlert.Point_R2) PointNames.Add("Res 2");
                        if (pivotAlert.Point_R3) PointNames.Add("Res 3");
                        if (pivotAlert.Point_R4) PointNames.Add("Res 4");
                        if (pivotAlert.Point_S1) PointNames.Add("Sub 1");
                        if (pivotAlert.Point_S2) PointNames.Add("Sub 2");
                        if (pivotAlert.Point_S3) PointNames.Add("Sub 3");
                        if (pivotAlert.Point_S4) PointNames.Add("Sub 4");
                    }

                    // Only Points is set here; the whole struct is written back after the crossing
                    // test.
                    cacheV.Points = myPoints.ToArray();
                }
                finally
                {
                    if (cd != null)
                    {
                        cd.Kill();
                        cd.Dispose();
                    }
                }
            }
            // Only quote updates can fire. Other change types just rebuild and store the price.
            if (e.ChangeType == SymbolDataChangeType.QuoteUpdate)
            {
                if (cacheV.Points != null)
                    if (cacheV.Points.Length > 0)
                        if (cacheV.Points[0] != 0)
                            for (var ix = 0; ix < cacheV.Points.Length; ix++)
                            {
                                var point = cacheV.Points[ix];
                                // An up-cross needs a known previous price strictly below the
                                // level and a new price at or above it. A single quote that passes
                                // several levels fires once per level.
                                if (cacheV.PrevPrice != 0 && cacheV.PrevPrice < point && newPrice >= point)
                                    if ((AlertDef.AlertType & MTAlertType.PivotPointUp) != 0)
                                        if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
                                        {
                                            if (MTLogging.Level(LogLevelFilter.INFORMATION))
                                                Debug.WriteLine(string.Format(
                                                    "ALERT HANDLER={0}, ID={1}, TRIGGERED pivot point CROSS UP: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPrice={5}, PrevPrice={6}, CurrentPrice={7}",
                                                    GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, point, cacheV.PrevPrice,
                                                    newPrice));
                                            // AlertType carries only the up bit from the
                                            // definition, RefValue the crossed level and Tag its
                                            // name.
                                            AlertManager.AlertTriggered(this, new AlertTriggerPayload
                                            {
                                                Key = dataSource.Symbol,
                                                AlertType = AlertDef.AlertType & MTAlertType.PivotPointUp,
                                                Symbol = new MTSymbol(dataSource),
                                                TriggerValue = newPrice,
                                                TriggerQuote = dataSource.GetLastTick(),
                                                RefValue = point,
                                                Tag = PointNames[ix],
                                            });
                                        }
                                // Mirror of the up test; the strict comparisons keep one level
                                // from firing both ways on the same quote.
                                if (cacheV.PrevPrice != 0 && cacheV.PrevPrice > point && newPrice <= point)
                                    if ((AlertDef.AlertType & MTAlertType.PivotPointDown) != 0)
                                        if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
                                        {
                                            if (MTLogging.Level(LogLevelFilter.INFORMATION))
                                                Debug.WriteLine(string.Format(
                                                    "ALERT HANDLER={0}, ID={1}, TRIGGERED pivot point CROSS DOWN: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPrice={5}, PrevPrice={6}, CurrentPrice={7}",
                                                    GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, point, cacheV.PrevPrice,
                                                    newPrice));
                                            AlertManager.AlertTriggered(this, new AlertTriggerPayload
                                            {
                                                Key = dataSource.Symbol,
                                                AlertType = AlertDef.AlertType & MTAlertType.PivotPointDown,
                                                Symbol = new MTSymbol(dataSource),
                                                TriggerValue = newPrice,
                                                TriggerQuote = dataSource.GetLastTick(),
                                                RefValue = point,
                                                Tag = PointNames[ix],
                                            });
                                        }
                            }
            }
            // The new price becomes the next baseline whether or not anything fired. The struct
            // copy is then written back so the cache keeps it.
            cacheV.PrevPrice = newPrice;
            Cache.AddIfNotExistsElseUpdate(dataSource.Symbol, cacheV);
            return AlertUpdateResponse.Handled;
        }

        /// <summary>
        /// Per-symbol state: the last compared price and its time, the built levels, and the
        /// current day's offset and next rebuild time that drive the recalc reasons.
        /// </summary>
        private struct PerSymbol
        {
            /// <summary>
            /// A value of 0 means unknown and blocks every crossing test.
            /// </summary>
            public double PrevPrice;
            /// <summary>
            /// In DateTime ticks, compared against the day and session bounds in LastOffset.
            /// </summary>
            public long PrevDT;
            /// <summary>
            /// Null means never built, and empty means built with nothing to test.
            /// </summary>
            public double[] Points;
            /// <summary>
            /// Ticks of 0 mark levels that were never built, which is recalc reason 7.
            /// </summary>
            public DateTime NextRecalcTime;
            public TimeOffset LastOffset;
            /// <summary>
            /// Tick count at the last check, used to skip calls that bring no new tick.
            /// </summary>
            public int LastCheckedNumTicks;
            /// <summary>
            /// Holds only a price, so the first quote after arming rebuilds everything.
            /// </summary>
            public PerSymbol(double _price)
            {
                PrevPrice = _price;
                Points = null;
                NextRecalcTime = new DateTime(0);
                PrevDT = 0;
                LastOffset = new TimeOffset();
                LastCheckedNumTicks = 0;
            }

            /// <summary>
            /// Copies the list into a new array.
            /// </summary>
            public PerSymbol(long _dt, double _price, List<double> _points, DateTime _next, TimeOffset _offset)
            {
                PrevDT = _dt;
                PrevPrice = _price;
                Points = _points.ToArray();
                NextRecalcTime = _next;
                LastOffset = _offset;
                LastCheckedNumTicks = 0;
            }
        }
    }
}

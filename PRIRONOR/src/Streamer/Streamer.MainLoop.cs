/*
 * Runs a streamer's polling loop on its own thread until _killit or StreamerSystem.KillAllDone is
 * set, and exposes the capabilities of the attached script to the rest of the system. Each cycle
 * handles trading and fund-data requests, waits while paused, then acts on the current _state:
 * Suspended retries a resume, NotStarted checks permissions and starts a login, LoggedIn sets up
 * the connection, ConnectionSetup streams until connected, and Running issues subscription
 * changes, rotates through eight request slots and calls StreamIn. Capability properties are read
 * through interface casts on StreamerScript and fall back to fixed defaults when the script lacks
 * the interface. A counter lets callers nest pauses of subscription changes.
 */
using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using PRIRONOR.Util.ServerShared;
using System.IO;

namespace PRIRONOR.Streamer
{
    public partial class Streamer : IStreamer, IBaseStreamer, IDisposable, IWebLoginStreamer
    {
        /// <summary>
        /// Null when StreamerScript is null, because of the null-conditional access.
        /// </summary>
        public TimeFrame StreamerTimeframe { get { return StreamerScript?.StreamerTimeframe; } }

        #region Public Properties

        #region Snapshots
        /// <summary>
        /// True only for a snapshot script that supports Snapshot or SnapshotL1Change. A script
        /// supporting only SnapshotSessionLabels gives false.
        /// </summary>
        public bool IsSnapshotQuotes { get { return IsSnapshot && (SupportedSnapTypes & (StreamerSymbolSubTypeFlags.Snapshot | StreamerSymbolSubTypeFlags.SnapshotL1Change)) != StreamerSymbolSubTypeFlags.None; } }
        public bool IsSnapshot { get { return StreamerScript is ISnapshotStreamerScript; } }
        /// <summary>
        /// None for any script that does not implement ISnapshotStreamerScript, so callers can test
        /// flags without checking IsSnapshot first.
        /// </summary>
        public StreamerSymbolSubTypeFlags SupportedSnapTypes { get { return IsSnapshot ? (StreamerScript as ISnapshotStreamerScript).SupportedSnapTypes : StreamerSymbolSubTypeFlags.None; } }

        /// <summary>
        /// Returns 0 when the script is not a snapshot script, because the failed cast makes the
        /// call null and ?? supplies 0.
        /// </summary>
        public int GetFixedRefreshInterval(StreamerSymbolSubType subType) { return (StreamerScript as ISnapshotStreamerScript)?.GetFixedRefreshInterval(subType) ?? 0; }
        #endregion

        #region L2

        /// <summary>
        /// Defaults to true when there is no script or it lacks IL2StreamerScript. When false, the
        /// Running state drops L2_L1only entries from SFrame snapshot requests if the same symbol
        /// and SubID also has a SnapshotL1Change subscription.
        /// </summary>
        public bool UseSeparateL1SubWithL2
        {
            get
            {
                if (StreamerScript != null && StreamerScript is IL2StreamerScript)
                    return (StreamerScript as IL2StreamerScript).UseSeparateL1SubWithL2;

                return true;
            }
        }

        /// <summary>
        /// Defaults to true, like UseSeparateL1SubWithL2, when the script does not implement
        /// IL2StreamerScript.
        /// </summary>
        public bool AllowDOMCustPriceInc
        {
            get
            {
                if (StreamerScript != null && StreamerScript is IL2StreamerScript)
                    return (StreamerScript as IL2StreamerScript).AllowDOMCustPriceInc;

                return true;
            }
        }
        #endregion L2

        /// <summary>
        /// Null unless the script implements IL1StreamerScript.
        /// </summary>
        public MTIndexSiteSupportedList IndexSiteSupportedList { get { return StreamerScript is IL1StreamerScript ? (StreamerScript as IL1StreamerScript).IndexSiteSupportedList : null; } }

        #endregion Public Properties

        #region Event Handling Functions

        #region OnStateChanged Event
        public event StateChangedHandler StateChanged;

        /// <summary>
        /// Raises StateChanged synchronously on the calling thread.
        /// </summary>
        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }
        #endregion OnStateChanged Event

        #region Status Changed Event
        public event StatusChangedHandler StatusChanged;

        /// <summary>
        /// Raises StatusChanged asynchronously, so slow subscribers do not hold up the thread that
        /// changed the status.
        /// </summary>
        protected virtual void OnStatusChanged(StatusChangedEventArgs e)
        {
            StatusChangedHandler handler = StatusChanged;

            if (handler != null)
            {
                // The delegate copied above is passed as the task state, so the task invokes the
                // subscribers present when the status changed. The task is handed to
                // LogExceptions.
                Task.Factory.StartNew(passedEvent => ((StatusChangedHandler)passedEvent).Invoke(this, e), handler).LogExceptions();
            }
        }
        #endregion Status Changed Event

        #region SymbolList Changed Event
        public event SymbolListChangedHandler SymbolListChanged;

        /// <summary>
        /// Raises SymbolListChanged synchronously with the given arguments.
        /// </summary>
        protected void OnSymbolListChanged(EventArgs e)
        {
            if (SymbolListChanged != null)
                SymbolListChanged(this, e);
        }
        #endregion SymbolList Changed Event

        /// <summary>
        /// Forwards the symbol list's change notification, replacing the sender with this streamer.
        /// </summary>
        void _symlist_ListChanged(object sender, System.EventArgs e)
        {
            OnSymbolListChanged(e);
        }
        #endregion Event Handling Functions

        #region Main Loop
        /// <summary>
        /// Loop body of the streamer thread. It switches on a snapshot of _state, so a state set
        /// inside a case is acted on in the next cycle. Exceptions in a single cycle are reported
        /// and the loop continues, except ThreadAbortException, which ends it.
        /// </summary>
        private void Main()
        {
            // Counts cycles to pace DoEvents (every 10th cycle) and the 1 ms sleep (every 5th
            // cycle).
            long cycleCount = 0;
            // Survives across cycles so that a skipped round of subscription changes is logged
            // once and a pending SubChanged cannot bypass the 100 ms spacing.
            bool subChangesSkipped = false;
            if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"STREAMER.MAIN started - StreamerID={StreamerID}, InstanceID={InstanceID}", LOGTags.INFO);
            try
            {
                while (!_killit && !StreamerSystem.KillAllDone)
                {
                    // Wraps to 0 instead of overflowing. Because 0 % 10 == 0, the wrapping cycle
                    // also runs DoEvents.
                    if (cycleCount != long.MaxValue) cycleCount++;
                    else cycleCount = 0;
                    if (cycleCount % 10 == 0) DoEvents();
                    try
                    {
                        #region Trading

                        // When no trade stream is required, trade commands run here on every cycle
                        // once the script is logged in and the state is past StartingLogin, even
                        // while paused. Otherwise they run inside the Running case.
                        if (ForTrading && !TradeStreamRequired() && StreamerScript.LoggedIn && _state > StreamerStates.StartingLogin) DoTradeCommands();
                        // Fund-data requests run every cycle, before the pause gate, so pausing
                        // does not stop them.
                        if (supportsFundData) DoFundDataRequests();

                        #endregion Trading

                        // While the pause event is unset, the streamer reports Paused and waits up
                        // to 100 ms. If it is still unset, the cycle restarts, unless the state is
                        // Suspended, which goes on to its retry logic while paused.
                        if (!_pauseit.IsSet)
                        {
                            Status = StreamerStatus.Paused;
                            if (_pauseit.Wait(100) == false)
                            {
                                if (!(_state == StreamerStates.Suspended)) continue;
                            }
                        }
                        // Cleared once the pause gate is passed. It is checked at the end of the
                        // cycle to skip the sleep.
                        _pauseRequested = false;

                        #region Inner loop logic
                        StreamerStates oldState = _state;
                        switch (oldState)
                        {
                            #region Suspended
                            case StreamerStates.Suspended:
                                if (MTSettings.CurrentApp.InShutdown) break;

                                // Resumes only streamers that have connected before or are hidden,
                                // and at most once per 30 minutes: 30 × 600,000,000 =
                                // 18,000,000,000 ticks. The timestamp is set before Resume, so a
                                // resume that fails is not retried every cycle.
                                if ((HasConnected || MTUtil.HiddenStreamers.Contains(StreamerID)) && DateTime.UtcNow.Ticks > _lastFailedRetryTime + 30 * TimeSpan.TicksPerMinute)
                                {
                                    _lastFailedRetryTime = DateTime.UtcNow.Ticks;
                                    Resume();
                                }

                                break;
                            #endregion Suspended

                            #region NotStarted
                            case StreamerStates.NotStarted:
                                if (MTSettings.CurrentApp.InShutdown) break;

                                #region Streamer Checks here
                                // Do some upfront checks here for conditions that would cause the login to fail

                                var permsNeeded = GetRequiredUserPermissions();
                                // A restricted site is paused without logging in and stays
                                // NotStarted. The access prompt is shown only while the StreamerID
                                // is not in restrictedPromptedSites, and the ID is added only when
                                // the prompt returns false, so after a true result the prompt can
                                // appear again.
                                if (MTSettings.ACCOUNT_RestrictSites(permsNeeded, StreamerID))
                                {
                                    if (!restrictedPromptedSites.Contains(StreamerID))
                                        if (!MTSettings.ACCOUNT_AccessPrompt(MTSettings.CurrentApp.Dashboard, LoginFlags.AllowCustomSite, 0, 0, false, true, true, true, restrictingSite: StreamerID))
                                            restrictedPromptedSites.AddIfNotExist(StreamerID);
                                    Pause();
                                    break;
                                }
                                #endregion

                                // Set before any login call, so later cycles land in the
                                // StartingLogin/LoggingIn case and do nothing while the script
                                // logs in. The Configure branch below also leaves this state in
                                // place.
                                State = StreamerStates.StartingLogin;

                                // The ?. with == true sends scripts without IOAuthStreamerScript,
                                // or with IsOAUTH false, to the username/password path.
                                if ((StreamerScript as IOAuthStreamerScript)?.IsOAUTH == true)
                                {
                                    // CK, CS and AT must all be non-blank before an OAuth login
                                    // starts. AS is passed without being checked.
                                    if (string.IsNullOrWhiteSpace(UserSiteInfo.CK) || string.IsNullOrWhiteSpace(UserSiteInfo.CS) ||
                                       string.IsNullOrWhiteSpace(UserSiteInfo.AT))
                                    {
                                        ScriptNotify(StreamerNotify.Configure);
                                    }
                                    else
                                    {
                                        // The crypted form of the user info is used only in the
                                        // log line, so the log does not hold the plain values.
                                        string crypted = MTSettings.CryptUserInfo(UserSiteInfo);

                                        if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID}, Starting Login ForQuotes={ForQuotes} {crypted}", LOGTags.INFO);
                                        (StreamerScript as IOAuthStreamerScript).StartLogin(UserSiteInfo.CK, UserSiteInfo.CS, UserSiteInfo.AT, UserSiteInfo.AS);
                                    }
                                }
                                else
                                {
                                    string crypted = MTSettings.CryptUserInfo(UserSiteInfo);
                                    if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID}, Starting Login ForQuotes={ForQuotes} {crypted}", LOGTags.INFO);
                                    CheckCUSTStreamer(StreamerID);
                                    if (MTSettings.CurrentApp.InLayoutReloadDelayed && DelayLoginDuringLayout)
                                    {
                                        // Streamers configured to login and run while a layout is loading can prevent windows
                                        // from having their data selected properly.
                                        // To avoid this, we don't login while a layout is being loaded.
                                        // Since these streamers are set into the Paused state, they can login
                                        // after the layout has completed loading.
                                        Pause();
                                        // Reset to NotStarted after pausing, so the permission
                                        // checks and login run from the start once the layout has
                                        // loaded and the streamer resumes. StreamSys is told that
                                        // this instance skipped its login.
                                        State = StreamerStates.NotStarted;
                                        MTSettings.CurrentApp.StreamSys.StreamerSkippedLogin(InstanceID);
                                    }
                                    else
                                        StreamerScript.StartLogin(Username, Password, ExtraField);
                                }

                                break;
                            #endregion NotStarted

                            #region Logging In
                            // Login progress is driven by the script; the loop only keeps cycling,
                            // with its usual sleep, until the state changes.
                            case StreamerStates.LoggingIn:
                            case StreamerStates.StartingLogin:
                                break;
                            #endregion Logging In

                            #region LoggedIn
                            case StreamerStates.LoggedIn:
                                // In the trading branch below, the state stays LoggedIn, so
                                // IdleToAdd and SetupCommandRequests run again on every cycle
                                // until something else changes the state.
                                _symlist.IdleToAdd();
                                // If NOT tradesream since the add above will cause a login, delay full connect until adding complete
                                // SetupCommandRequests() is called after add is complete
                                if (IsTrading && !TradeStreamRequired(_symlist.GetSubscribedTypes())) { SetupCommandRequests(); break; }
                                // If SetUpConnection returns false, the state stays LoggedIn and
                                // the call is retried next cycle. A ThreadAbortException is
                                // swallowed here. Any other failure notifies the script and
                                // reports a prompt-level error.
                                try
                                {
                                    if (StreamerScript.SetUpConnection())
                                        State = StreamerStates.ConnectionSetup;
                                }
                                catch (ThreadAbortException)
                                {
                                }
                                catch (Exception E)
                                {
                                    ScriptNotify(StreamerNotify.EventSubscriptionError);
                                    MTError.AddError(MTErrorObj.ErrorTypes.DataError, MTErrorObj.Severities.Prompt, MTErrorObj.Actions.Report | MTErrorObj.Actions.Ignore, exc: E, source: StreamerID);
                                }
                                break;
                            #endregion LoggedIn

                            #region ConnectionSetup
                            case StreamerStates.ConnectionSetup:
                                // StreamIn runs on every ConnectionSetup cycle until the script
                                // reports Connected.
                                StreamerScript.StreamIn();
                                if (StreamerScript.Connected)
                                {
                                    // Setting HasConnected lets a later Suspended state retry
                                    // Resume.
                                    HasConnected = true;
                                    // Re-read because StreamIn can change State, and a state set
                                    // during StreamIn must not be overwritten with Running.
                                    if (State == StreamerStates.ConnectionSetup)
                                        State = StreamerStates.Running;
                                }
                                // Both L1 caches are cleared under the lock on
                                // L1OtherSymbolsAndData on every ConnectionSetup cycle, including
                                // the one that switches to Running, so Running starts with both
                                // caches empty.
                                lock (L1OtherSymbolsAndData)
                                {
                                    L1SymbolsAndData.Clear();
                                    L1OtherSymbolsAndData.Clear();
                                }
                                break;
                            #endregion ConnectionSetup

                            #region Running
                            case StreamerStates.Running:
                                // Times the whole Running cycle so slow cycles can be logged
                                // below.
                                var mainLoopWatch = Stopwatch.StartNew(); var actionFlags = 0L;
                                try
                                {
                                    // With a trade stream, trade commands run only while Running,
                                    // ahead of any subscription work.
                                    if (ForTrading && TradeStreamRequired()) DoTradeCommands();

                                    // If the trade commands moved the state away from Running,
                                    // this break leaves the switch, so no requests or StreamIn run
                                    // this cycle.
                                    if (_state != StreamerStates.Running) break;

                                    bool fullQuotes = false;
                                    // 1,000,000 ticks is 100 ms. Math.Abs makes a clock set
                                    // backwards also count as elapsed. SubChanged triggers an
                                    // early round only when no skip is pending.
                                    if (Math.Abs(DateTime.UtcNow.Ticks - _lastSubChanges) > 1000000 || (!subChangesSkipped && SubChanged))
                                    {
                                        // No new control requests are issued while the script
                                        // already has its maximum number in flight. subChangesSkipped
                                        // records the skip so the log line is written once per
                                        // stretch, and so a pending SubChanged cannot bypass the
                                        // 100 ms spacing until the queue drains.
                                        if (StreamerScript.NumActiveControlRequests < StreamerScript.MaxConcurrentControlRequests)
                                        {
                                            if (subChangesSkipped && MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} MAIN SUB CHANGES SKIP RESET: NumActiveControlRequests={StreamerScript.NumActiveControlRequests} < MaxConcurrentControlRequests={StreamerScript.MaxConcurrentControlRequests}", LOGTags.INFO);
                                            subChangesSkipped = false;
                                            _lastSubChanges = DateTime.UtcNow.Ticks;
                                            // Bit 1 of actionFlags marks that subscription
                                            // changes asked for full quotes and bit 2 that
                                            // backfills ran. The value is only reported in the
                                            // slow-cycle log.
                                            if (fullQuotes = DoStreamingSubChanges()) actionFlags |= 1;
                                            // Stays -1 when no slot counted as sent; otherwise it
                                            // holds the 1-based position of the last slot handled
                                            // in this cycle.
                                            int snapSent = -1;
                                            // Slots 0–3 are snapshot subtypes, and slots 4–7 are
                                            // backfills, chain requests, full quotes and news
                                            // stories.
                                            const int numSnaps = 8;
                                            // The rotation starts at _lastSnapSent. For example,
                                            // with _lastSnapSent = 5, snap 0 is slot 5 (chains),
                                            // snap 2 is slot 7 (news), snap 3 is slot 0 (SFrame),
                                            // and snap 7 is slot 4 (backfills).
                                            for (int snap = 0; snap < numSnaps; snap++)
                                            {
                                                // Stops the rotation as soon as the state leaves
                                                // Running or the script's control-request limit is
                                                // reached. The untried slots come first next cycle.
                                                if (_state != StreamerStates.Running) break;
                                                if (StreamerScript.NumActiveControlRequests >= StreamerScript.MaxConcurrentControlRequests) break;
                                                bool hasSent = false;
                                                switch ((snap + _lastSnapSent) % numSnaps)
                                                {
                                                    // Slots 4–7 always count as sent, whether or not
                                                    // they issued a request.
                                                    case 4:
                                                        if (DoBackfills()) actionFlags |= 2;
                                                        hasSent = true;
                                                        snapSent = snap + 1;
                                                        break;
                                                    case 5:
                                                        DoChainRequests();
                                                        hasSent = true;
                                                        snapSent = snap + 1;
                                                        break;
                                                    case 6:
                                                        DoFullQuotes();
                                                        hasSent = true;
                                                        snapSent = snap + 1;
                                                        break;
                                                    case 7:
                                                        DoNewsStoryRequests();
                                                        hasSent = true;
                                                        snapSent = snap + 1;
                                                        break;
                                                }
                                                if (hasSent) continue;
                                                // For a non-snapshot script, slots 0–3 do nothing
                                                // and leave snapSent unchanged.
                                                if (StreamerScript is ISnapshotStreamerScript)
                                                {
                                                    ISnapshotStreamerScript snapshotScript = StreamerScript as ISnapshotStreamerScript;
                                                    StreamerSymbolSubType subType = StreamerSymbolSubType.Unknown;
                                                    StreamerSymbolSubTypeFlags subTypeFlags = StreamerSymbolSubTypeFlags.None;
                                                    switch ((snap + _lastSnapSent) % numSnaps)
                                                    {
                                                        case 0: subType = StreamerSymbolSubType.SFrame; subTypeFlags = StreamerSymbolSubTypeFlags.Snapshot; break;
                                                        case 1: subType = StreamerSymbolSubType.SnapshotL1Change; subTypeFlags = StreamerSymbolSubTypeFlags.SnapshotL1Change; break;
                                                        case 2: subType = StreamerSymbolSubType.SnapshotSLbl; subTypeFlags = StreamerSymbolSubTypeFlags.SnapshotSessionLabels; break;
                                                        case 3: subType = StreamerSymbolSubType.SnapshotLUpd; subTypeFlags = StreamerSymbolSubTypeFlags.SnapshotLastUpdated; break;
                                                    }
                                                    // Skips subtypes the script does not support or is
                                                    // currently throttling. Those slots are not counted
                                                    // as sent.
                                                    if ((snapshotScript.SupportedSnapTypes & subTypeFlags) <= 0) continue;
                                                    if (StreamerScript.Throttle(subType)) continue;
                                                    // Counted as sent once supported and not throttled,
                                                    // even if the snapshot list is empty.
                                                    snapSent = snap + 1;
                                                    if (_symlist.GetSnapshotListCount(subType) > 0)
                                                    {
                                                        if (InactivityLoginNeeded)
                                                        {
                                                            if (MTLogging.Level(LogLevelFilter.INFORMATION)) MTError.WriteLine(MTErrorObj.ErrorTypes.Status, $"STREAMER.Main(): InactivityLoginNeeded!! LastActivityTimeTicks={StreamerScript.LastActivityTimeTicks}  InactivityLoginTime={StreamerScript.InactivityLoginTime}", source: StreamerID);
                                                            ScriptNotify(StreamerNotify.LoginNeeded);
                                                            // This break leaves the slot loop, not a switch, so
                                                            // no further slots run this cycle after LoginNeeded
                                                            // is signalled.
                                                            break;
                                                        }
                                                        // Takes at most the script's per-request symbol
                                                        // limit for this subtype.
                                                        var toSend = _symlist.GetSnapshotList(subType, StreamerScript.GetMaxSymbolsPerRequest(subType));
                                                        if (subType == StreamerSymbolSubType.SFrame && !UseSeparateL1SubWithL2)
                                                        {
                                                            // Walks backwards so RemoveAt does not shift entries
                                                            // that have not been visited yet.
                                                            for (int i = toSend.Count - 1; i >= 0; i--)
                                                            {
                                                                if (toSend[i].Sub == StreamerSymbolSubType.L2_L1only)
                                                                {
                                                                    // Compared with == true, so only a definite match
                                                                    // removes the entry.
                                                                    if (_symlist.HasSubSymbol(toSend[i].Symbol, StreamerSymbolSubTypeFlags.SnapshotL1Change, toSend[i].SubID) == true)
                                                                    {
                                                                        toSend.RemoveAt(i);
                                                                    }
                                                                }
                                                            }
                                                            // If filtering emptied the batch, no request is sent
                                                            // and the rotation moves to the next slot.
                                                            if (toSend.Count == 0) continue;
                                                        }
                                                        snapshotScript.RequestSnapshot(subType, toSend);
                                                    }
                                                }
                                            }
                                            // Records the slot after the last one that sent
                                            // something (snapSent counts from this cycle's first
                                            // slot), so the next cycle starts there. When nothing
                                            // was sent (snapSent stays -1), the rotation point is
                                            // left unchanged.
                                            if (snapSent >= 0) _lastSnapSent = (_lastSnapSent + snapSent) % numSnaps;
                                        }
                                        else
                                        {
                                            if (!subChangesSkipped && MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} MAIN SUB CHANGES SKIPPED: NumActiveControlRequests={StreamerScript.NumActiveControlRequests} < MaxConcurrentControlRequests={StreamerScript.MaxConcurrentControlRequests}", LOGTags.INFO);
                                            subChangesSkipped = true;
                                        }
                                    }
                                    // msBeforeStreamIn is the time spent before StreamIn this
                                    // cycle, and msStreamIn is the time StreamIn itself
                                    // took. Their sum is the whole Running cycle, logged when it
                                    // exceeds 300 ms.
                                    var msBeforeStreamIn = mainLoopWatch.ElapsedMilliseconds;
                                    // StreamIn runs on every Running cycle, whether or not
                                    // subscription changes ran.
                                    StreamerScript.StreamIn();
                                    var msStreamIn = mainLoopWatch.ElapsedMilliseconds - msBeforeStreamIn;
                                    // For example, 250 ms before StreamIn plus 60 ms in StreamIn
                                    // gives 310 ms, which is over 300 and is logged with
                                    // actionFlags and the StreamIn statistics.
                                    if (msBeforeStreamIn + msStreamIn > 300)
                                    {
                                        if (MTLogging.Level(LogLevelFilter.INFORMATION)) MTError.WriteLine(MTErrorObj.ErrorTypes.Status, $"STREAMER.Main: InstanceID={InstanceID}, ForTrading={ForTrading} - MAIN SLOW: {msBeforeStreamIn}ms + StreamIn {msStreamIn}ms to complete, SubChanged={SubChanged} actionFlags={actionFlags}, _lastSnapSent={_lastSnapSent} : LAST StreamIn Stats: {StreamerScript.StreamInLastStats()}", source: StreamerID);
                                    }
                                    if (SubChanged && fullQuotes && ForQuotes && MTLogging.Level(LogLevelFilter.INFORMATION)) MTError.WriteLine(MTErrorObj.ErrorTypes.Status, $"STREAMER.Main: InstanceID={InstanceID}, ForTrading={ForTrading} - SubChanged", source: StreamerID);
                                }
                                catch (ThreadAbortException E) { MTError.AddError(MTErrorObj.ErrorTypes.DataError, MTErrorObj.Severities.Prompt, MTErrorObj.Actions.Report, exc: E, source: StreamerID); }
                                catch (Exception E) { MTError.AddError(MTErrorObj.ErrorTypes.DataError, MTErrorObj.Severities.Prompt, MTErrorObj.Actions.Report | MTErrorObj.Actions.Ignore, exc: E, source: StreamerID); }
                                break;
                            #endregion Running

                            #region Unknown State
                            default:
                                // An unrecognised state is reported and ends the loop by setting
                                // _killit, which the loop condition checks.
                                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.DataError, MTErrorObj.Severities.Error, MTErrorObj.Actions.Report, $"UNKNOWN STREAMER STATE = {(long)_state} in StreamerID={StreamerID}, InstanceID={InstanceID}  - killing streamer", source: "STREAMER"));
                                _killit = true;
                                break;
                                #endregion Unknown State
                        }
                        #endregion Inner loop logic

                        if (_killit || _pauseRequested) continue;   // dont sleep if its time to end, this should speed up the end significantly
                        // The 1 ms sleep runs only on every fifth cycle. Cycles that end in
                        // continue, including the pause and kill paths, skip it.
                        if (cycleCount % 5 == 0) Thread.Sleep(1);   // don't sleep every time.  This speeds thing up.
                    }
                    catch (ThreadAbortException E) { MTError.AddError(MTErrorObj.ErrorTypes.DataError, MTErrorObj.Severities.Error, MTErrorObj.Actions.Report, exc: E, source: $"StreamerID={StreamerID}, InstanceID={InstanceID}: Main()"); break; }
                    catch (IOException E) { MTError.AddError(MTErrorObj.ErrorTypes.DataError, MTErrorObj.Severities.Prompt, MTErrorObj.Actions.Report, exc: E, source: $"StreamerID={StreamerID}, InstanceID={InstanceID}: Main()"); }
                    catch (Exception E)
                    {
                        MTErrorObj.Actions actFlags = MTErrorObj.Actions.Report;
                        // With no dashboard and no delayed layout reload, Ignore and Rethrow are
                        // added to the reported actions. Otherwise the error is only reported and
                        // the loop continues.
                        if (!MTSettings.CurrentApp.InLayoutReloadDelayed && MTSettings.CurrentApp.Dashboard == null) actFlags |= MTErrorObj.Actions.Ignore | MTErrorObj.Actions.Rethrow;
                        MTError.AddError(MTErrorObj.ErrorTypes.DataError, MTErrorObj.Severities.TooMany, actFlags, exc: E);
                    }
                }
            }
            catch (ThreadAbortException E) { MTError.AddError(MTErrorObj.ErrorTypes.DataError, MTErrorObj.Severities.Error, MTErrorObj.Actions.Report, exc: E, source: $"StreamerID={StreamerID}, InstanceID={InstanceID}: Main()"); }
            finally
            {
                // Runs on every exit from the loop, so the status always ends as Killed.
                Status = StreamerStatus.Killed;
                if (MTLogging.Level(1)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} killed", LOGTags.INFO);
            }
        }
        #endregion Main Loop

        #region Properties

        /// <summary>
        /// Mirrors the symbol list's Changed flag. The Running state uses it to request
        /// subscription changes before the 100 ms interval has passed.
        /// </summary>
        public bool SubChanged { get { return _symlist.Changed; } }

        /// <summary>
        /// Calls nest. Each call must be matched by a ResumeSubChanges: after two pauses and one
        /// resume the count is 1 and SubChangesPaused is still true.
        /// </summary>
        public void PauseSubChanges() { Interlocked.Increment(ref _pauseSubChangesCount); }
        /// <summary>
        /// An unmatched resume that drives the count below zero is logged and the count is reset to
        /// 0, so the next pause works normally.
        /// </summary>
        public void ResumeSubChanges() { if (Interlocked.Decrement(ref _pauseSubChangesCount) < 0) { MTError.WriteLine(MTErrorObj.ErrorTypes.Status, $"STREAMER.ResumeSubChanges: BAD COUNT! Resetting!! StreamerID={StreamerID}, InstanceID={InstanceID}, Count={_pauseSubChangesCount}", source: StreamerID); Interlocked.Exchange(ref _pauseSubChangesCount, 0); } }
        /// <summary>
        /// Interlocked.Read gives an atomic read of the 64-bit counter, so another thread never
        /// sees a torn value.
        /// </summary>
        public bool SubChangesPaused { get { return Interlocked.Read(ref _pauseSubChangesCount) > 0; } }
        #endregion Properties
    }
}

using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using System.Threading;

namespace PRIRONOR.Streamer
{
    /// <summary>
    /// A streamer's identity, login and state: Start runs the streamer's loop, which logs in to
    /// the streamer's site through its script, and the state tells how the login went.
    /// </summary>
    public partial class Streamer
    {
        private static long _lastInstanceID;
        private volatile StreamerStates _state = StreamerStates.NotStarted;

        public Streamer(string streamerID)
        {
            StreamerID = streamerID;
            InstanceID = Interlocked.Increment(ref _lastInstanceID);
            SiteSettingsGeneric site = MTSettings.CurrentApp?.GetSite(streamerID);
            supportsFundData = site?.Supports(StreamerSymbolSubType.FundData) == true;
            StreamerScript = new StreamerScript(this, site);
            _symlist = new StreamerSymbolList(this);
            _symlist.ListChanged += _symlist_ListChanged;
        }

        public string StreamerID { get; private set; }
        public long InstanceID { get; private set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ExtraField { get; set; }
        /// <summary>
        /// Set while the program's own account logs in through this streamer.
        /// </summary>
        public bool InAppLogin { get; set; }
        public TradeSettingsUser TradeSiteInfo { get; private set; }
        public string LastErrorMessage { get; internal set; }
        public StreamerStates State
        {
            get => _state;
            set
            {
                StreamerStates oldState = _state;
                if (oldState == value) return;
                _state = value;
                OnStateChanged(new StateChangedEventArgs(oldState, value));
            }
        }

        public void UpdateTradeSiteInfo(TradeSettingsUser trade)
        {
            TradeSiteInfo = trade;
        }

        /// <summary>
        /// Starts the streamer's loop, which logs in unless paused.
        /// </summary>
        public void Start(bool paused)
        {
            if (paused) Pause();
            else Resume();
            StartThread();
        }

        /// <summary>
        /// Logs in again with the current credentials.
        /// </summary>
        public void ForceRelogin()
        {
            LastErrorMessage = null;
            State = StreamerStates.NotStarted;
            Resume();
            StartThread();
        }
    }
}

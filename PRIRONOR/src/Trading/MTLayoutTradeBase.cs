/*
 * Extends the base layout settings with an account key and a linking flag that starts as true, and
 * rewrites old key prefixes when the version update runs.
 */
using System;
using System.ComponentModel;
using PRIRONOR.Config;

namespace PRIRONOR.Trading {
    [Serializable]
    public class MTLayoutTradeBase : MTLayoutBase {
        [DefaultValue(true)] public bool KeepAccountLinked = true;
        public MTLayoutTradeBase() {
        }

        public MTLayoutTradeBase(MTLayoutBase baseParams) {
            baseParams.CopyTo(this);
        }
        public string AccountKey { get; set; }
        public override void VersionUpdateLayout() {
            // A key starting with ETRADEUST: gets ETRADEUS: before the part after the colon, and a
            // key starting with MBT: is cleared.
            if (AccountKey != null && AccountKey.StartsWith("ETRADEUST:"))
                AccountKey = "ETRADEUS:" + AccountKey.SubstringAfter(":", StringComparison.InvariantCulture);
            else if (AccountKey != null && AccountKey.StartsWith("MBT:")) AccountKey = null;
        }

        /// <summary>
        /// A null key appends only the label.
        /// </summary>
        public override string CustToString() {
            return base.CustToString() + ", AccountKey=" + AccountKey;
        }
    }
}

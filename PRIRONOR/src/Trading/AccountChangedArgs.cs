/*
 * Holds the trade account being replaced and its replacement, both set only by the two-argument
 * constructor.
 */
namespace PRIRONOR.Trading {
    public class AccountChangedArgs {
        /// <summary>
        /// Leaves both accounts null.
        /// </summary>
        public AccountChangedArgs() {
        }
        public AccountChangedArgs(TradeAccount oldAccount, TradeAccount newAccount) {
            this.OldAccount = oldAccount;
            this.NewAccount = newAccount;
        }
        public TradeAccount OldAccount { get; private set; }
        public TradeAccount NewAccount { get; private set; }
    }
}

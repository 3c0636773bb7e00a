/*
 * A parentless transaction with origin BACK that reports autocommit true, unlike the base
 * Transaction.
 */
namespace com.zalrenex.wijilib.config
{
    public class AutoCommitTransaction : Transaction
    {
        public AutoCommitTransaction()
            : base(TransactionOrigin.BACK, null)
        {
        }

        public override bool isAutocommit()
        {
            return true;
        }
    }
}

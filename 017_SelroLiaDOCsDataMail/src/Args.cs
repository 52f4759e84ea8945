/*
 * Abstract base for mail operation arguments that holds pause, cancellation and error state, plus
 * an order-sensitive hash helper for integer arrays.
 */
namespace SelroLia.DOCs.Data.Mail
{
    public abstract class Args
    {
        public bool Paused { get; set; }

        public bool IsCancellationRequested { get; set; }

        public EmailErrorType Error { get; set; }

        protected int GetHashCode(int[] array)
        {
            // A null array hashes to 0, and the order of elements changes the result: {1,2} gives
            // ((17*23+1)*23)+2 = 9018.
            if (array != null)
            {
                int hash = 17;
                foreach (int s in array)
                    hash = hash * 23 + s.GetHashCode();

                return hash;
            }
            return 0;
        }
    }
}

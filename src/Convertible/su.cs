using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// An amount with the primary key of the entity row it comes from. Two pairs are equal when
    /// key and amount are, so Distinct drops the repeats that joins to lower levels make.
    /// </summary>
    internal sealed class su<TKey, TAmount>
    {
        public su(TKey key, TAmount amount)
        {
            this.key = key;
            this.amount = amount;
        }

        public TKey key { get; private set; }

        public TAmount amount { get; private set; }

        public override bool Equals(object obj)
        {
            su<TKey, TAmount> other = obj as su<TKey, TAmount>;
            return other != null && EqualityComparer<TKey>.Default.Equals(this.key, other.key)
                && EqualityComparer<TAmount>.Default.Equals(this.amount, other.amount);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<TKey>.Default.GetHashCode(this.key) * 31 + EqualityComparer<TAmount>.Default.GetHashCode(this.amount);
        }
    }
}

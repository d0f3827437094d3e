/*
 * Scores an item against a chain of rules. Bind wraps the item, and each Check runs one rule and
 * counts it. GetPercentSucceded returns the passed rules as a percentage, or 0 when none were
 * checked, so 2 of 3 gives about 66.67.
 */
using System;

namespace Business.Utils
{
    public static class ProfileChecker
    {
        public static ProfileChecker<T> Bind<T>(T item)
        {
            return new ProfileChecker<T>(item);
        }
    }

    public class ProfileChecker<T>
    {
        private readonly T _item;
        private int _total;
        private int _succeded;

        public ProfileChecker(T item)
        {
            _item = item;
        }

        public ProfileChecker<T> Check(Func<T, bool> rule)
        {
            _total++;
            if (rule(_item))
            {
                _succeded++;
            }
            return this;
        }

        public decimal GetPercentSucceded()
        {
            return _total == 0 ? 0 : _succeded * 100m / _total;
        }
    }
}

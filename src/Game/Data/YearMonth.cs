/*
 * Represents a calendar month as a year and a month, compared through the single value
 * year*12+month. Equality, hashing and the ordering operators all use that value, and + adds
 * months with carry into the year. Instances are immutable; + returns a new one.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class YearMonth : IEquatable<YearMonth>
    {
        /// <summary>
        /// This is GameTask's default end time. Its value, 9999*12+1, compares above any earlier
        /// date.
        /// </summary>
        public static YearMonth INFINITE = new YearMonth(9999, 1);

        #region Fields
        private int _year;
        private int _month;
        #endregion Fields
        public YearMonth(int year, int month)
        {
            _year = year;
            _month = month;
        }
        #region Auto Properties
        public int Year
        {
            get { return _year; }
        }
        public int Month
        {
            get { return _month; }
        }
        #endregion Auto Properties

        #region Inherited methods
        public override int GetHashCode()
        {
            return ToValue();
        }

        public override bool Equals(object obj)
        {
            return (obj is YearMonth && Equals((YearMonth)obj));
        }
        #endregion Inherited methods

        #region Implemented interface IEquatable
        public bool Equals(YearMonth other)
        {
            if (other == null)
            {
                return false;
            }
            return ToValue() == other.ToValue();
        }
        #endregion Implemented interface IEquatable

        #region Helper
        public static bool operator ==(YearMonth lhs, YearMonth rhs)
        {
            // Two nulls are equal, and one null against a value is unequal, so == works with null
            // operands.
            if (ReferenceEquals(lhs, rhs))
                return true;
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
                return false;
            return lhs.Equals(rhs);
        }

        public static bool operator !=(YearMonth lhs, YearMonth rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Both operands must be non-null, because ToValue is called on each.
        /// </summary>
        public static bool operator >(YearMonth lhs, YearMonth rhs)
        {
            return (lhs.ToValue() > rhs.ToValue());
        }
        public static bool operator <(YearMonth lhs, YearMonth rhs)
        {
            return (lhs.ToValue() < rhs.ToValue());
        }

        public static bool operator >=(YearMonth lhs, YearMonth rhs)
        {
            return (lhs.ToValue() >= rhs.ToValue());
        }

        public static bool operator <=(YearMonth lhs, YearMonth rhs)
        {
            return (lhs.ToValue() <= rhs.ToValue());
        }

        public static YearMonth operator +(YearMonth lhs, int add)
        {
            // Months are shifted to 0 to 11 before carrying. Month 11 plus 3 gives sum 13, so the
            // year goes up by 1 and the month becomes 13%12+1 = 2.
            var sum = add + lhs.Month - 1;
            return new YearMonth(lhs.Year + (sum / 12), sum % 12 + 1);
        }

        public override string ToString()
        {
            return Year + "年" + Month + "月";
        }

        public int ToValue()
        {
            // Month 1 of 185 gives 185*12+1 = 2221.
            return _year * 12 + _month;
        }
        #endregion Helper
    }
}

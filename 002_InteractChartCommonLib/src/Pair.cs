/*
 * Holds two untyped values as a bindable pair: setting First or Second raises PropertyChanged with
 * that property's name so bound views refresh, and the explicit IComparable implementation lets
 * sorts order pairs through ComparerHelper.PairComparison.
 */
using System;
using System.ComponentModel;

namespace InteractChartCommonLib
{
    public class Pair : INotifyPropertyChanged, IComparable
    {
        #region Constructors

        #endregion

        #region class methods/properties
        private object _first;
        public object First
        {
            get
            {
                return _first;
            }
            set
            {
                // The event fires on every set, even when the new value equals the old one.
                _first = value;
                OnPropertyChanged("First");
            }
        }

        private object _second;
        public object Second
        {
            get
            {
                return _second;
            }
            set
            {
                _second = value;
                OnPropertyChanged("Second");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propertyName)
        {
            // Copying the handler first means a subscriber removed on another thread between the
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler h = PropertyChanged;
            if (null != h)
                h(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #region sort settings
        /// <summary>
        /// Static, so one setting is shared by every Pair.
        /// </summary>
        private static PairSortMethod _sortOrder;
        public static PairSortMethod SortOrder
            {
            get { return Pair._sortOrder; }
            set { Pair._sortOrder = value; }
            }
        #endregion

        #region IComparable Members
        /// <summary>
        /// Explicit implementation, reachable only through an IComparable reference, such as the
        /// default comparer List&lt;Pair&gt;.Sort uses.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (obj is Pair)
            {
                Pair p = (Pair)obj;
                // First decides, by the same rules as Second; Second only breaks a tie, so pairs
                // sort by First, then by Second.
                int results = ComparerHelper.PairComparison(this.First, p.First);
                if (results == 0)
                    results = ComparerHelper.PairComparison(this.Second, p.Second);
                
                return results;
            }
            else
            {
                // A null argument also lands here, since null is not a Pair.
                throw new ArgumentException("Object is not a Pair.");
            }
        }

        #endregion
    }

}

namespace DotNet.Utilities
{
   /// <summary>
   /// Plain data holder with four integer values and an area string, each kept in a private backing
   /// field with no checks, so negative values pass through unchanged.
   /// </summary>
   public class seatlocksale
    {
        private int _seatlock;
        public int seatlock
        {
            get { return _seatlock; }
            set { _seatlock = value; }
        }

        private int _useatlock;
        public int useatlock
        {
            get { return _useatlock; }
            set { _useatlock = value; }
        }


        /// <summary>
        /// Starts at zero until set, like the other integer properties, and nothing ties it to the
        /// other values.
        /// </summary>
        private int _seatsale;
        public int seatsale
        {
            get { return _seatsale; }
            set { _seatsale = value; }
        }

        private int _useatsale;
        public int useatsale
        {
            get { return _useatsale; }
            set { _useatsale = value; }
        }

        /// <summary>
        /// Starts as null until assigned, and the setter stores any string, empty included.
        /// </summary>
        private string _area;
        public string area
        {
            get { return _area; }
            set { _area = value; }
        }
        
    }
}

/*
 * Holds one manikin's id, two description strings and an optional ZalrevelManikin object, plus
 * three callbacks passed to the constructor and kept in protected fields where derived classes can
 * reach them.
 */
using System;

namespace ManikinCommunication
{
    class Manikin
    {
        private const string THIS_CLASS_STR = "Manikin";

        protected const int MAX_MANIKIN_DATA_SIZE = 1000;
        private int id;
        private string manikinDescription;
        private string locationDescription;
        /// <summary>
        /// Stays null until a value is assigned through ManikinObj; the constructor does not set
        /// it.
        /// </summary>
        protected MANIKINCOM2Lib.ZalrevelManikin manikinObj = null;
        
        /// <summary>
        /// Each of these callbacks holds whatever the constructor received, null included.
        /// </summary>
        protected Action<ManikinEvents, object[]> UpdatedSamples = null;
        protected Action<int,string> UpdateTestCountDownTimer = null;
        protected Action<object, ManikinEvents, int> UpdateTheTestResult = null;
        
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string ManikinDescription
        {
            get { return manikinDescription; }
            set { manikinDescription = value; }
        }

        public string LocationDescription
        {
            get { return locationDescription; }
            set { locationDescription = value; }
        }

        public MANIKINCOM2Lib.ZalrevelManikin ManikinObj
        {
            get { return manikinObj; }
            set { manikinObj = value; }
        }

        public Manikin(int id, Action<ManikinEvents, object[]> newUpdatedSamples, Action<int, string> newUpdateTestCountDownTimer, Action<object, ManikinEvents, int> newUpdateTheTestResult)
        {
            this.id = id;
            UpdatedSamples = newUpdatedSamples;
            UpdateTestCountDownTimer = newUpdateTestCountDownTimer;
            UpdateTheTestResult = newUpdateTheTestResult;
        }

        public override string ToString()
        {
            // Argument 0 is Environment.NewLine, so the text is three lines, each ending in a
            // newline; ManikinDescription is printed under the ManikinType label, e.g. id 2 gives
            // a first line of "Id      =2".
            return string.Format("Id      ={1}{0}Location     ={2}{0}ManikinType  ={3}{0}", Environment.NewLine, Id, LocationDescription, ManikinDescription);
        }
    }
}

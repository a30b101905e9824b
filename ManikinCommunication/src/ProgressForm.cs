using System;
using System.Windows.Forms;
using MANIKINCOM2Lib;

namespace ManikinCommunication
{
    /// <summary>
    /// Display for the searching of manikins.
    /// </summary>
    public partial class ProgressForm : Form
    {
        /// <summary>
        /// The manikin factory.
        /// </summary>
        IManikinFactory manikinFactory;

        public IManikinFactory ManikinFactory
        {
            get { return manikinFactory; }
            set { manikinFactory = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgressForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Updates the progress bar.
        /// </summary>
        /// <param name="value">Number of manikins found.</param>
        /// <param name="max">The maximum number of manikins allowed.</param>
        public void TheProgress(int value, int max)
        {
            // Out-of-range calls are ignored rather than passed on, because ProgressBar throws
            // when Value falls outside Minimum..Maximum.
            if (max <= 0 || max > short.MaxValue) { return; }
            if (value < 0 || value > max) { return; }

            // Maximum is set before Value so that a value up to the new maximum is accepted in the
            // same call.
            if (max != progressBar1.Maximum)
            {
                progressBar1.Maximum = max;
            }
            if (value != progressBar1.Value)
            {
                progressBar1.Value = value;
            }
        }

        /// <summary>
        /// Updates the progressbar left side.
        /// </summary>
        private void progressBar1_Resize(object sender, EventArgs e)
        {
            int w;
            int l;

            // Centres the bar horizontally. For example, a 580 px client width and a 266 px
            // preferred width give Left = 290 - 133 = 157.
            w = ClientSize.Width / 2;
            l = progressBar1.PreferredSize.Width / 2;

            progressBar1.Left = w - l;
        }

        /// <summary>
        /// Updates the warning label left side.
        /// </summary>
        private void lblWarning_Resize(object sender, EventArgs e)
        {
            int w;
            int l;

            // Same centring as the bar, using the label's preferred text width.
            w = ClientSize.Width / 2;
            l = lblWarning.PreferredWidth / 2;

            lblWarning.Left = w - l;
        }

        /// <summary>
        /// Updates the information label left side.
        /// </summary>
        private void lblInfo_Resize(object sender, EventArgs e)
        {
            int w;
            int l;

            w = ClientSize.Width / 2;
            l = lblInfo.PreferredWidth / 2;

            lblInfo.Left = w - l;
        }

        /// <summary>
        /// Clicks on the cancel button.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (manikinFactory != null)
            {
                bool isCanceled = false;
                do
                {
                    // Keeps asking the factory to cancel for as long as it reports true, and stops
                    // at the first false.
                    isCanceled = manikinFactory.CancelInitialisation();
                }while(isCanceled);
            }
        }

        /// <summary>
        /// Loads the progress form.
        /// </summary>
        private void ProgressForm_Load(object sender, EventArgs e)
        {
            // Puts keyboard focus on Cancel, which is also the form's Accept and Cancel button.
            btnCancel.Focus();
        }
    }
}

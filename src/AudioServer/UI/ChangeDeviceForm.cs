using System;
using System.Globalization;
using System.Windows.Forms;

namespace Com.VelneLia.AudioServer.UI
{
    /// <summary>
    /// Defines a modal message dialog used to ask confirmation about reassigning
    /// the ID for a given device.
    /// </summary>
    /// 
    internal partial class ChangeDeviceForm : Form
    {
        #region Constructors and Destructor

        /// <summary>
        /// Constructs an instance of the <see cref="ChangeDeviceForm"/> class
        /// using the specified identifier.
        /// </summary>
        /// 
        /// <param name="deviceId">
        /// Defines the identifier of the device for which the change device ID
        /// dialog is to query the user.
        /// </param>
        /// 
        public ChangeDeviceForm(string deviceId) : base()
        {
            this.InitializeComponent();

            // Populate the title text and value picker using the specified device
            // identifier. For resource localization reasons this must be done
            // after the title and value picker controls are initialized.
            this.titleLabel.Text = string.Format(CultureInfo.CurrentCulture,
                this.titleLabel.Tag.ToString(), deviceId);

            // A device ID that is not a plain integer throws here, as does one outside the
            // picker's minimum and maximum.
            this.valueUpDown.Value = decimal.Parse(deviceId,
                NumberStyles.Integer,
                CultureInfo.InvariantCulture);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the new device ID the user is asking to replace the specified
        /// one with.
        /// </summary>
        /// 
        /// <value>
        /// The new device ID the user is asking to replace the specified
        /// one with.
        /// </value>
        /// 
        public string NewDeviceId
        {
            get
            {
                // Formatted with the invariant culture, like the parse in the constructor, so an
                // unchanged ID such as "12" comes back as "12".
                return this.valueUpDown.Value.ToString(
                    CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes an action in response to the accept button being clicked.
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object on which the event occurs.
        /// </param>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        private void AcceptButton_Click(object sender, EventArgs e)
        {
            // The caller reads NewDeviceId only when ShowDialog returns OK.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Executes an action in response to the decline button being clicked.
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object on which the event occurs.
        /// </param>
        /// 
        /// <param name="e">
        /// Event data.
        /// </param>
        /// 
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Cancel tells the caller to keep the existing device ID and ignore the picker value.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion

    }
}

/*
 * Shows a modal prompt and returns the entered string, or null when it is cancelled or times out.
 * Show chooses the input control: a plain text box, masked with '*' for passwords, or a combo box
 * filled from a preference string stored under key. On OK, the combo entry is moved to the front
 * of that list and the whole list is saved back under the same key. The dialog grows taller when
 * the message needs more than the caption's 40 pixels. A 90-second timer cancels the dialog if no
 * one answers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using eb;
using bd.ed;
using jk;

namespace App.HubConnect {
    public class PasswordDialog : System.Windows.Forms.Form {
        private ActionButton cancelButton;
        private ActionButton okButton;
        private Label captionLabel;
        private eb.AddressTextBox inputTextBox;
        private bd.ed.ComboBoxBase historyComboBox;
        private System.Windows.Forms.Timer timeoutTimer;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// A null history keeps the plain text box; any non-null value, even "", swaps in a combo
        /// box with the text box's size, location and anchor. The text box remains a field but is
        /// taken off the form.
        /// </summary>
        private PasswordDialog(string history) {
            InitializeComponent();

            timeoutTimer = new Timer();
            timeoutTimer.Interval = 90000;
            timeoutTimer.Enabled = true;
            timeoutTimer.Tick += new EventHandler(OnTimeout);

            if(history != null) {
                historyComboBox = new ComboBoxBase(false);
                historyComboBox.Size = inputTextBox.Size;
                historyComboBox.Location = inputTextBox.Location;
                historyComboBox.Anchor = inputTextBox.Anchor;
                ((IBorderable)historyComboBox).BorderColor = SystemColors.ControlDark;
                historyComboBox.KeyUp += new KeyEventHandler(OnInputKeyUp);

                // Blank entries from the stored string are stripped so they never show as choices,
                // including an empty answer saved by an earlier OK.
                AssertHelper.FillFromString(historyComboBox.Items, history);
                
                // Remove empty values
                while(historyComboBox.Items.Contains("")) {
                    historyComboBox.Items.Remove("");
                }
                
                historyComboBox.Show();
                this.Controls.Remove(inputTextBox);
                this.Controls.Add(historyComboBox);
            }
        }

        private void OnTimeout(object sender, EventArgs e)
        {
			// The timer is unhooked and disposed so it fires only once; setting DialogResult on
			// the modal form ends ShowDialog, and Show then returns null as for Cancel.
			timeoutTimer.Enabled = false;
			timeoutTimer.Tick -= new EventHandler(OnTimeout);
			timeoutTimer.Dispose();
			this.DialogResult = DialogResult.Cancel;
        }

        public static string ShowWithHistory(string title, string message, string key, bool isPassword) {
            return Show(title, message, key, isPassword, true);
        }

        public static string Show(string title, string message, string key, bool isPassword, bool useHistory) {
            string history = null;
            // A combo box cannot mask its text: a password is asked in the masked text box,
            // starting empty, and kept in no history.
            if(isPassword && useHistory) {
                useHistory = false;
                key = "";
            }
            if(useHistory) {
                // A missing preference gives "", which is still non-null, so the combo box appears
                // even with no saved entries.
                history = AppSettings.GetPreferences().GetString(key, "");
            }

            PasswordDialog dialog = new PasswordDialog(history);

            if(isPassword) {
                ((TextBox)dialog.inputTextBox).PasswordChar = '*';
            }

            dialog.captionLabel.Text = message;

            SizeF size;
            using (Graphics graphics = Graphics.FromHwnd(dialog.captionLabel.Handle))
                size = graphics.MeasureString(dialog.captionLabel.Text, dialog.captionLabel.Font, dialog.captionLabel.Width);
            // The label is 40 pixels high, so only the extra height is added: a measured 70 grows
            // the form by 30, while a measured 25 gives Max(0, -15) = 0 and no change.
            dialog.Height += Math.Max(0, (int) size.Height - 40);
            if (!useHistory)
            {
                // Without history, key is the initial text rather than a preference name.
                dialog.inputTextBox.Text = key;
            }
            dialog.Text = title;
            dialog.CenterToScreen();
            DialogResult result = dialog.ShowDialog();
            string ret = null;
            // Any result but Cancel counts as acceptance, whether it came from the OK button or
            // from Enter.
            if(result != DialogResult.Cancel) {

                if(useHistory) {
                    ret = dialog.historyComboBox.Text;
                    // Moves the entry to the front without duplicating it: stored "a","b" with "b"
                    // chosen is saved as "b","a".
                    if(dialog.historyComboBox.Items.Contains(ret)) {
                        dialog.historyComboBox.Items.Remove(ret);
                    }
                    dialog.historyComboBox.Items.Insert(0, ret);

                    string str = AssertHelper.JoinToString(dialog.historyComboBox.Items);
                        
                    AppSettings.GetPreferences().SetString(key, str);
                }else{
                    ret = dialog.inputTextBox.Text;
                }
            }
            dialog.timeoutTimer.Dispose();
            dialog.Dispose();
            return ret;
        }

        /// <summary>
        /// Same as ShowWithHistory except that history is off, so key only fills the text box.
        /// </summary>
        public static string Show(string title, string message, string key, bool isPassword) {
            return Show(title, message, key, isPassword, false);
        }

   

        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if( components != null ) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.inputTextBox = new eb.AddressTextBox();
            this.cancelButton = new bd.ed.ActionButton();
            this.okButton = new bd.ed.ActionButton();
            this.captionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txtInput
            // 
            this.inputTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.inputTextBox.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.inputTextBox.Location = new System.Drawing.Point(8, 56);
            this.inputTextBox.Name = "txtInput";
            this.inputTextBox.Size = new System.Drawing.Size(408, 20);
            this.inputTextBox.TabIndex = 0;
            this.inputTextBox.Text = "nmTextBox1";
            this.inputTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnInputKeyUp);
            // 
            // cmdCancel
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.DrawBorder = true;
            this.cancelButton.Location = new System.Drawing.Point(248, 88);
            this.cancelButton.Name = "cmdCancel";
            this.cancelButton.Size = new System.Drawing.Size(80, 24);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            // 
            // cmdOk
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DrawBorder = true;
            this.okButton.Location = new System.Drawing.Point(336, 88);
            this.okButton.Name = "cmdOk";
            this.okButton.Size = new System.Drawing.Size(80, 24);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OnOkClick);
            // 
            // lblCaption
            // 
            this.captionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.captionLabel.Location = new System.Drawing.Point(8, 8);
            this.captionLabel.Name = "lblCaption";
            this.captionLabel.Size = new System.Drawing.Size(408, 40);
            this.captionLabel.TabIndex = 4;
            this.captionLabel.Text = "They Put Their Message Here";
            // 
            // InputBoxForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(424, 126);
            this.ControlBox = false;
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                   this.captionLabel,
                                                                   this.cancelButton,
                                                                   this.inputTextBox,
                                                                   this.okButton});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBoxForm";
            this.ShowInTaskbar = false;
            this.Text = "Input";
            this.ResumeLayout(false);

        }


        private void OnOkClick(object sender, EventArgs e) {
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// This handler is attached to both the text box and the combo box, so Enter accepts the
        /// dialog in either one.
        /// </summary>
        private void OnInputKeyUp(object sender, KeyEventArgs e) {
            if(e.KeyCode == System.Windows.Forms.Keys.Enter) {
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}

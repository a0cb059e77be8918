/*
 * A dialog for editing the download port, the search port and the internet IP address preferences.
 * On Load it fills three combo boxes from stored history lists and current values taken from
 * AppSettings.GetPreferences(). OK writes the values and the extended history lists back to that
 * store, then closes; Cancel only closes. The text "Default" stands for a stored port of 0. A
 * static shared instance is created on first access and cleared when the form closes.
 */
namespace App.HubConnect
{
    using bd.ed;
    using eb;
    using jk;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    public class ConnectionPreferencesForm : Form
    {
        private Label label1;
        private Label label2;
        private Label ipAddressLabel;
        private Label natHintLabel;
        private Label udpHintLabel;
        private Label tcpHintLabel;
        private ComboBoxBase downloadPortCombo;
        private ComboBoxBase searchPortCombo;
        private ComboBoxBase ipCombo;
        private ActionButton okButton;
        private ActionButton cancelButton;
        private Container components = null;
        /// <summary>
        /// The single form handed out by Shared; Form_Closed sets it back to null.
        /// </summary>
        private static ConnectionPreferencesForm sharedInstance = null;

        public ConnectionPreferencesForm()
        {
            this.InitializeComponent();
            // The three combo boxes are built here, after InitializeComponent, rather than in the
            // designer code. They sit at x=152 (0x98), just past the labels, which start at x=32
            // and are 112 wide. Their y values of 12, 92 and 180 line up with the label rows at
            // 16, 96 and 184.
            this.downloadPortCombo = new ComboBoxBase(false);
            this.searchPortCombo = new ComboBoxBase(false);
            this.ipCombo = new ComboBoxBase(false);
            this.downloadPortCombo.Size = new Size(200, 0x15);
            this.searchPortCombo.Size = new Size(200, 0x15);
            this.ipCombo.Size = new Size(200, 0x15);
            this.downloadPortCombo.Location = new Point(0x98, 12);
            this.searchPortCombo.Location = new Point(0x98, 0x5c);
            this.ipCombo.Location = new Point(0x98, 180);
            this.downloadPortCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.searchPortCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.ipCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            base.Controls.Add(this.downloadPortCombo);
            base.Controls.Add(this.searchPortCombo);
            base.Controls.Add(this.ipCombo);
            // Chained assignment puts "Default" into all three boxes until Form_Load replaces the
            // text with stored values.
            string str = this.ipCombo.Text = "Default";
            str = this.searchPortCombo.Text = str;
            this.downloadPortCombo.Text = str;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ResourceManager manager = new ResourceManager(typeof(ConnectionPreferencesForm));
            this.label1 = new Label();
            this.label2 = new Label();
            this.ipAddressLabel = new Label();
            this.natHintLabel = new Label();
            this.udpHintLabel = new Label();
            this.tcpHintLabel = new Label();
            this.okButton = new ActionButton();
            this.cancelButton = new ActionButton();
            base.SuspendLayout();
            this.label1.Location = new Point(0x20, 0x10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x70, 0x10);
            this.label1.TabIndex = 0;
            this.label1.Text = "Download Port:";
            this.label2.Location = new Point(0x20, 0x60);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x70, 0x10);
            this.label2.TabIndex = 0;
            this.label2.Text = "Search Port:";
            this.ipAddressLabel.Location = new Point(0x20, 0xb8);
            this.ipAddressLabel.Name = "label3";
            this.ipAddressLabel.Size = new Size(0x70, 0x10);
            this.ipAddressLabel.TabIndex = 0;
            this.ipAddressLabel.Text = "Internet IP Address:";
            this.natHintLabel.Location = new Point(0x40, 0xd0);
            this.natHintLabel.Name = "label4";
            this.natHintLabel.Size = new Size(0x150, 40);
            this.natHintLabel.TabIndex = 1;
            this.natHintLabel.Text = "If your computer is using a router that performs network address translation (NAT) enter your router's WAN IP address here.";
            this.udpHintLabel.Location = new Point(0x40, 0x80);
            this.udpHintLabel.Name = "label5";
            this.udpHintLabel.Size = new Size(0x150, 40);
            this.udpHintLabel.TabIndex = 1;
            this.udpHintLabel.Text = "If you chose a UDP port for Direct Connect in your router or firewall software, enter that number here.";
            this.tcpHintLabel.Location = new Point(0x40, 40);
            this.tcpHintLabel.Name = "label6";
            this.tcpHintLabel.Size = new Size(0x150, 40);
            this.tcpHintLabel.TabIndex = 1;
            this.tcpHintLabel.Text = "If you chose a TCP port for Direct Connect in your router or firewall software, enter that number here.";
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DrawBorder = true;
            this.okButton.Location = new Point(320, 0x108);
            this.okButton.Name = "cmdOk";
            this.okButton.Size = new Size(80, 0x18);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.OkButton_Click);
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DrawBorder = true;
            this.cancelButton.Location = new Point(0xe8, 0x108);
            this.cancelButton.Name = "cmdCancel";
            this.cancelButton.Size = new Size(80, 0x18);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
            this.AutoScaleBaseSize = new Size(5, 13);
            base.ClientSize = new Size(0x1a0, 0x12e);
            base.Controls.AddRange(new Control[] { this.okButton, this.cancelButton, this.natHintLabel, this.label1, this.label2, this.ipAddressLabel, this.udpHintLabel, this.tcpHintLabel });
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.MaximumSize = new Size(0x1a8, 0x150);
            base.MinimumSize = new Size(0x1a8, 0x150);
            base.Name = "ConnectionPreferencesForm";
            this.Text = "Connection Preferences";
            base.Load += new EventHandler(this.Form_Load);
            base.Closed += new EventHandler(this.Form_Closed);
            base.ResumeLayout(false);
        }

        private bool SavePreferences(PreferenceStore prefs)
        {
            // "Default" is saved as 0, and LoadPreferences turns a 0 back into "Default". Any
            // other text goes through AssertHelper.ToInt16.
            if (this.downloadPortCombo.Text.Equals("Default"))
            {
                prefs.SetInt("DownloadPort", 0);
            }
            else
            {
                prefs.SetInt("DownloadPort", AssertHelper.ToInt16(this.downloadPortCombo.Text, 0));
            }
            if (this.searchPortCombo.Text.Equals("Default"))
            {
                prefs.SetInt("SearchPort", 0);
            }
            else
            {
                prefs.SetInt("SearchPort", AssertHelper.ToInt16(this.searchPortCombo.Text, 0));
            }
            // The IP text is stored as typed, including the literal "Default".
            prefs.SetString("DownloadIP", this.ipCombo.Text);
            // Each box's current text is added to its list only if it is not already there. This
            // keeps duplicates out while remembering newly typed entries.
            if (!this.downloadPortCombo.Items.Contains(this.downloadPortCombo.Text))
            {
                this.downloadPortCombo.Items.Add(this.downloadPortCombo.Text);
            }
            if (!this.searchPortCombo.Items.Contains(this.searchPortCombo.Text))
            {
                this.searchPortCombo.Items.Add(this.searchPortCombo.Text);
            }
            if (!this.ipCombo.Items.Contains(this.ipCombo.Text))
            {
                this.ipCombo.Items.Add(this.ipCombo.Text);
            }
            // The history lists are written only after the current values were added above, so the
            // new entries are included.
            prefs.SetString("GUIDownloadPortList", AssertHelper.JoinToString(this.downloadPortCombo.Items));
            prefs.SetString("GUISearchPortList", AssertHelper.JoinToString(this.searchPortCombo.Items));
            prefs.SetString("GUIIPList", AssertHelper.JoinToString(this.ipCombo.Items));
            // The method always returns true, so OK always closes the form.
            return true;
        }

        private void LoadPreferences(PreferenceStore prefs)
        {
            AssertHelper.FillFromString(this.downloadPortCombo.Items, prefs.GetString("GUIDownloadPortList", "Default\n"));
            AssertHelper.FillFromString(this.searchPortCombo.Items, prefs.GetString("GUISearchPortList", "Default\n"));
            AssertHelper.FillFromString(this.ipCombo.Items, prefs.GetString("GUIIPList", "Default\n"));
            // This puts "Default" back into each list even when the stored history string lacks
            // it.
            if (!this.downloadPortCombo.Items.Contains("Default"))
            {
                this.downloadPortCombo.Items.Add("Default");
            }
            if (!this.searchPortCombo.Items.Contains("Default"))
            {
                this.searchPortCombo.Items.Add("Default");
            }
            if (!this.ipCombo.Items.Contains("Default"))
            {
                this.ipCombo.Items.Add("Default");
            }
            // A stored port of 0 means no explicit port. The branches below show it as "Default"
            // instead of the number.
            int num = prefs.GetInt("DownloadPort", 0, 0x7d00, 0);
            int num2 = prefs.GetInt("SearchPort", 0, 0x7d00, 0);
            this.ipCombo.Text = prefs.GetString("DownloadIP", "Default");
            if (num == 0)
            {
                this.downloadPortCombo.Text = "Default";
            }
            else
            {
                this.downloadPortCombo.Text = "" + num;
            }
            if (num2 == 0)
            {
                this.searchPortCombo.Text = "Default";
            }
            else
            {
                this.searchPortCombo.Text = "" + num2;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Saving uses the same store that Form_Load read from.
            if (this.SavePreferences(AppSettings.GetPreferences()))
            {
                base.Close();
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void Form_Load(object sender, EventArgs e)
        {
            this.LoadPreferences(AppSettings.GetPreferences());
        }

        public static ConnectionPreferencesForm Shared
        {
            get
            {
                // The form is created on first access and reused until it closes.
                return sharedInstance ?? (sharedInstance = new ConnectionPreferencesForm());
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Clearing the reference makes the next Shared access build a new form instead of
            // returning the closed one.
            sharedInstance = null;
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.Hubs.Lists {
    /// <summary>
    /// Modal window editing a stored hub's name, address, description and user count. It ends
    /// with DialogResult OK or Cancel; write copies the edited values into a hub.
    /// </summary>
    public class HubInfoEditor : Form {
        private TableLayoutPanel fieldsPanel;
        private TextBox nameTextBox;
        private TextBox addressTextBox;
        private TextBox descriptionTextBox;
        private NumericUpDown usersUpDown;
        private Button okButton;
        private Button cancelButton;

        public HubInfoEditor(StoredHub hub) {
            InitializeComponent();
            nameTextBox.Text = hub.Name;
            addressTextBox.Text = hub.Address;
            descriptionTextBox.Text = hub.Description;
            usersUpDown.Value = Math.Max(0, hub.Users);
            UpdateOkButton();
        }

        /// <summary>
        /// Copies the edited values into hub.
        /// </summary>
        public void write(StoredHub hub) {
            hub.Name = nameTextBox.Text.Trim();
            hub.Address = addressTextBox.Text.Trim();
            hub.Description = descriptionTextBox.Text;
            hub.Users = (int)usersUpDown.Value;
        }

        /// <summary>
        /// A hub needs an address.
        /// </summary>
        private void UpdateOkButton() {
            okButton.Enabled = addressTextBox.Text.Trim().Length > 0;
        }

        private void OnAddressChanged(object sender, EventArgs e) {
            UpdateOkButton();
        }

        private void AddField(string caption, Control field) {
            Label label = new Label();
            label.Text = caption;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            field.Dock = DockStyle.Fill;
            fieldsPanel.Controls.Add(label);
            fieldsPanel.Controls.Add(field);
        }

        private void InitializeComponent() {
            SuspendLayout();
            fieldsPanel = new TableLayoutPanel();
            nameTextBox = new TextBox();
            addressTextBox = new TextBox();
            descriptionTextBox = new TextBox();
            usersUpDown = new NumericUpDown();
            okButton = new Button();
            cancelButton = new Button();

            fieldsPanel.ColumnCount = 2;
            fieldsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
            fieldsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            fieldsPanel.Location = new Point(8, 8);
            fieldsPanel.Size = new Size(324, 116);
            fieldsPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            usersUpDown.Maximum = Int32.MaxValue;
            addressTextBox.TextChanged += new EventHandler(OnAddressChanged);

            AddField("Name:", nameTextBox);
            AddField("Address:", addressTextBox);
            AddField("Description:", descriptionTextBox);
            AddField("Users:", usersUpDown);

            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(176, 132);
            okButton.Size = new Size(76, 23);
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(256, 132);
            cancelButton.Size = new Size(76, 23);
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Controls.Add(fieldsPanel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(340, 164);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "HubInfoEditor";
            Text = "Hub Properties";
            ResumeLayout(false);
        }
    }
}

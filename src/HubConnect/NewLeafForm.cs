/*
 * Builds a dialog that either creates a new operator command or edits an existing one from five
 * fields. The parameterless constructor starts with blank fields and Main Chat selected. The other
 * constructor copies an existing command into the boxes and keeps a reference to it. OK is enabled
 * only while the trimmed name has text; clicking it creates the command or overwrites its fields,
 * raises Ok and closes the form. Cancel closes without touching the command, so a new one's
 * Command stays null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using App.Hubs;

namespace App.HubConnect {
    /// <summary>
    /// Window that makes a new operator command or edits one: its name, the command text (where
    /// "&lt;selected&gt;" stands for the selected user), the user it goes to, whether it is sent to
    /// main chat or as a private message, and its icon. OK raises Ok; Command is the command
    /// made or edited.
    /// </summary>
    public class NewLeafForm : Form {
        /// <summary>
        /// OnOkClicked stores the selected string as the message type, and the edit constructor
        /// shows PrivateMessage only for an exact match, so any other stored type appears as Main
        /// Chat.
        /// </summary>
        private const string MainChat = "Main Chat";
        private const string PrivateMessage = "Private Message";

        private TextBox nameTextBox;
        private TextBox commandTextBox;
        private TextBox targetTextBox;
        private ComboBox typeComboBox;
        private TextBox iconTextBox;
        private Button browseButton;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// The command being edited; null until OK when a new one is made.
        /// </summary>
        private OpMenuItem command;

        public event EventHandler Ok;

        /// <summary>
        /// Makes a new command.
        /// </summary>
        public NewLeafForm() {
            InitializeComponent();
            Text = "New Operator Command";
            typeComboBox.SelectedItem = MainChat;
            // No text is set here, so TextChanged never fires, and without this call OK would
            // start enabled with an empty name.
            UpdateOkButton();
        }

        /// <summary>
        /// Edits command in place.
        /// </summary>
        public NewLeafForm(OpMenuItem command) {
            InitializeComponent();
            this.command = command;
            Text = "Edit Operator Command";
            nameTextBox.Text = command.Name;
            commandTextBox.Text = command.Command;
            targetTextBox.Text = command.TargetUser;
            iconTextBox.Text = command.IconPath;
            typeComboBox.SelectedItem = PrivateMessage.Equals(command.MessageType) ? PrivateMessage : MainChat;
            UpdateOkButton();
        }

        public OpMenuItem Command {
            get { return command; }
        }

        private void UpdateOkButton() {
            // Trimming keeps OK disabled for a name made only of spaces.
            okButton.Enabled = nameTextBox.Text.Trim().Length > 0;
        }

        private void OnNameChanged(object sender, EventArgs e) {
            UpdateOkButton();
        }

        private void OnBrowseClicked(object sender, EventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Images (*.bmp;*.gif;*.ico;*.png;*.jpg)|*.bmp;*.gif;*.ico;*.png;*.jpg|All Files (*.*)|*.*";
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                iconTextBox.Text = dialog.FileName;
            }
            dialog.Dispose();
        }

        private void OnOkClicked(object sender, EventArgs e) {
            string type = (string)typeComboBox.SelectedItem;
            if (command == null) {
                // Only the name is trimmed; the other fields are stored exactly as typed.
                command = new OpMenuItem(nameTextBox.Text.Trim(), iconTextBox.Text, commandTextBox.Text, targetTextBox.Text, type);
            } else {
                command.IconPath = iconTextBox.Text;
                command.Command = commandTextBox.Text;
                command.TargetUser = targetTextBox.Text;
                command.MessageType = type;
                command.Name = nameTextBox.Text.Trim();
            }
            // Ok is raised before Close, so handlers can read Command while the form is still
            // open.
            if (Ok != null) {
                Ok(this, EventArgs.Empty);
            }
            Close();
        }

        private void OnCancelClicked(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Each label sits at x 8, 3 pixels below its field's top, and each field starts at x 100,
        /// 232 wide, anchored to stretch with the form.
        /// </summary>
        private void AddRow(string text, Control field, int top) {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(8, top + 3);
            label.Size = new Size(88, 16);
            field.Location = new Point(100, top);
            field.Width = 232;
            field.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(label);
            Controls.Add(field);
        }

        /// <summary>
        /// The icon row is narrowed to 152 after AddRow so it ends at 252, just left of the Browse
        /// button at x 256.
        /// </summary>
        private void InitializeComponent() {
            SuspendLayout();
            nameTextBox = new TextBox();
            commandTextBox = new TextBox();
            targetTextBox = new TextBox();
            typeComboBox = new ComboBox();
            iconTextBox = new TextBox();
            browseButton = new Button();
            okButton = new Button();
            cancelButton = new Button();

            typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            typeComboBox.Items.AddRange(new object[] { MainChat, PrivateMessage });

            AddRow("Name:", nameTextBox, 12);
            AddRow("Command:", commandTextBox, 40);
            AddRow("Target user:", targetTextBox, 68);
            AddRow("Send as:", typeComboBox, 96);
            AddRow("Icon:", iconTextBox, 124);
            iconTextBox.Width = 152;

            browseButton.Text = "Browse...";
            browseButton.Location = new Point(256, 123);
            browseButton.Size = new Size(76, 23);
            browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            browseButton.Click += new EventHandler(OnBrowseClicked);

            okButton.Text = "OK";
            okButton.Location = new Point(176, 160);
            okButton.Size = new Size(76, 23);
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Click += new EventHandler(OnOkClicked);

            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(256, 160);
            cancelButton.Size = new Size(76, 23);
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.Click += new EventHandler(OnCancelClicked);

            nameTextBox.TextChanged += new EventHandler(OnNameChanged);

            Controls.Add(browseButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(340, 192);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Name = "NewLeafForm";
            ResumeLayout(false);
        }
    }
}

/*
 * Keeps one notes window whose multiline text box holds the contents of Notes.txt under
 * AssertHelper.DataPath. The text is read when the form loads, and it is written back each time
 * the form loses activation and again when it closes. Display shares a single static instance: the
 * first call creates the form and makes it owned by the main form, and every call shows and
 * focuses it. OnClosed clears that reference. Window bounds are restored in the constructor and
 * saved on each deactivation.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using eb;
using jk;
using App.Hubs;

namespace App.HubConnect {
    public class NotesForm : System.Windows.Forms.Form {
        private System.Windows.Forms.TextBox notesTextBox;

        private System.ComponentModel.Container components = null;

        public NotesForm() {
            InitializeComponent();
            DirectConnectApp.Shared.RestoreWindowBounds(this);
            AppContext.Shared.RegisterForm(this);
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NotesForm));
            this.notesTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtNotes
            // 
            this.notesTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.notesTextBox.Multiline = true;
            this.notesTextBox.Name = "txtNotes";
            this.notesTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.notesTextBox.Size = new System.Drawing.Size(292, 269);
            this.notesTextBox.TabIndex = 0;
            this.notesTextBox.Text = "";
            // 
            // NotepadForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 269);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                   this.notesTextBox});
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "NotepadForm";
            this.ShowInTaskbar = false;
            this.Text = "NotepadForm Applet";
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.ResumeLayout(false);

        }


        protected override void OnDeactivate(EventArgs e) {
            // Saving on every deactivation keeps the file current while the window is still open,
            // not only when it closes.
            SaveNotes();
            base.OnDeactivate (e);
            DirectConnectApp.Shared.SaveWindowBounds(this);
        }

        protected override void OnClosed(EventArgs e) {
            SaveNotes();
            // A closed modeless form is disposed, so the reference is dropped and the next Display
            // call builds a fresh form instead of showing the closed one.
            instance = null;
            base.OnClosed (e);
        }

        private void OnFormLoad(object sender, EventArgs e) {
            notesTextBox.Text = CoreHelpers.FileSizeHelper.ReadAllText(AssertHelper.DataPath + "Notes.txt");
            // Puts the caret at the very start with nothing selected before the box takes focus.
            notesTextBox.SelectionStart = 0;
            notesTextBox.SelectionLength = 0;
            notesTextBox.Focus();
        }

        private void SaveNotes() {
            CoreHelpers.FileSizeHelper.WriteFile(AssertHelper.DataPath + "Notes.txt",notesTextBox.Text);
        }

        private static NotesForm instance = null;
        public static void Display() {
            // Only the first call, or the first after a close, creates the form and sets its
            // owner; later calls just bring the same window forward.
            if(instance == null) {
                instance = new NotesForm();
                AppContext.Shared.MainForm.AddOwnedForm(instance);
            }

            instance.Show();
            instance.Focus();
        }
    }
}

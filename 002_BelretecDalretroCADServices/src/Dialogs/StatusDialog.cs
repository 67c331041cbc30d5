/*
 * Shows a progress window that collects status text from a running task while the user watches.
 * The caller creates the dialog, appends text with AddStatusText or rewrites the tail with
 * ReplaceLastOccurenceOfText, and uses EnableControls to switch between running and finished
 * states. When the form is first shown it resizes to the size held in _size. The Copy button puts
 * the whole log on the clipboard.
 */
namespace Belretec.Dalretro.CADServices.Dialogs
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class StatusDialog : Form
    {
        /// <summary>
        /// Size applied in StatusDialog_Shown; the two-argument constructor stores the designer
        /// size here, so that resize changes nothing.
        /// </summary>
        private Size _size;

        public StatusDialog(string title, string pleaseWaitMessage)
        {
            this.InitializeComponent();
            this.Text = title;
            this.lblPleaseWaitMessage.Text = pleaseWaitMessage;
            _size = this.Size;
        }

        // new method that allows the dialog size to be specified in the constructor
        public StatusDialog(string title, string pleaseWaitMessage, Size size)
        {
            this.InitializeComponent();
            this.Text = title;
            this.lblPleaseWaitMessage.Text = pleaseWaitMessage;
            // Only stored here; it is assigned to the form when the Shown event fires.
            this._size = size;
        }

        private void StatusDialog_Load(object sender, EventArgs e)
        {
            this.Enabled = true;
        }

        private void StatusDialog_Shown(object sender, EventArgs e)
        {
            this.Size = _size;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Passing true disables Copy and Close and shows the Esc hint; passing false reverses all
        /// three.
        /// </summary>
        public void EnableControls(bool taskIsRunning)
        {
            this.btnCopy.Enabled = !taskIsRunning;
            this.btnClose.Enabled = !taskIsRunning;
            this.lblEscapeToCancel.Visible = taskIsRunning;
        }

        public void AddStatusText(string text)
        {
            // AppendText adds no line break, so callers must include their own separators.
            this.tbTaskList.AppendText(text);
            this.tbTaskList.ScrollToCaret();
        }

        /// <summary>
        /// Everything from the last match of oldText to the end is replaced, not just the match
        /// itself. For example, with text "Step1 running\nStep2" and oldText "running", the result
        /// is "Step1 " + newText, and "\nStep2" is lost. If oldText is not found, nothing changes.
        /// </summary>
        public void ReplaceLastOccurenceOfText(string oldText, string newText)
        {
            int tbTextIndex = this.tbTaskList.Text.LastIndexOf(oldText);
            if (tbTextIndex < 0) { return; }
            string newTbText = this.tbTaskList.Text.Substring(0, tbTextIndex);
            this.tbTaskList.Text = newTbText + newText;
            this.Update();
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            try
            {
                // Empty or whitespace-only output is not copied and no message appears.
                if (this.tbTaskList != null && !string.IsNullOrWhiteSpace(this.tbTaskList.Text))
                {
                    Clipboard.SetDataObject(tbTaskList.Text);
                    MessageBox.Show("Output has been copied to clipboard.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to copy text to the clipboard. Exception: " + ex.ToString());
            }
        }
    }
}

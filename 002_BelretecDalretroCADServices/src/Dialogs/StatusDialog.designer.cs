namespace Belretec.Dalretro.CADServices.Dialogs
{
    partial class StatusDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPleaseWaitMessage = new System.Windows.Forms.Label();
            this.tbTaskList = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCopy = new System.Windows.Forms.Button();
            this.lblEscapeToCancel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblPleaseWaitMessage
            // 
            this.lblPleaseWaitMessage.AutoSize = true;
            this.lblPleaseWaitMessage.Location = new System.Drawing.Point(13, 13);
            this.lblPleaseWaitMessage.Name = "lblPleaseWaitMessage";
            this.lblPleaseWaitMessage.Size = new System.Drawing.Size(143, 13);
            this.lblPleaseWaitMessage.TabIndex = 0;
            this.lblPleaseWaitMessage.Text = "Running tasks, please wait...";
            // 
            // tbTaskList
            // 
            this.tbTaskList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbTaskList.BackColor = System.Drawing.SystemColors.Window;
            this.tbTaskList.Location = new System.Drawing.Point(16, 30);
            this.tbTaskList.Multiline = true;
            this.tbTaskList.Name = "tbTaskList";
            this.tbTaskList.ReadOnly = true;
            this.tbTaskList.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbTaskList.Size = new System.Drawing.Size(556, 290);
            this.tbTaskList.TabIndex = 1;
            this.tbTaskList.WordWrap = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(492, 327);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnCopy.Location = new System.Drawing.Point(16, 327);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(80, 23);
            this.btnCopy.TabIndex = 3;
            this.btnCopy.Text = "Copy";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // lblEscapeToCancel
            // 
            this.lblEscapeToCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lblEscapeToCancel.AutoSize = true;
            this.lblEscapeToCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEscapeToCancel.ForeColor = System.Drawing.Color.Red;
            this.lblEscapeToCancel.Location = new System.Drawing.Point(214, 328);
            this.lblEscapeToCancel.Name = "lblEscapeToCancel";
            this.lblEscapeToCancel.Size = new System.Drawing.Size(141, 18);
            this.lblEscapeToCancel.TabIndex = 4;
            this.lblEscapeToCancel.Text = "Press Esc to cancel";
            // 
            // StatusDialog
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.lblEscapeToCancel);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.tbTaskList);
            this.Controls.Add(this.lblPleaseWaitMessage);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StatusDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Running Tasks";
            this.Load += new System.EventHandler(this.StatusDialog_Load);
            this.Shown += new System.EventHandler(this.StatusDialog_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblPleaseWaitMessage;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.TextBox tbTaskList;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.Label lblEscapeToCancel;
    }
}

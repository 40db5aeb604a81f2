using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Torlalor.UpdateManager.Localization;

namespace Torlalor.UpdateManager.UpdateProcess
{
   /// <summary>
   /// Modal dialog shown while a product whose update is to be installed is running. It asks the
   /// user to close the product; the installation goes on when the product has been closed, and the
   /// view then closes the dialog with <see cref="CloseDialog"/>. Cancel stops the update process.
   /// </summary>
   public class ProductRunningForm : Form
   {
      private PictureBox _iconBox;
      private Label _messageLabel;
      private Label _hintLabel;
      private Button _cancelButton;

      // Set when CloseDialog is called before the dialog is shown: it closes as soon as it shows.
      private bool _closePending;
      // Set when the dialog is closed by CloseDialog (no cancel) or once the cancel event was raised.
      private bool _closeHandled;

      /// <summary>
      /// Raised with Cancel = true when the user cancels the update process from this dialog.
      /// </summary>
      public event EventHandler<CancelEventArgs> UpdateProcessCancelledFromProductRunningForm;

      /// <summary>
      /// Creates the dialog for the given running product.
      /// </summary>
      /// <param name="productName">The name of the product the user has to close.</param>
      public ProductRunningForm(string productName)
      {
         InitializeComponent();
         this.Text = Strings.ProductRunningTitle;
         _messageLabel.Text = string.Format(CultureInfo.CurrentCulture, Strings.ProductRunningMessage, productName);
         _hintLabel.Text = Strings.ProductRunningCancelHint;
         _cancelButton.Text = Strings.Cancel;
      }

      /// <summary>
      /// Closes the dialog without cancelling the update process. Call it on the UI thread. Does
      /// nothing when the dialog is already closed; before the dialog is shown, it makes the dialog
      /// close as soon as it shows.
      /// </summary>
      public void CloseDialog()
      {
         if (IsDisposed)
         {
            return;
         }
         if (Visible)
         {
            _closeHandled = true;
            Close();
         }
         else
         {
            _closePending = true;
         }
      }

      /// <summary>
      /// Closes the dialog at once when <see cref="CloseDialog"/> was called before it was shown.
      /// </summary>
      protected override void OnShown(EventArgs e)
      {
         base.OnShown(e);
         if (_closePending)
         {
            _closePending = false;
            _closeHandled = true;
            Close();
         }
      }

      /// <summary>
      /// Raises <see cref="UpdateProcessCancelledFromProductRunningForm"/> when the dialog is closed
      /// other than by <see cref="CloseDialog"/>: by the Cancel button, Escape, the system menu or
      /// Alt+F4, so the update process never waits on without its dialog.
      /// </summary>
      protected override void OnFormClosing(FormClosingEventArgs e)
      {
         base.OnFormClosing(e);
         if (!e.Cancel && !_closeHandled)
         {
            _closeHandled = true;
            EventHandler<CancelEventArgs> handler = UpdateProcessCancelledFromProductRunningForm;
            if (handler != null)
            {
               handler(this, new CancelEventArgs(true));
            }
         }
      }

      private void _cancelButton_Click(object sender, EventArgs e)
      {
         // OnFormClosing raises the cancel event.
         Close();
      }

      private void InitializeComponent()
      {
         this._iconBox = new System.Windows.Forms.PictureBox();
         this._messageLabel = new System.Windows.Forms.Label();
         this._hintLabel = new System.Windows.Forms.Label();
         this._cancelButton = new System.Windows.Forms.Button();
         ((System.ComponentModel.ISupportInitialize)(this._iconBox)).BeginInit();
         this.SuspendLayout();
         // 
         // _iconBox
         // 
         this._iconBox.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
         this._iconBox.Location = new System.Drawing.Point(16, 16);
         this._iconBox.Name = "_iconBox";
         this._iconBox.Size = new System.Drawing.Size(32, 32);
         this._iconBox.TabStop = false;
         // 
         // _messageLabel
         // 
         this._messageLabel.Location = new System.Drawing.Point(64, 16);
         this._messageLabel.Name = "_messageLabel";
         this._messageLabel.Size = new System.Drawing.Size(340, 52);
         this._messageLabel.TabIndex = 1;
         // 
         // _hintLabel
         // 
         this._hintLabel.Location = new System.Drawing.Point(64, 72);
         this._hintLabel.Name = "_hintLabel";
         this._hintLabel.Size = new System.Drawing.Size(340, 20);
         this._hintLabel.TabIndex = 2;
         // 
         // _cancelButton
         // 
         this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this._cancelButton.Location = new System.Drawing.Point(316, 104);
         this._cancelButton.Name = "_cancelButton";
         this._cancelButton.Size = new System.Drawing.Size(88, 28);
         this._cancelButton.TabIndex = 0;
         this._cancelButton.UseVisualStyleBackColor = true;
         this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
         // 
         // ProductRunningForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this._cancelButton;
         this.ClientSize = new System.Drawing.Size(420, 146);
         this.Controls.Add(this._iconBox);
         this.Controls.Add(this._messageLabel);
         this.Controls.Add(this._hintLabel);
         this.Controls.Add(this._cancelButton);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "ProductRunningForm";
         this.ShowIcon = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.TopMost = true;
         ((System.ComponentModel.ISupportInitialize)(this._iconBox)).EndInit();
         this.ResumeLayout(false);
      }
   }
}

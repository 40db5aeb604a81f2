/*
 * Modal error window. The static Show builds it from an error number, a description and details,
 * fills in the localized texts, shows it and disposes it once it is closed. The details box is
 * anchored on all sides, so it grows with the window while the OK button stays at the bottom
 * right.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Torlalor.UpdateManager.Localization;

namespace Torlalor.UpdateManager.Errors
{
   /// <summary>
   /// Modal dialog showing an error: its number, its description and its details.
   /// </summary>
   public class ErrorDialog : Form
   {
      private PictureBox _iconBox;
      private Label _numberLabel;
      private Label _descriptionLabel;
      private Label _detailsLabel;
      private TextBox _detailsTextBox;
      private Button _okButton;

      /// <summary>
      /// Private, so instances come only from Show, which also disposes them.
      /// </summary>
      private ErrorDialog(int errorNumber, string description, string details)
      {
         InitializeComponent();
         this.Text = Strings.ErrorDialogTitle;
         // The number is written with the invariant culture, so it looks the same in every locale;
         // only the text around it is localized.
         _numberLabel.Text = string.Format(CultureInfo.CurrentCulture, Strings.ErrorNumberLabel, errorNumber.ToString(CultureInfo.InvariantCulture));
         _descriptionLabel.Text = description ?? string.Empty;
         _detailsLabel.Text = Strings.ErrorDetailsLabel;
         _detailsTextBox.Text = details ?? string.Empty;
         _okButton.Text = Strings.OK;
      }

      /// <summary>
      /// Shows the error in a modal dialog and returns when the user closes it.
      /// </summary>
      /// <param name="owner">The window that owns the dialog; may be null.</param>
      /// <param name="errorNumber">The error number.</param>
      /// <param name="description">A short description of the error.</param>
      /// <param name="details">The details of the error.</param>
      public static void Show(IWin32Window owner, int errorNumber, string description, string details)
      {
         using (ErrorDialog dialog = new ErrorDialog(errorNumber, description, details))
         {
            if (owner == null)
            {
               // The CenterParent position set in InitializeComponent has no parent to center on
               // without an owner, so the dialog is centered on the screen instead.
               dialog.StartPosition = FormStartPosition.CenterScreen;
               dialog.ShowDialog();
            }
            else
            {
               dialog.ShowDialog(owner);
            }
         }
      }

      /// <summary>
      /// Puts the focus on the OK button rather than on the details text.
      /// </summary>
      protected override void OnShown(EventArgs e)
      {
         base.OnShown(e);
         _okButton.Focus();
      }

      /// <summary>
      /// The OK button is both AcceptButton and CancelButton and carries DialogResult.OK, so Enter,
      /// Escape and a click all close the dialog with OK.
      /// </summary>
      private void InitializeComponent()
      {
         this._iconBox = new System.Windows.Forms.PictureBox();
         this._numberLabel = new System.Windows.Forms.Label();
         this._descriptionLabel = new System.Windows.Forms.Label();
         this._detailsLabel = new System.Windows.Forms.Label();
         this._detailsTextBox = new System.Windows.Forms.TextBox();
         this._okButton = new System.Windows.Forms.Button();
         ((System.ComponentModel.ISupportInitialize)(this._iconBox)).BeginInit();
         this.SuspendLayout();
         // 
         // _iconBox
         // 
         this._iconBox.Image = System.Drawing.SystemIcons.Error.ToBitmap();
         this._iconBox.Location = new System.Drawing.Point(16, 16);
         this._iconBox.Name = "_iconBox";
         this._iconBox.Size = new System.Drawing.Size(32, 32);
         this._iconBox.TabStop = false;
         // 
         // _numberLabel
         // 
         this._numberLabel.AutoSize = true;
         this._numberLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
         this._numberLabel.Location = new System.Drawing.Point(64, 16);
         this._numberLabel.Name = "_numberLabel";
         this._numberLabel.TabIndex = 1;
         // 
         // _descriptionLabel
         // 
         this._descriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this._descriptionLabel.Location = new System.Drawing.Point(64, 40);
         this._descriptionLabel.Name = "_descriptionLabel";
         this._descriptionLabel.Size = new System.Drawing.Size(380, 36);
         this._descriptionLabel.TabIndex = 2;
         // 
         // _detailsLabel
         // 
         this._detailsLabel.AutoSize = true;
         this._detailsLabel.Location = new System.Drawing.Point(16, 84);
         this._detailsLabel.Name = "_detailsLabel";
         this._detailsLabel.TabIndex = 3;
         // 
         // _detailsTextBox
         // 
         this._detailsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this._detailsTextBox.BackColor = System.Drawing.SystemColors.Window;
         this._detailsTextBox.Location = new System.Drawing.Point(16, 104);
         this._detailsTextBox.Multiline = true;
         this._detailsTextBox.Name = "_detailsTextBox";
         this._detailsTextBox.ReadOnly = true;
         this._detailsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
         this._detailsTextBox.Size = new System.Drawing.Size(428, 120);
         this._detailsTextBox.TabIndex = 4;
         // 
         // _okButton
         // 
         this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
         this._okButton.Location = new System.Drawing.Point(356, 236);
         this._okButton.Name = "_okButton";
         this._okButton.Size = new System.Drawing.Size(88, 28);
         this._okButton.TabIndex = 0;
         this._okButton.UseVisualStyleBackColor = true;
         // 
         // ErrorDialog
         // 
         this.AcceptButton = this._okButton;
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this._okButton;
         this.ClientSize = new System.Drawing.Size(460, 276);
         this.Controls.Add(this._iconBox);
         this.Controls.Add(this._numberLabel);
         this.Controls.Add(this._descriptionLabel);
         this.Controls.Add(this._detailsLabel);
         this.Controls.Add(this._detailsTextBox);
         this.Controls.Add(this._okButton);
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.MinimumSize = new System.Drawing.Size(360, 240);
         this.Name = "ErrorDialog";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         ((System.ComponentModel.ISupportInitialize)(this._iconBox)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }
   }
}

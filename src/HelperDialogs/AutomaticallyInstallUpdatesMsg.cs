using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Torlalor.UpdateManager.Localization;

namespace Torlalor.UpdateProcess.HelperDialogs
{
   /// <summary>
   /// Dialog shown before updates are installed automatically: it tells the user which running
   /// products will be closed and when, and lets the user postpone the installation. The caller
   /// counts down and closes it with <see cref="Form.Close"/>.
   /// </summary>
   public class AutomaticallyInstallUpdatesMsg : Form
   {
      private PictureBox _iconBox;
      private Label _messageLabel;
      private Button _postponeButton;

      // True only when the dialog was closed with the Postpone button.
      private bool _postponed;

      /// <summary>
      /// Creates the dialog. Call <see cref="UpdateMessage"/> to fill in its text.
      /// </summary>
      public AutomaticallyInstallUpdatesMsg()
      {
         InitializeComponent();
         this.Text = Strings.AutomaticallyInstallUpdatesTitle;
         _postponeButton.Text = Strings.Postpone;
      }

      /// <summary>
      /// Sets the text of the dialog to the given products and remaining time.
      /// </summary>
      /// <param name="productNames">The names of the products that will be closed.</param>
      /// <param name="time">The time left before they are closed.</param>
      public void UpdateMessage(string productNames, string time)
      {
         if (InvokeRequired)
         {
            BeginInvoke(new Action<string, string>(UpdateMessage), productNames, time);
            return;
         }
         _messageLabel.Text = string.Format(CultureInfo.CurrentCulture, Strings.AutomaticallyInstallUpdatesMessage, time, productNames);
      }

      /// <summary>
      /// Tells whether the user postponed the installation: true when the dialog was last closed
      /// with the Postpone button, false when it was closed in any other way.
      /// </summary>
      public bool IsPostponed()
      {
         return _postponed;
      }

      /// <summary>
      /// Clears the postponed state each time the dialog is shown, and fits the button in.
      /// </summary>
      protected override void OnLoad(EventArgs e)
      {
         _postponed = false;
         base.OnLoad(e);
         // Without a control box Mono shrinks the client area; keep the button inside it.
         ClientSize = new Size(ClientSize.Width, Math.Max(ClientSize.Height, _postponeButton.Bottom + _messageLabel.Top));
      }

      private void _postponeButton_Click(object sender, EventArgs e)
      {
         _postponed = true;
         Close();
      }

      private void InitializeComponent()
      {
         this._iconBox = new System.Windows.Forms.PictureBox();
         this._messageLabel = new System.Windows.Forms.Label();
         this._postponeButton = new System.Windows.Forms.Button();
         ((System.ComponentModel.ISupportInitialize)(this._iconBox)).BeginInit();
         this.SuspendLayout();
         // 
         // _iconBox
         // 
         this._iconBox.Image = System.Drawing.SystemIcons.Information.ToBitmap();
         this._iconBox.Location = new System.Drawing.Point(16, 16);
         this._iconBox.Name = "_iconBox";
         this._iconBox.Size = new System.Drawing.Size(32, 32);
         this._iconBox.TabStop = false;
         // 
         // _messageLabel
         // 
         this._messageLabel.Location = new System.Drawing.Point(64, 16);
         this._messageLabel.Name = "_messageLabel";
         this._messageLabel.Size = new System.Drawing.Size(340, 72);
         this._messageLabel.TabIndex = 1;
         // 
         // _postponeButton
         // 
         this._postponeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this._postponeButton.Location = new System.Drawing.Point(316, 100);
         this._postponeButton.Name = "_postponeButton";
         this._postponeButton.Size = new System.Drawing.Size(88, 28);
         this._postponeButton.TabIndex = 0;
         this._postponeButton.UseVisualStyleBackColor = true;
         this._postponeButton.Click += new System.EventHandler(this._postponeButton_Click);
         // 
         // AutomaticallyInstallUpdatesMsg
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(420, 142);
         this.ControlBox = false;
         this.Controls.Add(this._iconBox);
         this.Controls.Add(this._messageLabel);
         this.Controls.Add(this._postponeButton);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "AutomaticallyInstallUpdatesMsg";
         this.ShowIcon = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.TopMost = true;
         ((System.ComponentModel.ISupportInitialize)(this._iconBox)).EndInit();
         this.ResumeLayout(false);
      }
   }
}

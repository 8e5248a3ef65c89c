/*
 * Builds a small fixed-size splash window with one centred label and shows it at once, centred on
 * the screen, when it is constructed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace KanjiConceptorC {
	public class OpeningDialog : Form {
		private Label label1;

		public OpeningDialog() {
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label1.Location = new System.Drawing.Point(48, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(248, 48);
			this.label1.TabIndex = 0;
			this.label1.Text = "起動中・・・・";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(335, 80);
			this.Controls.Add(this.label1);
			this.Name = "OpeningDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

			// Show is non-modal, so the caller carries on with its start-up work. Refresh paints
			// the label immediately, because the message loop may not be pumping yet.
			Show();
			label1.Refresh();
		}
	}
}

/*
 * A small form with a multiline text box and a button; clicking the button hands the text box's
 * contents to ExpressivoVoice.Speak.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Grace {
	public class Exercise22 : System.Windows.Forms.Form {
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox txtText;

		System.ComponentModel.Container components = null;

		public Exercise22() {
			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.button1 = new System.Windows.Forms.Button();
			this.txtText = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(8, 71);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(96, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "Say it";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// txtText
			// 
			this.txtText.Location = new System.Drawing.Point(8, 8);
			this.txtText.Multiline = true;
			this.txtText.Name = "txtText";
			this.txtText.Size = new System.Drawing.Size(408, 56);
			this.txtText.TabIndex = 1;
			this.txtText.Text = "What is the weather forecast for tomorrow?";
			// 
			// Exercise22
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(424, 101);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtText,
																		  this.button1});
			this.Name = "Exercise22";
			this.Text = "Exercise22";
			this.ResumeLayout(false);
		}
		private void button1_Click(object sender, System.EventArgs e) {
			// Speak rewrites the text and sends it over TCP; connection failures are logged there
			// and not raised here.
			ExpressivoVoice.Speak(txtText.Text);
		}
	}
}

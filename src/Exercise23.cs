/*
 * A form that, once loaded, listens through the shared speech recognizer using a grammar read from
 * data\exercise23.xml and answers by voice. Each recognition shows the heard text in the text box,
 * logs the rule name and text, and then speaks a reply chosen by the matched rule name.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SpeechLib;
using log4net;

namespace Grace {
	public partial class Exercise23 : System.Windows.Forms.Form {
        private static ILog log = LogManager.GetLogger(typeof(Exercise23));

		private SpSharedRecoContext recognizer;
		private System.Windows.Forms.TextBox txtText;
		private System.ComponentModel.Container components = null;

		public Exercise23() {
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.txtText = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// txtText
			// 
			this.txtText.Location = new System.Drawing.Point(8, 8);
			this.txtText.Multiline = true;
			this.txtText.Name = "txtText";
			this.txtText.Size = new System.Drawing.Size(320, 128);
			this.txtText.TabIndex = 0;
			this.txtText.Text = "";
			// 
			// Exercise23
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(336, 141);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtText});
			this.Name = "Exercise23";
			this.Text = "Grace 1.23";
			this.Load += new System.EventHandler(this.Exercise23_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Listens with the test grammar, whose rules Rule1 and Rule2 ask for the time and the name.
		/// </summary>
		private void Exercise23_Load(object sender, System.EventArgs e) {
			// The recognition context is created in the Load handler and kept in a field, so it
			// stays referenced while the form is listening.
			recognizer = new SpSharedRecoContext();
			recognizer.Recognition += new _ISpeechRecoContextEvents_RecognitionEventHandler(Recognized);
			ISpeechRecoGrammar grammar = recognizer.CreateGrammar(0);
			grammar.CmdLoadFromFile("data\\exercise23.xml", SpeechLoadOption.SLOStatic);
			// Rule id 0 sets the state of all top-level rules in the loaded grammar at once.
			grammar.CmdSetRuleIdState(0, SpeechRuleState.SGDSActive);
		}

		private void Recognized(int streamNumber, object streamPosition, SpeechRecognitionType recognitionType, ISpeechRecoResult result) {
			string ruleName = result.PhraseInfo.Rule.Name;
			// GetText(0, -1, true) returns the whole phrase with replacements applied.
			string text = result.PhraseInfo.GetText(0, -1, true);
			txtText.Text = text;
			
            log.Info("Matched rule: " + ruleName);
            log.Info("Text: " + text);
			switch (ruleName) {
				case "Rule1": // say time
					// The hh:mm format is twelve-hour with no AM/PM marker, so 14:05 is spoken as
					// 02:05.
					ExpressivoVoice.Speak(DateTime.Now.ToString("hh:mm"));
					break;
				case "Rule2": // say name
					ExpressivoVoice.Speak("Sam");
					break;
				default:
					break;
			}			
		}
	}
}

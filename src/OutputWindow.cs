/*
 * Full-screen window that shows the recognized text in a band at the top and a response centered
 * below, in Arial sized by response length and scaled to screen width. A normal window closes
 * itself after a delay. A confirmation window shows Yes and No labels and waits for Confirmed or
 * Canceled, which highlight the choice, close after one second and report to Grace. A timeout
 * timer ends a confirmation that gets no answer, and clicking the response hides the window and
 * tells Grace.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using Plato;

namespace Grace {
    public class OutputWindow : Form {
        private IContainer components;
        private Label label;
        private Label recognizedTextLabel;
        private Label lblConfirm;
        private Label lblCancel;
        private Timer timer;
        private Timer timeoutTimer;
        /// <summary>
        /// True for confirmation windows; when Timer_Tick closes such a window, it tells Grace the
        /// confirmation is over.
        /// </summary>
        private bool confirmWindow = false;
        /// <summary>
        /// 0 means no choice yet, 1 means Yes and 2 means No; DrawConfirmCancel highlights the
        /// chosen label.
        /// </summary>
        private int confirmStatus = 0;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.label = new Label();
            this.recognizedTextLabel = new Label();
            this.lblConfirm = new Label();
            this.lblCancel = new Label();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new Point(12, 9);
            this.label.Name = "label";
            this.label.Size = new Size(35, 13);
            this.label.TabIndex = 0;
            this.label.Text = "label1";
            this.label.Click += new EventHandler(this.label_Click);
            // 
            // recognizedTextLabel
            // 
            this.recognizedTextLabel.AutoSize = true;
            this.recognizedTextLabel.Location = new Point(12, 32);
            this.recognizedTextLabel.Name = "recognizedTextLabel";
            this.recognizedTextLabel.Size = new Size(35, 13);
            this.recognizedTextLabel.TabIndex = 1;
            this.recognizedTextLabel.Text = "label1";
            // 
            // lblConfirm
            // 
            this.lblConfirm.BackColor = Color.White;
            this.lblConfirm.Font = new Font("Arial", 36F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblConfirm.Location = new Point(12, 57);
            this.lblConfirm.Name = "lblConfirm";
            this.lblConfirm.Size = new Size(151, 68);
            this.lblConfirm.TabIndex = 2;
            this.lblConfirm.Text = "Yes";
            this.lblConfirm.TextAlign = ContentAlignment.MiddleCenter;
            this.lblConfirm.Visible = false;
            // 
            // lblCancel
            // 
            this.lblCancel.BackColor = Color.White;
            this.lblCancel.Font = new Font("Arial", 36F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblCancel.Location = new Point(188, 57);
            this.lblCancel.Name = "lblCancel";
            this.lblCancel.Size = new Size(151, 68);
            this.lblCancel.TabIndex = 3;
            this.lblCancel.Text = "No";
            this.lblCancel.TextAlign = ContentAlignment.MiddleCenter;
            this.lblCancel.Visible = false;
            // 
            // OutputWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(595, 371);
            this.Controls.Add(this.lblCancel);
            this.Controls.Add(this.lblConfirm);
            this.Controls.Add(this.recognizedTextLabel);
            this.Controls.Add(this.label);
            this.Name = "OutputWindow";
            this.Text = "Window";
            this.Resize += new EventHandler(this.OutputWindow_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Plain result window: black background, no confirmation, and it closes after 3000 ms.
        /// </summary>
        public OutputWindow(string recognizedText, string response)
            : this(recognizedText, response, Color.Black, false, 3000) {

        }

        public OutputWindow(string recognizedText, string response, Color color, bool confirmCancel, int delay) {
            this.InitializeComponent();
            // Sizes scale with screen width against 1280 pixels. A 1920-wide screen gives a factor
            // of 1.5, so the top text is 54 points.
            double screenFactor = (double)Screen.PrimaryScreen.Bounds.Width / 1280.0;
            int recSize = (int)(36.0 * screenFactor);
            this.TopLevel = true;
            this.WindowState = FormWindowState.Maximized;
            this.BackColor = color;
            this.Text = "";
            this.ControlBox = false;

            if (recognizedText != null) {
                // Joins split possessives, e.g. "dog 's" becomes "dog's".
                recognizedText = recognizedText.Replace(" 's", "'s");
            }
            this.recognizedTextLabel.Text = recognizedText;
            this.recognizedTextLabel.AutoSize = false;
            this.recognizedTextLabel.Font = new Font(new FontFamily("Arial"), recSize, FontStyle.Regular);
            this.recognizedTextLabel.ForeColor = Color.White;
            this.recognizedTextLabel.TextAlign = ContentAlignment.TopCenter;

            response = Plato.Core.Util.LinguisticOutputHacks(response);

            // Responses under 170 characters keep 72 points. Longer ones step down by 4 points per
            // 30 characters to 44, and past 380 drop to 36. The ranges overlap and the first match
            // wins, so 200 characters gives 68. For example, 250 characters gives 60, which
            // becomes 90 on a 1920-wide screen.
            int fontSize = 72;
            if (response != null) {
                if (response.Length >= 170 && response.Length <= 200) {
                    fontSize = 68;
                }
                else if (response.Length >= 200 && response.Length <= 230) {
                    fontSize = 64;
                }
                else if (response.Length >= 230 && response.Length <= 260) {
                    fontSize = 60;
                }
                else if (response.Length >= 260 && response.Length <= 290) {
                    fontSize = 56;
                }
                else if (response.Length >= 290 && response.Length <= 320) {
                    fontSize = 52;
                }
                else if (response.Length >= 320 && response.Length <= 350) {
                    fontSize = 48;
                }
                else if (response.Length >= 350 && response.Length <= 380) {
                    fontSize = 44;
                }
                else if (response.Length > 380) {
                    fontSize = 36;
                }
            }
            if (fontSize != 72) {
                log.Info("Using font size of " + fontSize);
            }
            fontSize = (int)(fontSize * screenFactor);
            this.label.Text = response;
            this.label.AutoSize = false;
            this.label.Font = new Font(new FontFamily("Arial"), fontSize, FontStyle.Regular);
            this.label.ForeColor = Color.White;
            this.label.Dock = DockStyle.Fill;
            this.label.TextAlign = ContentAlignment.MiddleCenter;

            // Only a non-confirmation window with a positive delay gets a close timer; a delay of
            // zero or less starts none.
            if (!confirmCancel && delay > 0) {
                this.timer = new Timer();
                this.timer.Interval = delay;
                this.timer.Tick += new EventHandler(this.Timer_Tick);
                this.timer.Start();
            }
            else if (confirmCancel) {
                this.DrawConfirmCancel();
                this.confirmWindow = true;
                this.timeoutTimer = new Timer();
                this.timeoutTimer.Interval = delay;
                this.timeoutTimer.Tick += new EventHandler(this.TimeoutTimer_Tick);
                this.timeoutTimer.Start();
                // It's a confirmation window, leave the window in place and wait for Confirmed() or Canceled() to be called. 
            }
            this.Refresh();
        }

        #region log4net Initialization

        private static readonly ILog log = LogManager.GetLogger(typeof(OutputWindow));
        #endregion

        private void label_Click(object sender, EventArgs e) {
            this.Hide();
            // Resets Grace's state before reporting the manual close.
            Grace.GetInstance().ChangeState(0);
            Grace.GetInstance().ManuallyClosed();
        }

        /// <summary>
        /// The chosen label gets a half-transparent white (alpha 128); with status 0 both stay
        /// solid white.
        /// </summary>
        private void DrawConfirmCancel() {
            if (this.confirmStatus == 1) {
                this.lblConfirm.BackColor = Color.FromArgb(128, Color.White);
            }
            else if (this.confirmStatus == 2) {
                this.lblCancel.BackColor = Color.FromArgb(128, Color.White);
            }
            this.lblConfirm.Show();
            this.lblCancel.Show();
            this.Refresh();
        }

        /// <summary>
        /// Relies on timeoutTimer still being set, so it must run once and before the timeout
        /// fires. It highlights Yes and closes the window one second later through Timer_Tick.
        /// </summary>
        public void Confirmed() {
            this.timeoutTimer.Enabled = false;
            this.timeoutTimer = null;
            this.confirmStatus = 1;
            this.DrawConfirmCancel();
            // Now wait a second and close the window
            this.timer = new Timer();
            this.timer.Interval = 1000;
            this.timer.Tick += new EventHandler(this.Timer_Tick);
            this.timer.Start();
        }

        /// <summary>
        /// Same sequence as Confirmed, but highlights No.
        /// </summary>
        public void Canceled() {
            this.timeoutTimer.Enabled = false;
            this.timeoutTimer = null;
            this.confirmStatus = 2;
            this.DrawConfirmCancel();
            // Now wait a second and close the window
            this.timer = new Timer();
            this.timer.Interval = 1000;
            this.timer.Tick += new EventHandler(this.Timer_Tick);
            this.timer.Start();
        }

        /// <summary>
        /// Closes the window; for a confirmation window, Grace is also told the confirmation has
        /// ended.
        /// </summary>
        public void Timer_Tick(object sender, EventArgs eArgs) {
            this.timer.Enabled = false;
            this.timer = null;
            this.Close();
            if (this.confirmWindow) {
                Grace.GetInstance().ConfirmOperationEnded();
            }
        }

        /// <summary>
        /// An unanswered confirmation counts as No, and Grace is told it ended.
        /// </summary>
        public void TimeoutTimer_Tick(object sender, EventArgs eArgs) {
            this.timeoutTimer.Enabled = false;
            this.timeoutTimer = null;
            this.confirmStatus = 2;
            Grace.GetInstance().ConfirmOperationEnded();
        }

        /// <summary>
        /// Replaces the response font directly, without the screen-width scaling the constructor
        /// applies.
        /// </summary>
        public float ResponseFontSize {
            set {
                this.label.Font = new Font(new FontFamily("Arial"), value, FontStyle.Regular);
            }
        }

        /// <summary>
        /// Keeps the top text a full-width, 100-pixel band and places Yes and No two label-heights
        /// above the bottom, 30 pixels either side of center. On a 1280-wide window, Yes starts at
        /// 459 and No at 670.
        /// </summary>
        private void OutputWindow_Resize(object sender, EventArgs e) {
            this.recognizedTextLabel.Left = 0;
            this.recognizedTextLabel.Top = 30;
            this.recognizedTextLabel.Width = this.Width;
            this.recognizedTextLabel.Height = 100;

            this.lblConfirm.Top = this.Height - (this.lblConfirm.Height * 2);
            this.lblConfirm.Left = (this.Width / 2) - 30 - this.lblConfirm.Width;

            this.lblCancel.Top = this.Height - (this.lblConfirm.Height * 2);
            this.lblCancel.Left = (this.Width / 2) + 30;
        }
    }
}

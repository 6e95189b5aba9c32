/*
 * A fixed-size dialog that collects a husband's and a wife's first and last names plus three
 * other-name boxes, and on Add passes them, with the brain of the assigned Grace, to
 * AddEntity.AddMarriedCouple. The caller must set the Grace property before the user presses Add,
 * because the click handler reads grace.PlatoInstance.Brain and a null Grace throws. Cancel or
 * Escape always closes the form; Add or Enter closes it only when that call returns true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Grace {
    /// <summary>
    /// Adds a married couple to Grace's brain through AddEntity.AddMarriedCouple.
    /// </summary>
    public class AddMarriedCouple : Form {
        private IContainer components = null;
        private Grace grace;
        private Label lblHusband;
        private Label lblWife;
        private Label lblOtherNames;
        private TextBox txtHusbandFirstName;
        private TextBox txtHusbandLastName;
        private TextBox txtWifeFirstName;
        private TextBox txtWifeLastName;
        private TextBox txtOther1;
        private TextBox txtOther2;
        private TextBox txtOther3;
        private Button btnAdd;
        private Button btnCancel;

        public AddMarriedCouple() {
            InitializeComponent();
        }

        public Grace Grace {
            get { return this.grace; }
            set { this.grace = value; }
        }

        /// <summary>
        /// Every box's text goes in as it is, with empty boxes passed as empty strings. On false
        /// the dialog stays open with its entries, so the user can correct them and press Add
        /// again.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e) {
            if (AddEntity.AddMarriedCouple(this.grace.PlatoInstance.Brain, this.txtHusbandFirstName.Text, this.txtHusbandLastName.Text,
                                           this.txtWifeFirstName.Text, this.txtWifeLastName.Text, this.txtOther1.Text, this.txtOther2.Text, this.txtOther3.Text, true)) {
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.lblHusband = new Label();
            this.lblWife = new Label();
            this.lblOtherNames = new Label();
            this.txtHusbandFirstName = new TextBox();
            this.txtHusbandLastName = new TextBox();
            this.txtWifeFirstName = new TextBox();
            this.txtWifeLastName = new TextBox();
            this.txtOther1 = new TextBox();
            this.txtOther2 = new TextBox();
            this.txtOther3 = new TextBox();
            this.btnAdd = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblHusband
            // 
            this.lblHusband.Location = new Point(12, 15);
            this.lblHusband.Name = "lblHusband";
            this.lblHusband.Size = new Size(90, 13);
            this.lblHusband.Text = "Husband:";
            // 
            // txtHusbandFirstName
            // 
            this.txtHusbandFirstName.Location = new Point(108, 12);
            this.txtHusbandFirstName.Name = "txtHusbandFirstName";
            this.txtHusbandFirstName.Size = new Size(97, 20);
            this.txtHusbandFirstName.TabIndex = 0;
            // 
            // txtHusbandLastName
            // 
            this.txtHusbandLastName.Location = new Point(211, 12);
            this.txtHusbandLastName.Name = "txtHusbandLastName";
            this.txtHusbandLastName.Size = new Size(97, 20);
            this.txtHusbandLastName.TabIndex = 1;
            // 
            // lblWife
            // 
            this.lblWife.Location = new Point(12, 41);
            this.lblWife.Name = "lblWife";
            this.lblWife.Size = new Size(90, 13);
            this.lblWife.Text = "Wife:";
            // 
            // txtWifeFirstName
            // 
            this.txtWifeFirstName.Location = new Point(108, 38);
            this.txtWifeFirstName.Name = "txtWifeFirstName";
            this.txtWifeFirstName.Size = new Size(97, 20);
            this.txtWifeFirstName.TabIndex = 2;
            // 
            // txtWifeLastName
            // 
            this.txtWifeLastName.Location = new Point(211, 38);
            this.txtWifeLastName.Name = "txtWifeLastName";
            this.txtWifeLastName.Size = new Size(97, 20);
            this.txtWifeLastName.TabIndex = 3;
            // 
            // lblOtherNames
            // 
            this.lblOtherNames.Location = new Point(12, 67);
            this.lblOtherNames.Name = "lblOtherNames";
            this.lblOtherNames.Size = new Size(90, 13);
            this.lblOtherNames.Text = "Other names:";
            // 
            // txtOther1
            // 
            this.txtOther1.Location = new Point(108, 64);
            this.txtOther1.Name = "txtOther1";
            this.txtOther1.Size = new Size(200, 20);
            this.txtOther1.TabIndex = 4;
            // 
            // txtOther2
            // 
            this.txtOther2.Location = new Point(108, 90);
            this.txtOther2.Name = "txtOther2";
            this.txtOther2.Size = new Size(200, 20);
            this.txtOther2.TabIndex = 5;
            // 
            // txtOther3
            // 
            this.txtOther3.Location = new Point(108, 116);
            this.txtOther3.Name = "txtOther3";
            this.txtOther3.Size = new Size(200, 20);
            this.txtOther3.TabIndex = 6;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new Point(152, 148);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(75, 23);
            this.btnAdd.TabIndex = 7;
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(233, 148);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // AddMarriedCouple
            // 
            this.AcceptButton = this.btnAdd;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(320, 183);
            this.Controls.AddRange(new Control[] {
                this.lblHusband, this.txtHusbandFirstName, this.txtHusbandLastName,
                this.lblWife, this.txtWifeFirstName, this.txtWifeLastName,
                this.lblOtherNames, this.txtOther1, this.txtOther2, this.txtOther3,
                this.btnAdd, this.btnCancel});
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "AddMarriedCouple";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Add Married Couple";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

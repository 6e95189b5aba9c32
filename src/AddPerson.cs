/*
 * A fixed-size dialog that collects a first name, a last name and three other names, and on Add
 * hands them, with the brain of the assigned Grace, to AddEntity.AddPerson. Set the Grace property
 * before Add is pressed, or the click handler fails on a null reference. Escape or Cancel always
 * closes the form, while Enter or Add closes it only when AddPerson returns true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Grace {
    /// <summary>
    /// Adds a person to Grace's brain through AddEntity.AddPerson.
    /// </summary>
    public class AddPerson : Form {
        private IContainer components = null;
        private Grace grace;
        private Label lblFirstName;
        private Label lblLastName;
        private Label lblOtherNames;
        private TextBox txtFirstName;
        private TextBox txtLastName;
        private TextBox txtOther1;
        private TextBox txtOther2;
        private TextBox txtOther3;
        private Button btnAdd;
        private Button btnCancel;

        public AddPerson() {
            InitializeComponent();
        }

        public Grace Grace {
            get { return this.grace; }
            set { this.grace = value; }
        }

        /// <summary>
        /// Boxes left empty are passed as empty strings, and on false the form stays open with what
        /// was typed.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e) {
            if (AddEntity.AddPerson(this.grace.PlatoInstance.Brain, this.txtFirstName.Text, this.txtLastName.Text,
                                    this.txtOther1.Text, this.txtOther2.Text, this.txtOther3.Text, true)) {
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
            this.lblFirstName = new Label();
            this.lblLastName = new Label();
            this.lblOtherNames = new Label();
            this.txtFirstName = new TextBox();
            this.txtLastName = new TextBox();
            this.txtOther1 = new TextBox();
            this.txtOther2 = new TextBox();
            this.txtOther3 = new TextBox();
            this.btnAdd = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblFirstName
            // 
            this.lblFirstName.Location = new Point(12, 15);
            this.lblFirstName.Name = "lblFirstName";
            this.lblFirstName.Size = new Size(90, 13);
            this.lblFirstName.Text = "First name:";
            // 
            // txtFirstName
            // 
            this.txtFirstName.Location = new Point(108, 12);
            this.txtFirstName.Name = "txtFirstName";
            this.txtFirstName.Size = new Size(200, 20);
            this.txtFirstName.TabIndex = 0;
            // 
            // lblLastName
            // 
            this.lblLastName.Location = new Point(12, 41);
            this.lblLastName.Name = "lblLastName";
            this.lblLastName.Size = new Size(90, 13);
            this.lblLastName.Text = "Last name:";
            // 
            // txtLastName
            // 
            this.txtLastName.Location = new Point(108, 38);
            this.txtLastName.Name = "txtLastName";
            this.txtLastName.Size = new Size(200, 20);
            this.txtLastName.TabIndex = 1;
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
            this.txtOther1.TabIndex = 2;
            // 
            // txtOther2
            // 
            this.txtOther2.Location = new Point(108, 90);
            this.txtOther2.Name = "txtOther2";
            this.txtOther2.Size = new Size(200, 20);
            this.txtOther2.TabIndex = 3;
            // 
            // txtOther3
            // 
            this.txtOther3.Location = new Point(108, 116);
            this.txtOther3.Name = "txtOther3";
            this.txtOther3.Size = new Size(200, 20);
            this.txtOther3.TabIndex = 4;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new Point(152, 148);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(75, 23);
            this.btnAdd.TabIndex = 5;
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(233, 148);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // AddPerson
            // 
            this.AcceptButton = this.btnAdd;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(320, 183);
            this.Controls.AddRange(new Control[] {
                this.lblFirstName, this.txtFirstName, this.lblLastName, this.txtLastName,
                this.lblOtherNames, this.txtOther1, this.txtOther2, this.txtOther3,
                this.btnAdd, this.btnCancel});
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "AddPerson";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Add Person";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

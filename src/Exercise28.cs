/*
 * Full-screen black form with a tray icon that forwards user actions to a Grace instance. It
 * starts minimized, maximizes itself on Load, hides when clicked or minimized, and comes back
 * maximized on a tray double-click. The tray menu turns the monitor off, enters suspend mode,
 * opens the add-person and add-couple windows, or exits; key presses select a profile. The Grace
 * property must be set before clicks, key presses or menu actions reach it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Plato;

namespace Grace
{
    public class Exercise28 : Form, IGraceForm
    {
        private bool loaded;
        private Grace grace;
        private System.ComponentModel.IContainer components;
        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem turnMonitorOffToolStripMenuItem;
        private ToolStripMenuItem suspendModeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem personToolStripMenuItem;
        private ToolStripMenuItem marriedCoupleToolStripMenuItem;

        public Exercise28()
        {
            InitializeComponent();
        }

        public Grace Grace
        {
            get
            {
                return this.grace;
            }
            set
            {
                this.grace = value;
            }
        }
        
        /// <summary>
        /// Styles the form as a borderless black maximized screen. The resize, shown and tray
        /// double-click handlers are attached only here, after the designer setup.
        /// </summary>
        private void Exercise28_Load(object sender, EventArgs e)
        {
            this.BackColor = System.Drawing.Color.Black;
            this.Text = "";
            this.ControlBox = false;
            this.WindowState = FormWindowState.Maximized;
            this.Show();
            this.Resize += new EventHandler(this.Exercise28_Resize);
            this.Shown += new EventHandler(this.Exercise28_Shown);
            this.trayIcon.DoubleClick += new EventHandler(this.trayIcon_DoubleClick);
        }

        private void Exercise28_Click(object sender, EventArgs e)
        {
            // A click hides the screen, turns the monitor back on and reports the manual close to
            // Grace, in that order.
            this.Hide();
            this.grace.TurnMonitorOn();
            this.grace.ManuallyClosed();
        }

        private void Exercise28_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Passes the key upper-cased, so pressing "b" selects profile "B".
            this.grace.ChangeProfile(e.KeyChar.ToString().ToUpper());
        }

        private void Exercise28_Shown(object sender, EventArgs e)
        {
            // Records the first Shown event; later showings leave the flag as it is.
            if (!this.loaded)
            {
                this.loaded = true;
            }
        }

        private void Exercise28_Resize(object sender, System.EventArgs e)
        {
            // Minimizing hides the window, leaving the tray icon as the way back.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Hide();
            }
        }

        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Maximized;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        public void ShowBalloon(string text)
        {
            // Uses "Recognized" as the caption.
            this.ShowBalloon("Recognized", text);
        }
        
        public void ShowBalloon(string caption, string text)
        {
            this.trayIcon.BalloonTipText = text;
            this.trayIcon.BalloonTipTitle = caption;
            this.trayIcon.BalloonTipIcon = ToolTipIcon.Info;
            // Shows the tip with an info icon and a 2000 ms timeout.
            this.trayIcon.ShowBalloonTip(2000);
        }

        private void turnMonitorOffToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.grace.TurnMonitorOff();
        }

        private void suspendModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.grace.GoToSuspendMode();
        }

        private void trayMenu_Opening(object sender, CancelEventArgs e)
        {

        }

        private void personToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddPerson addWindow = new AddPerson();
            // The new window shares this form's Grace and is owned by this form.
            addWindow.Grace = this.Grace;
            addWindow.Show(this);
        }

        private void marriedCoupleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddMarriedCouple addWindow = new AddMarriedCouple();
            addWindow.Grace = this.Grace;
            addWindow.Show(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Mono's NotifyIcon does not join its container, and left to its finalizer it
                // takes the program down at exit.
                this.trayIcon.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tray icon and menu inside components, so Dispose releases them. The menu
        /// holds monitor off, suspend, Add (Person, Married Couple) and Exit, split by two
        /// separators. The form starts minimized until Load maximizes it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Exercise28));
            this.trayIcon = new NotifyIcon(this.components);
            this.trayMenu = new ContextMenuStrip(this.components);
            this.turnMonitorOffToolStripMenuItem = new ToolStripMenuItem();
            this.suspendModeToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.addToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.personToolStripMenuItem = new ToolStripMenuItem();
            this.marriedCoupleToolStripMenuItem = new ToolStripMenuItem();
            this.trayMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // trayIcon
            // 
            this.trayIcon.ContextMenuStrip = this.trayMenu;
            this.trayIcon.Icon = ((Icon)(resources.GetObject("trayIcon.Icon")));
            this.trayIcon.Text = "Grace";
            this.trayIcon.Visible = true;
            // 
            // trayMenu
            // 
            this.trayMenu.Items.AddRange(new ToolStripItem[] {
                this.turnMonitorOffToolStripMenuItem,
                this.suspendModeToolStripMenuItem,
                this.toolStripSeparator2,
                this.addToolStripMenuItem,
                this.toolStripSeparator1,
                this.exitToolStripMenuItem});
            this.trayMenu.Name = "trayMenu";
            this.trayMenu.Size = new Size(153, 126);
            this.trayMenu.Opening += new CancelEventHandler(this.trayMenu_Opening);
            // 
            // turnMonitorOffToolStripMenuItem
            // 
            this.turnMonitorOffToolStripMenuItem.Name = "turnMonitorOffToolStripMenuItem";
            this.turnMonitorOffToolStripMenuItem.Size = new Size(152, 22);
            this.turnMonitorOffToolStripMenuItem.Text = "Turn monitor off";
            this.turnMonitorOffToolStripMenuItem.Click += new EventHandler(this.turnMonitorOffToolStripMenuItem_Click);
            // 
            // suspendModeToolStripMenuItem
            // 
            this.suspendModeToolStripMenuItem.Name = "suspendModeToolStripMenuItem";
            this.suspendModeToolStripMenuItem.Size = new Size(152, 22);
            this.suspendModeToolStripMenuItem.Text = "Suspend mode";
            this.suspendModeToolStripMenuItem.Click += new EventHandler(this.suspendModeToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(149, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(152, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.personToolStripMenuItem,
                this.marriedCoupleToolStripMenuItem});
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new Size(152, 22);
            this.addToolStripMenuItem.Text = "Add";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(149, 6);
            // 
            // personToolStripMenuItem
            // 
            this.personToolStripMenuItem.Name = "personToolStripMenuItem";
            this.personToolStripMenuItem.Size = new Size(152, 22);
            this.personToolStripMenuItem.Text = "Person";
            this.personToolStripMenuItem.Click += new EventHandler(this.personToolStripMenuItem_Click);
            // 
            // marriedCoupleToolStripMenuItem
            // 
            this.marriedCoupleToolStripMenuItem.Name = "marriedCoupleToolStripMenuItem";
            this.marriedCoupleToolStripMenuItem.Size = new Size(152, 22);
            this.marriedCoupleToolStripMenuItem.Text = "Married Couple";
            this.marriedCoupleToolStripMenuItem.Click += new EventHandler(this.marriedCoupleToolStripMenuItem_Click);
            // 
            // Exercise28
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(347, 192);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Exercise28";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Grace";
            this.WindowState = FormWindowState.Minimized;
            this.Load += new EventHandler(this.Exercise28_Load);
            this.Click += new EventHandler(this.Exercise28_Click);
            this.KeyPress += new KeyPressEventHandler(this.Exercise28_KeyPress);
            this.trayMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

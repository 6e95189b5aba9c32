/*
 * Drives the main window, its dialogs and two exercise forms through private members, calling menu
 * clicks and handlers directly. It checks that the monitor item and the tray icon change Grace's
 * monitor flag and the window's visibility, that suspending drops recognition until the resume
 * tick rebuilds it with a new grammar file, that the add-person and married-couple dialogs record
 * entities Plato can then describe, and that the exercises speak the expected text.
 */
using System;
using System.Windows.Forms;
using SpeechLib;
using Xunit;

namespace Grace.Tests {
    public class FormsTests : GraceTest {
        /// <summary>
        /// Showing the form first lets the visibility assertions start from a visible window.
        /// </summary>
        public FormsTests() {
            form.Show();
        }

        /// <summary>
        /// The item is looked up by its private field name and clicked, so its own Click handler
        /// runs as if chosen from the menu.
        /// </summary>
        private void Click(string menuItem) {
            Private.Get<ToolStripMenuItem>(form, menuItem).PerformClick();
        }

        [Fact]
        public void MonitorItemBlanksTheScreenAndTheWindowComesAndGoes() {
            Click("turnMonitorOffToolStripMenuItem");
            Assert.False(Private.Get<bool>(grace, "monitorOn"));
            Assert.True(form.Visible);

            // After this handler the monitor flag is back on and the window is hidden, which the
            // tray double-click then undoes.
            Private.Call(form, "Exercise28_Click", form, EventArgs.Empty);
            Assert.True(Private.Get<bool>(grace, "monitorOn"));
            Assert.False(form.Visible);

            Private.Call(form, "trayIcon_DoubleClick", null, EventArgs.Empty);
            Assert.True(form.Visible);

            // Exit must dispose the form, not just hide it, so it comes last and nothing after it
            // uses form.
            Click("exitToolStripMenuItem");
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void RecognitionIsRebuiltAfterSuspend() {
            // The path is kept before suspending because the resume tick must compile a new
            // grammar file, so a changed name shows recognition was rebuilt, not merely
            // re-enabled.
            var grammar = grace.GrammarFile;
            Click("suspendModeToolStripMenuItem");
            Assert.Null(Private.Get<SpSharedRecoContext>(grace, "recognizer"));

            Private.Call(grace, "ResumeTimer_Tick", null, EventArgs.Empty);
            Assert.Equal(SpeechRecoContextState.SRCS_Enabled, Private.Get<SpSharedRecoContext>(grace, "recognizer").State);
            Assert.NotEqual(grammar, grace.GrammarFile);
        }

        [Fact]
        public void AddPersonDialogAddsThePerson() {
            Click("personToolStripMenuItem");
            // The dialog is taken as the first form owned by the main window, so it must be opened
            // with that owner and be the only owned form.
            var dialog = (AddPerson)form.OwnedForms[0];
            Private.Get<TextBox>(dialog, "txtFirstName").Text = "John";
            Private.Get<TextBox>(dialog, "txtLastName").Text = "Doe";
            Private.Get<TextBox>(dialog, "txtOther1").Text = "Johnny";
            Private.Get<Button>(dialog, "btnAdd").PerformClick();

            Assert.True(dialog.IsDisposed);
            // The question uses the nickname typed into txtOther1, while the reply gives the first
            // and last name.
            Assert.Equal("John Doe is a person.", grace.PlatoInstance.ProcessInput("who is Johnny", false, true));
        }

        [Fact]
        public void AddMarriedCoupleDialogAddsTheCouple() {
            Click("marriedCoupleToolStripMenuItem");
            var dialog = (AddMarriedCouple)form.OwnedForms[0];
            Private.Get<TextBox>(dialog, "txtHusbandFirstName").Text = "Tom";
            Private.Get<TextBox>(dialog, "txtHusbandLastName").Text = "Hill";
            Private.Get<TextBox>(dialog, "txtWifeFirstName").Text = "Eva";
            Private.Get<TextBox>(dialog, "txtWifeLastName").Text = "Hill";
            Private.Get<Button>(dialog, "btnAdd").PerformClick();

            Assert.True(dialog.IsDisposed);
            // The question names the wife first and gives the shared last name once; the expected
            // reply names husband then wife.
            Assert.Equal("Tom and Eva is a married couple.", grace.PlatoInstance.ProcessInput("who is Eva and Tom Hill", false, true));
        }

        [Fact]
        public void Exercise22SaysTheText() {
            var exercise = new Exercise22();
            exercise.Show();
            using (var speaker = new Speaker()) {
                Assert.Equal("SayIt|What is the weather forecast for tomorrow? ",
                             speaker.Said(() => Private.Get<Button>(exercise, "button1").PerformClick()));
            }
        }

        [Fact]
        public void Exercise23SpeaksTheTimeAndTheName() {
            var exercise = new Exercise23();
            exercise.Show();
            Assert.NotNull(Private.Get<SpSharedRecoContext>(exercise, "recognizer"));
            using (var speaker = new Speaker()) {
                // The reply to Rule1 must be a time as two-digit hours and minutes followed by a
                // space, such as 09:05.
                Assert.Matches(@"^SayIt\|\d\d:\d\d $", speaker.Said(() => Private.Call(exercise, "Recognized", 1, 0, SpeechRecognitionType.SRTStandard, new Heard("Rule1", "what time is it"))));
                Assert.Equal("SayIt|Sam ", speaker.Said(() => Private.Call(exercise, "Recognized", 1, 0, SpeechRecognitionType.SRTStandard, new Heard("Rule2", "what is your name"))));
            }
        }
    }
}

/*
 * Checks Grace end to end against the stubbed Plato, speech and mail: grammar compilation at
 * start, the wake word and the DEFAULT, LISTENING and CONFIRMING states, spoken answers with
 * recognition paused meanwhile, profile switching, programs that rebuild the grammar or silence
 * recognition, emailed replies, saving and reloading user data, reloading changed data files, the
 * daily date refresh and the estimated length of speech. Timer handlers are called directly by
 * name so no test waits on a real timer, and Private.Pump is given a condition where the expected
 * state is not reached at once.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Plato.Core;
using Xunit;

namespace Grace.Tests {
    public class GraceTests : GraceTest {
        /// <summary>
        /// The private state field, compared with the DEFAULT, LISTENING and CONFIRMING constants.
        /// </summary>
        private int State {
            get { return Private.Get<int>(grace, "state"); }
        }

        /// <summary>
        /// With remote true and confirm false the stub applies a statement at once rather than
        /// waiting for yes or no.
        /// </summary>
        private string Answer(string question) {
            return grace.PlatoInstance.ProcessInput(question, true, false);
        }

        [Fact]
        public void StartCompilesTheGrammarAndListensWithIt() {
            Assert.Same(grace, form.Grace);
            Assert.Same(grace, Grace.GetInstance());
            // The name carries the compile counter, so each recompilation gives a new path;
            // backslashes are turned to slashes before reading the file.
            Assert.Equal("data\\voice_grammar" + Private.Get<int>(grace, "voiceGrammarCompileCount") + ".cfg", grace.GrammarFile);
            Assert.Contains("<RULE NAME=\"Rule0\" TOPLEVEL=\"ACTIVE\"><P>Grace</P></RULE>", File.ReadAllText(grace.GrammarFile.Replace('\\', '/')));
            Assert.Equal(Grace.DEFAULT, State);
        }

        [Fact]
        public void WakeWordOpensListeningAndAnAnswerIsSpokenWhileRecognitionPauses() {
            // Before the wake word a question is ignored and the state stays DEFAULT.
            Private.Hear(grace, "Rule3", "who is Sam");
            Assert.Equal(Grace.DEFAULT, State);

            Private.Hear(grace, "Rule0", "Grace");
            Assert.Equal(Grace.LISTENING, State);

            using (var speaker = new Speaker()) {
                Assert.Equal("SayIt|Sam Smith is a person. ", speaker.Said(() => Private.Hear(grace, "Rule3", "who is Sam")));
            }
            // While the answer is spoken recognition is disabled, and the pause tick below turns
            // it back on.
            Assert.NotNull(Private.Get<Timer>(grace, "pauseTimer"));
            Assert.Equal(SpeechLib.SpeechRecoContextState.SRCS_Disabled, Private.Get<SpeechLib.SpSharedRecoContext>(grace, "recognizer").State);

            Private.Call(grace, "PauseTimer_Tick", null, EventArgs.Empty);
            Assert.Equal(SpeechLib.SpeechRecoContextState.SRCS_Enabled, Private.Get<SpeechLib.SpSharedRecoContext>(grace, "recognizer").State);
            // The listening timer's tick ends the listening window and drops the state back to
            // DEFAULT.
            Private.Call(grace, "ListeningTimer1_Tick", null, EventArgs.Empty);
            Assert.Equal(Grace.DEFAULT, State);
        }

        [Fact]
        public void StatementWaitsForYesOrNo() {
            Private.Hear(grace, "Rule0", "Grace");
            // A statement heard while listening is held and Grace waits in CONFIRMING; a question
            // heard then gets no answer and leaves the state unchanged.
            Private.Hear(grace, "Rule8", "Buddy is a bird");
            Assert.Equal(Grace.CONFIRMING, State);
            Private.Hear(grace, "Rule3", "who is Sam");
            Assert.Equal(Grace.CONFIRMING, State);
            Private.Hear(grace, "Rule1", "yes");
            // Yes applies the held statement; the return to LISTENING comes later, hence the pump.
            Private.Pump(() => State == Grace.LISTENING);
            Assert.Equal("Buddy is a bird.", Answer("who is Buddy?"));

            Private.Hear(grace, "Rule8", "Rex is a cat");
            Assert.Equal(Grace.CONFIRMING, State);
            Private.Hear(grace, "Rule2", "no");
            Private.Pump(() => State == Grace.LISTENING);
            // No drops the statement, so Rex stays unknown and the stub answers "".
            Assert.Equal("", Answer("who is Rex?"));
        }

        [Fact]
        public void ProfileKeyMovesTheSpeakerLinks() {
            Brain brain = grace.PlatoInstance.Brain;
            try {
                // Profile B must make 'my' a BobExample and stop 'I' being an AliceExample; the
                // finally restores A for later tests, after which 'you' must point to AliceExample
                // and not BobExample.
                grace.ChangeProfile("B");
                Assert.True(brain.Get("'my'").IsA(brain.Get("BobExample")));
                Assert.False(brain.Get("'I'").IsA(brain.Get("AliceExample")));
                Assert.Equal("Bob Example is a person.", Answer("who am I"));
            } finally {
                grace.ChangeProfile("A");
            }
            Assert.True(brain.Get("'you'").IsA(brain.Get("AliceExample")));
            Assert.False(brain.Get("'you'").IsA(brain.Get("BobExample")));
        }

        [Fact]
        public void ProgramsRunAndMusicSilencesRecognition() {
            var grammar = grace.GrammarFile;
            // Syncing iTunes recompiles the grammar, so the file name changes and the new file
            // exists.
            Answer("sync itunes");
            Assert.NotEqual(grammar, grace.GrammarFile);
            Assert.True(File.Exists(grace.GrammarFile.Replace('\\', '/')));

            try {
                // While music plays the wake word is not acted on; stop runs in finally because
                // the stub's music state is static and would carry into later tests.
                Answer("play some music");
                Assert.True(grace.iTunesIsPlaying());
                Private.Hear(grace, "Rule0", "Grace");
                Assert.Equal(Grace.DEFAULT, State);
            } finally {
                Answer("stop the music");
            }
            Private.Hear(grace, "Rule0", "Grace");
            Assert.Equal(Grace.LISTENING, State);
        }

        [Fact]
        public void EmailedReplyIsSpoken() {
            using (var speaker = new Speaker()) {
                // The file name is the entity id; the stub polls the mail folder every second, so
                // Said is called without an action and the file is gone afterwards.
                File.WriteAllText("mail/MaryJones.txt", "I am on my way");
                Assert.Equal("SayIt|Mary has replied. She says I am on my way ", speaker.Said());
            }
            Assert.False(File.Exists("mail/MaryJones.txt"));
        }

        [Fact]
        public void SavedUserDataIsReadAtTheNextStart() {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try {
                Answer("Fido is a dog");
                AddEntity.AddPerson(grace.PlatoInstance.Brain, "Ann", "Lee", "", "", "", true);
                // The save tick writes user data to the Personal folder, where the statement
                // appears as "Fido isa dog".
                Private.Call(grace, "SaveTimer_Tick", null, EventArgs.Empty);
                Assert.Contains("Fido isa dog", File.ReadAllText(Path.Combine(home, "userdata.txt")));

                // A second Grace on the same data folder must read the saved file at start to know
                // both Fido and Ann.
                var next = new Grace("data", new RecordingForm());
                Assert.Equal("Fido is a dog.", next.PlatoInstance.ProcessInput("who is Fido?", true, false));
                Assert.Equal("Ann Lee is a person.", next.PlatoInstance.ProcessInput("who is Ann?", true, false));
            } finally {
                // Both saved files are removed so later starts do not read them.
                File.Delete(Path.Combine(home, "userdata.txt"));
                File.Delete(Path.Combine(home, "userdata_word_mappings.txt"));
            }
        }

        [Fact]
        public void ChangedDataFileIsReloadedWithABalloon() {
            // A private copy of the data folder is used because the test appends to words.txt.
            string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            foreach (var file in Directory.GetFiles("data", "*.txt")) {
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            }
            var reloading = new Grace(data, form);
            var before = reloading.PlatoInstance;

            // With no file changed the tick keeps the same Plato instance.
            Private.Call(reloading, "Timer_Tick", null, EventArgs.Empty);
            Assert.Same(before, reloading.PlatoInstance);

            // Adding a word for SamSmith changes words.txt; the reload shows a balloon naming the
            // file and replaces the Plato instance, whose answer through GraceService.Plato knows
            // Sammy.
            File.AppendAllText(Path.Combine(data, "words.txt"), "'Sammy' SamSmith\n");
            Private.Pump(() => form.Balloons.Count > 0);
            Assert.Equal(new[] { "Reloaded data: words.txt" }, form.Balloons);
            Assert.NotSame(before, reloading.PlatoInstance);
            Assert.Equal("Sam Smith is a person.", GraceService.Plato.ProcessInput("who is Sammy?", true, false));
        }

        [Fact]
        public void NewDayRefreshesTheDate() {
            Brain brain = grace.PlatoInstance.Brain;
            // Today's date is set to a marker: a tick on the same day keeps it, and one after
            // lastDateTime is moved back a day replaces it.
            brain.Get("today").Set("date", brain.GetOrCreate("'yesterday'"));
            Private.Call(grace, "DateTimer_Tick", null, EventArgs.Empty);
            Assert.Equal("'yesterday'", brain.Get("today").Get(brain.Get("date")).Id);

            Private.Set(grace, "lastDateTime", DateTime.Now.AddDays(-1));
            Private.Call(grace, "DateTimer_Tick", null, EventArgs.Empty);
            Assert.NotEqual("'yesterday'", brain.Get("today").Get(brain.Get("date")).Id);
        }

        [Fact]
        public void SpeechLengthFollowsTheWords() {
            // Expected values are written as sums with one term per word where there are several;
            // in the last case the double space must add nothing.
            Assert.Equal(1400, grace.CalculateSpeechLength("2010"));
            Assert.Equal(1200 + 700, grace.CalculateSpeechLength("7:30 am"));
            Assert.Equal(750, grace.CalculateSpeechLength("abc1"));
            Assert.Equal(600 + 180 + 350 + 750, grace.CalculateSpeechLength("5  is four longerwords"));
        }
    }
}

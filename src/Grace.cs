/*
 * Runs a speech-driven assistant: it loads the Plato knowledge files, compiles a voice grammar
 * from the parsed voice commands, and passes each recognized phrase through a three-state machine
 * (DEFAULT, LISTENING, CONFIRMING). Saying "Grace" in DEFAULT starts listening. Later phrases go
 * to PlatoInstance.ProcessInput, whose answer is shown and spoken while a pause timer blocks
 * recognition. Plato's StateChanged event moves to CONFIRMING, where "yes" or "no" is passed to
 * the confirm window. Many WinForms timers share this object's state: they reload data when a
 * file's length changes, return to DEFAULT after silence, turn the monitor off after 15 idle
 * seconds and keep it off, save user data, refresh date entities, suspend the machine at 23:30 and
 * rebuild recognition after resume. The constructor must run InitializeData before
 * InitializeVoiceRecognition, because the latter loads the .cfg file numbered by the compile count
 * that the former sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using log4net;
using Plato;
using Plato.Core;
using Plato.Programs;
using Grace.VoiceCommands;
using Grace.VoiceGrammar;
using System.Text.RegularExpressions;

using ISpeechObjectToken = SpeechLib.ISpeechObjectToken;
using SpeechRecoContextState = SpeechLib.SpeechRecoContextState;
using ISpeechRecoResult = SpeechLib.ISpeechRecoResult;
using SpSharedRecoContext = SpeechLib.SpSharedRecoContext;
using ISpeechObjectTokens = SpeechLib.ISpeechObjectTokens;
using ISpeechRecoGrammar = SpeechLib.ISpeechRecoGrammar;
using System.Runtime.InteropServices;

namespace Grace {
    /// <summary>
    /// Grace's voice recognition and overall process.
    /// </summary>
    public partial class Grace : IMonitorController, IMediaController {
        
        private static ILog log = LogManager.GetLogger(typeof(Grace));
        
        /// <summary>
        /// Values of the state field; ChangeState moves between them and Recognized reads them to
        /// decide what a phrase means.
        /// </summary>
        public const int DEFAULT = 0;
        public const int LISTENING = 1;
        public const int CONFIRMING = 2;

        /// <summary>
        /// Win32 monitor power request: WM_SYSCOMMAND with SC_MONITORPOWER, where lParam -1 turns
        /// the display on, 1 puts it in low power and 2 turns it off.
        /// </summary>
        private const int SC_MONITORPOWER = 0xF170;
        private const uint WM_SYSCOMMAND = 0x0112;
        private const int MONITOR_ON = -1;
        private const int MONITOR_OFF = 2;
        private const int MONITOR_STANDBY = 1;

        /// <summary>
        /// Shared by the standby timer and listeningTimer2, so both idle limits have the same
        /// length.
        /// </summary>
        private const int STANDBY_MONITOR_MILLISECONDS = 15000; // 15 seconds

        private PlatoInstance plato;
        private string dataDirectory;
        
        /// <summary>
        /// Shared recognition context; InitializeVoiceRecognition replaces it and GoToSuspendMode
        /// sets it to null until ResumeTimer_Tick builds a new one.
        /// </summary>
        private SpSharedRecoContext recognizer;
        private ISpeechRecoGrammar grammar;
        
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, 
            IntPtr wParam, IntPtr lParam);

        [DllImport("User32", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

        private int numVoiceFragments;
        private IGraceForm form;

        private Timer timer;
        private Timer pauseTimer;
        private Timer listeningTimer1;
        private Timer listeningTimer2;
        private Timer hibernateTimer;
        private Timer resumeTimer;
        private Timer saveTimer;
        private Timer dateTimer;
        
        private Timer standbyTimer; // if the monitor has been on for a certain amount of time with no interaction, turn the monitor off
        private Timer keepMonitorOffTimer;
        
        /// <summary>
        /// Character count of each data file's contents at the last InitializeData, keyed by file
        /// name; Timer_Tick compares each file's current length on disk against it.
        /// </summary>
        private IDictionary<string, int> fileSizes;
        private IList<VoiceFragment> VoiceFragments;
        
        /// <summary>
        /// Number in the name of the newest compiled grammar file voice_grammarN.cfg; every compile
        /// attempt raises it, so a failed attempt is followed by one that writes to a new file
        /// name.
        /// </summary>
        private int voiceGrammarCompileCount;
        private string recognizedText;
        private string grammarFile;
        
        /// <summary>
        /// One-shot flag: when set, the next RestartStandByTimer call clears it and skips starting
        /// the standby timer.
        /// </summary>
        private bool doNotTurnMonitorOff;
        
        /// <summary>
        /// Set by GoToSuspendMode right before suspending; ResumeTimer_Tick reads and clears it
        /// after wake-up to rebuild recognition.
        /// </summary>
        private static bool goneToSleep = false;
        
        /// <summary>
        /// Time of the last date check that saw a new day; DateTimer_Tick compares only its Day
        /// component.
        /// </summary>
        private DateTime lastDateTime;
        
        private OutputWindow confirmWindow;
        private OutputWindow listeningWindow;
        
        /// <summary>
        /// Current state, one of DEFAULT, LISTENING or CONFIRMING; it starts at 0, which is
        /// DEFAULT.
        /// </summary>
        private int state;
        
        /// <summary>
        /// Most recently constructed instance, returned by GetInstance.
        /// </summary>
        private static Grace instance;
        
        private bool startedITunes;
        
        /// <summary>
        /// False once TurnMonitorOff has gone through; while it stays false,
        /// KeepMonitorOffTimer_Tick keeps re-sending the off message, and TurnMonitorOn sets it
        /// back to true.
        /// </summary>
        private bool monitorOn = true;
        
        /// <summary>
        /// When the last scheduled suspend started; it starts as DateTime.MinValue, so the one-hour
        /// guard in ConsiderHibernating never blocks the first check.
        /// </summary>
        private DateTime lastStandbyDateTime;
        
        /// <summary>
        /// Answer heard in CONFIRMING; ConfirmOperationEnded reads it and resets it to false.
        /// </summary>
        private bool confirmed;
        
        public static Grace GetInstance() {
            return instance;
        }
        
        /// <summary>
        /// Sets up data, grammar and recognizer, then starts the timers and initializes the helper
        /// modules; Email.Initialize receives plato, so it must come after InitializeData.
        /// </summary>
        public Grace(string dataDirectory, IGraceForm form ) {
            instance = this;
            
            form.Grace = this;
            
            // A data directory that doesn't exist relative to the working directory is looked for
            // two levels up, so a name D becomes ..\..\D.
            DirectoryInfo dir = new DirectoryInfo(dataDirectory);
            if (!dir.Exists) {
                dataDirectory = "..\\..\\" + dataDirectory;
            }
            this.dataDirectory = dataDirectory;
            this.form = form;
            
            goneToSleep = false;
            
            // Reset before InitializeData, which compiles the grammar and raises this to 1 when
            // the first attempt succeeds; InitializeVoiceRecognition then loads
            // voice_grammar1.cfg.
            voiceGrammarCompileCount = 0;
            
            InitializeData();
            InitializeVoiceRecognition();
            
            Email.QuestionAnswered += EmailQuestionAnswered;
            
            // Empty window used as the listening indicator and as the handle for monitor power
            // messages; it must exist before the timers that can call TurnMonitorOff or
            // TurnMonitorOn start ticking.
            listeningWindow = new OutputWindow("", "", Color.White, false, 0);
            
            timer = new Timer();
            timer.Interval = 1000; // every 1 second
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();
            
            hibernateTimer = new Timer();
            hibernateTimer.Interval = 1000; // every 1 second
            hibernateTimer.Tick += new EventHandler(HibernateTimer_Tick);
            hibernateTimer.Start();
            
            saveTimer = new Timer();
            saveTimer.Interval = 600000; // every 10 minutes
            saveTimer.Tick += new EventHandler(SaveTimer_Tick);
            saveTimer.Start();
            
            lastDateTime = System.DateTime.Now;
            dateTimer = new Timer();
            dateTimer.Interval = 5000; // every 5 seconds
            dateTimer.Tick += new EventHandler(DateTimer_Tick);
            dateTimer.Start();
            
            resumeTimer = new Timer();
            resumeTimer.Interval = 1000; // 1 second
            resumeTimer.Tick += new EventHandler(ResumeTimer_Tick);
            resumeTimer.Start();
            
            keepMonitorOffTimer = new Timer();
            // While monitorOn is false, each tick re-sends the monitor-off message.
            keepMonitorOffTimer.Interval = 50; // 50 ms
            keepMonitorOffTimer.Tick += new EventHandler(KeepMonitorOffTimer_Tick);
            keepMonitorOffTimer.Start();
            
            // Begins the 15-second countdown to turning the monitor off, as after returning to
            // DEFAULT.
            RestartStandByTimer();
            
            Music.Initialize(this);
            Misc.Initialize(this);
            Google.Initialize(this);
            Email.Initialize(plato);
        }
        
        /// <summary>
        /// Saves user data once more when the object is finalized.
        /// </summary>
        ~Grace() {
            SaveUserData();
            log.Info("Exiting");
        }
        
        public void StartedPlayingPodcast() {
            Volume.SetVolume(Convert.ToInt32(22935.5));
        }
        
        public void StartedPlaying() {
            // When playback starts, any listening session ends and the standby countdown restarts.
            ChangeState(Grace.DEFAULT);
        }
        
        public void StoppedPlayingPodcast() {
            DefaultVolume();
        }
        
        public void DefaultVolume() {
            Volume.SetVolume(13106);
        }
        
        public void Speak(string output) {
            // Resets the volume before speaking, so speech isn't played at the level set by
            // StartedPlayingPodcast.
            DefaultVolume();
            ExpressivoVoice.Speak(output);
        }
        
        /// <summary>
        /// Changes profile.
        /// </summary>
        /// <param name="profileKey">The first part of the label of the profile</param>
        public void ChangeProfile(string profileKey) {
            // Every profile whose description starts with profileKey is handled; the loop does not
            // stop at the first match.
            ISpeechObjectTokens profiles = this.recognizer.Recognizer.GetProfiles("", "");
            foreach (ISpeechObjectToken profile in profiles) {
                if (profile.GetDescription(0).StartsWith(profileKey)) {
                    // turn off while we change profiles
                    this.recognizer.State = SpeechRecoContextState.SRCS_Disabled;
                    
                    // Shows the chosen profile's description for 2000 ms.
                    OutputWindow profileWindow = new OutputWindow("", profile.GetDescription(0), Color.Gray, false, 2000);
                    profileWindow.Show();
                    
                    // Only an actual switch changes the recognizer profile and the brain; choosing
                    // the current profile just logs.
                    if (this.recognizer.Recognizer.Profile.GetDescription(0) != profile.GetDescription(0) ) {
                        log.Info("Switching profile: " + profile.GetDescription(0));
                        this.recognizer.Recognizer.Profile = (SpeechLib.SpObjectToken)profile;
                        
                        // Picks, by the description's prefix, which of the two example entities
                        // 'I', 'my' and 'you' should belong to; the other one is the entity they
                        // are detached from.
                        string matchWord = null, otherWord = null;
                        if (profile.GetDescription(0).StartsWith("Alice")) {
                            matchWord = "AliceExample";
                            otherWord = "BobExample";
                        } else if (profile.GetDescription(0).StartsWith("Bob")) {
                            matchWord = "BobExample";
                            otherWord = "AliceExample";
                        }
                        
                        // change grammar
                        Brain brain = this.plato.Brain;
                        // Old IsA links are removed before the new ones are created, so each of
                        // the three words ends up linked only to the matching entity of the pair.
                        brain.RemoveRelationship(brain.Get("'I'"), brain.IsA, brain.Get(otherWord));
                        brain.RemoveRelationship(brain.Get("'my'"), brain.IsA, brain.Get(otherWord));
                        brain.RemoveRelationship(brain.Get("'you'"), brain.IsA, brain.Get(otherWord));
                        brain.CreateRelationship(brain.Get("'I'"), brain.IsA, brain.Get(matchWord));
                        brain.CreateRelationship(brain.Get("'my'"), brain.IsA, brain.Get(matchWord));
                        brain.CreateRelationship(brain.Get("'you'"), brain.IsA, brain.Get(matchWord));
                    } else {
                        log.Info("Already using profile '" + profile.GetDescription(0) + "'");
                    }
                    
                    string useProfile = this.recognizer.Recognizer.Profile.GetDescription(0);
                    
                    // turn back on
                    this.recognizer.State = SpeechRecoContextState.SRCS_Enabled;
                }
            }
        }
        
        private void SaveUserData() {
            // User data and user word mappings are written to the user's Personal folder, where
            // InitializeData reads them back.
            string userData = this.plato.DumpCoreUserData();
            string userDataMapping = this.plato.DumpUserDefinedEntityToWordMappings();
            
            string myDocuments = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            Util.WriteFile(myDocuments, "userdata.txt", userData);
            Util.WriteFile(myDocuments, "userdata_word_mappings.txt", userDataMapping);
        }
        
        public PlatoInstance PlatoInstance {
            get { return this.plato; }
        }
        
        private void Timer_Tick(object sender, EventArgs eArgs) {
            // Runs every second and compares each data file's length on disk with the character
            // count stored at the last load.
            string[] fileNames = new string[] { "core.txt", "words.txt", "transformations.txt", "rules.txt", "programs.txt", "voice_commands.txt" };
            foreach (string file in fileNames) {
                FileInfo fi = new FileInfo(dataDirectory + "/" + file);
                // Any difference reloads everything, which also rebuilds fileSizes; the loop then
                // checks the remaining files against the new sizes.
                if (fi.Length != this.fileSizes[file]) {
                    // file has changed; reload everything...
                    InitializeData();
                    form.ShowBalloon("Reloaded data", file);
                }
            }
        }
        
        /// <summary>
        /// Reads the six data files and the two optional user files, builds a new PlatoInstance
        /// with its event handlers, parses the voice commands and compiles their grammar; any
        /// failure is logged and shown in a message box rather than thrown.
        /// </summary>
        private void InitializeData() {
            
            string core;
            string userData = "";
            string userDataMapping = "";
            
            try {
                log.Info("Initializing data structures");
                
                core = Util.ReadFile(this.dataDirectory, "core.txt");
                
                string words = Util.ReadFile(this.dataDirectory, "words.txt");
                string transformations = Util.ReadFile(this.dataDirectory, "transformations.txt");
                string rules = Util.ReadFile(this.dataDirectory, "rules.txt");
                string programs = Util.ReadFile(this.dataDirectory, "programs.txt");
                string commands = Util.ReadFile(this.dataDirectory, "voice_commands.txt");
                
                string myDocuments = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                
                // A missing or unreadable user file leaves its empty default, so a first run
                // starts without user data.
                try {
                    userData = Util.ReadFile(myDocuments, "userdata.txt");
                } catch {
                    log.Info("The 'userdata.txt' file couldn't be read from.");
                }
                
                try {
                    userDataMapping = Util.ReadFile(myDocuments, "userdata_word_mappings.txt");
                } catch {
                    log.Info("The 'userdata_word_mappings.txt' file couldn't be read from.");
                }
                
                // A new dictionary is built on each load; Timer_Tick indexes it by the same six
                // names.
                fileSizes = new Dictionary<string, int>();
                fileSizes["core.txt"] = core.Length;
                fileSizes["words.txt"] = words.Length;
                fileSizes["transformations.txt"] = transformations.Length;
                fileSizes["rules.txt"] = rules.Length;
                fileSizes["programs.txt"] = programs.Length;
                fileSizes["voice_commands.txt"] = commands.Length;
                
                // Each load replaces the Plato instance, so the handlers are attached to the new
                // one and GraceService is pointed at it.
                this.plato = new PlatoInstance(core, userData, words, userDataMapping, transformations, rules, programs);
                GraceService.Plato = this.plato;
                this.plato.Brain.TestMode = false;
                // StateChanged is handled as a confirmation request, and ConfirmOperationEnded
                // later settles the pending action with plato.Confirm or plato.Cancel.
                this.plato.RequireConfirmation = true;
                this.plato.StateChanged += new EventHandler(this.StateChanged);
                this.plato.ProgramExecuting += new EventHandler(this.ProgramExecuting);
                this.plato.ProgramExecuted += new EventHandler(this.ProgramExecuted);
                
                // The parsed fragments feed InitializeVoiceGrammar; their count is exposed through
                // NumVoiceFragments.
                this.VoiceFragments = Parser.Parse(commands);
                this.numVoiceFragments = this.VoiceFragments.Count;
                
                InitializeVoiceGrammar();
                
            } catch (Exception e) {
                string message = "An unexpected error occurred initializing Grace:\r\n\r\n" + e.Message;
                log.Error(message, e);
                MessageBox.Show(message, "Error");
            }
        }
        
        /// <summary>
        /// Writes the grammar text built from the brain and voice fragments to voice_grammar.txt,
        /// then runs gc.exe to compile it into voice_grammarN.cfg, where N is the compile count. It
        /// does not load the result; InitializeVoiceRecognition does that.
        /// </summary>
        public void InitializeVoiceGrammar() {
            
            GrammarBuilder builder = new GrammarBuilder(this.plato.Brain);
            string spGrammar = builder.BuildGrammar(this.VoiceFragments);
            
            Util.WriteFile(this.dataDirectory, "voice_grammar.txt", spGrammar);
            
            try {
                Process p = new Process();
                p.EnableRaisingEvents = true;
                
                // gc.exe is looked for in the working directory first, then two levels up.
                p.StartInfo.FileName = "gc.exe";
                FileInfo processFileInfo = new FileInfo(p.StartInfo.FileName);
                if (!processFileInfo.Exists) {
                    p.StartInfo.FileName = "..\\..\\" + p.StartInfo.FileName;
                }
                
                p.StartInfo.UseShellExecute = false;
                // Standard error is redirected so the message from a failed compile can be logged.
                p.StartInfo.RedirectStandardError = true;
                
                this.voiceGrammarCompileCount++;
                
                // Up to nine attempts; each failure raises the count, so the next attempt writes a
                // new output file. Example: voice_grammar1.cfg fails, voice_grammar2.cfg succeeds,
                // and the count stays at 2.
                for (int i = 1; i < 10; i += 1) { 
                    
                    log.Info("Attempt compiling voice grammar to: voice_grammar" + this.voiceGrammarCompileCount + ".cfg");
                    p.StartInfo.Arguments = "/o \"" + dataDirectory + "\\voice_grammar" + this.voiceGrammarCompileCount + ".cfg\" \"" + dataDirectory + "\\voice_grammar.txt\"";
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    
                    p.Start();
                    // Standard error is read to the end before WaitForExit, so the compiler can't
                    // stall on a full error pipe while this waits.
                    string spOutput = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    
                    if (p.ExitCode != 0) {
                        string info = "An error occured compiling the voice recognition grammar: " + spOutput;
                        log.Error(info);
                        
                        this.voiceGrammarCompileCount++;
                    } else {
                        System.Threading.Thread.Sleep(500);
                        break;
                    }
                }
                p.Dispose();
                
            } catch (Exception e) {
                string message = "An error occured compiling the voice recognition grammar: " + e.Message;
                // A failure to run the compiler is rethrown with context; when called from
                // InitializeData, that method's handler shows the message.
                throw new Exception(message, e);
            }
        }
        
        /// <summary>
        /// Listens with the grammar that InitializeVoiceGrammar compiled last. A recognizer it
        /// replaces is switched off first, so one utterance is not handled twice.
        /// </summary>
        private void InitializeVoiceRecognition() {
            // The file name comes from the current compile count, so this must follow a successful
            // InitializeVoiceGrammar.
            this.grammarFile = this.dataDirectory + "\\voice_grammar" + this.voiceGrammarCompileCount + ".cfg";
            if (this.recognizer != null) {
                this.recognizer.State = SpeechRecoContextState.SRCS_Disabled;
            }
            
            this.recognizer = new SpSharedRecoContext();
            // Recognized handles phrases; SoundStart and SoundEnd drive the silence timer while
            // listening.
            this.recognizer.Recognition += new SpeechLib._ISpeechRecoContextEvents_RecognitionEventHandler(Recognized);
            this.recognizer.SoundStart += new SpeechLib._ISpeechRecoContextEvents_SoundStartEventHandler(SoundStart);
            this.recognizer.SoundEnd += new SpeechLib._ISpeechRecoContextEvents_SoundEndEventHandler(SoundEnd);
            
            this.grammar = this.recognizer.CreateGrammar(0);
            this.grammar.CmdLoadFromFile(this.grammarFile, SpeechLib.SpeechLoadOption.SLOStatic);
            this.grammar.CmdSetRuleIdState(0, SpeechLib.SpeechRuleState.SGDSActive);
        }
        
        public string GrammarFile {
            get {
                return this.grammarFile;
            }
        }

        public int NumVoiceFragments {
            get {
                return this.numVoiceFragments;
            }
        }
        
        /// <summary>
        /// Speech starting while listening cancels the short silence timeout; listeningTimer2 keeps
        /// running, so a session still ends after 15 seconds overall.
        /// </summary>
        private void SoundStart(int StreamNumber, object StreamPosition) {
            if (this.state == LISTENING && this.listeningTimer1 != null) {
                this.listeningTimer1.Stop();
                this.listeningTimer1 = null;
            }
            log.Info("SoundStart");
        }
        
        private void SoundEnd(int StreamNumber, object StreamPosition) {
            // While listening, each end of sound restarts listeningTimer1 with its 3000 ms
            // interval.
            if (this.state == LISTENING) {
                // when a sound stops, begin the timer... if the user still doesn't say anything, go back to inactive state 
                StartListeningTimer1(true);
            }
            log.Info("SoundStop");
        }
        
        /// <summary>
        /// Applies the side effects of entering newState and only then stores it, so inside the
        /// LISTENING branch, state still holds the previous state.
        /// </summary>
        public void ChangeState(int newState) {
            if (newState == DEFAULT) {
                StopListening();
                RestartStandByTimer();
                
            } else if (newState == CONFIRMING) {
                
                // CONFIRMING halts both listening timeouts and the standby countdown, whose ticks
                // would otherwise call ChangeState(DEFAULT) during confirmation; the listening
                // window stays up.
                if (this.listeningTimer1 != null) {
                    this.listeningTimer1.Stop();
                    this.listeningTimer1 = null;
                }
                
                if (this.listeningTimer2 != null) {
                    this.listeningTimer2.Stop();
                    this.listeningTimer2 = null;
                }
                
                StopStandbyTimer();
                
            } else if (newState == LISTENING) {
            
                log.Info("Start listening");
                
                TurnMonitorOn();
                
                // Coming from DEFAULT gives a 4000 ms first silence timeout; coming from
                // CONFIRMING or LISTENING gives 3000 ms.
                if (state == DEFAULT) {
                    StartListening(false);
                } else {
                    StartListening(true);
                }
                
                StopStandbyTimer();
            }
            
            this.state = newState;
        }
        
        public bool iTunesIsPlaying() {
            return Music.iTunesIsPlaying();
        }
        
        /// <summary>
        /// Hides and drops the confirm window, settles the pending Plato action from the last yes
        /// or no, then resumes listening and resets confirmed for the next confirmation.
        /// </summary>
        public void ConfirmOperationEnded() {
            
            this.confirmWindow.Hide();
            this.confirmWindow = null;
            
            if (this.confirmed) {
                this.plato.Confirm();
            } else {
                this.plato.Cancel();
            }
            
            this.ChangeState(Grace.LISTENING);
            this.confirmed = false;
        }
        
        /// <summary>
        /// Handles each phrase from the recognizer according to state; phrases are dropped while
        /// the pause timer runs or while iTunesIsPlaying returns true.
        /// </summary>
        private void Recognized(int streamNumber, object streamPosition, SpeechLib.SpeechRecognitionType recognitionType, ISpeechRecoResult result ) {
            if (this.pauseTimer != null) {
                log.Warn("Recognized text but the pause timer is still active.");
                return;
            }
            
            if (iTunesIsPlaying()) {
                log.Info("Recognized text but iTunes is playing; ignoring.");
                return;
            }
            
            string t1 = result.PhraseInfo.Rule.Name;
            // Full phrase text; only exact matches count for "yes", "no" and "Grace".
            this.recognizedText = result.PhraseInfo.GetText( 0, -1,true);
            
            bool yes = false;
            if (this.recognizedText == "yes") {
                yes = true;
            }
            
            bool no = false;
            if (this.recognizedText == "no") {
                no = true;
            }
            
            try {
                
                if (this.state == DEFAULT) {
                    // In DEFAULT, only the wake word "Grace" does anything; every other phrase is
                    // ignored.
                    if (this.recognizedText == "Grace") {
                        ChangeState(LISTENING);
                    } 
                } else if (this.state == LISTENING) {
                    
                    // Stray yes or no answers and a repeated wake word are ignored while
                    // listening.
                    if (yes || no) {
                        return;
                    }
                    
                    log.Info("Text: " + this.recognizedText);
                    
                    if (this.recognizedText == "Grace") {
                        return;
                    }
                    
                    // Plato answers the phrase, which is then capitalized for display, so "what
                    // time is it" becomes "What time is it". An empty phrase makes Substring
                    // throw, and the catch below turns that into DEFAULT and an error window.
                    string output = this.plato.ProcessInput(this.recognizedText, false, true);
                    
                    this.recognizedText = this.recognizedText.Substring(0, 1).ToUpper() + this.recognizedText.Substring(1, this.recognizedText.Length - 1);
                    
                    if (!string.IsNullOrEmpty(output)) {
                        
                        log.Info("Plato output: " + output);
                        
                        // start a timer so that the speech recognizer doesn't pick up what we're saying
                        int length = CalculateSpeechLength(output) + 400;
                        log.Info("Estimated speech length of " + length + " ms");
                        // The pause is at least 1600 ms. Example: "It is 10" estimates 180 + 180 +
                        // 700 = 1060, plus 400 gives 1460, which is raised to 1600.
                        if (length < 1600) {
                            length = 1600;
                        }
                        
                        // While pauseTimer is non-null, every recognition is discarded;
                        // PauseTimer_Tick clears it and re-enables the recognizer.
                        this.pauseTimer = new Timer();
                        this.pauseTimer.Interval = length;
                        this.pauseTimer.Tick += new EventHandler(PauseTimer_Tick);
                        this.pauseTimer.Start();
                        
                        log.Info("Pause listening for " + length + " ms");
                        
                        // The output window stays up for the same time as the pause.
                        OutputWindow outputWindow = new OutputWindow(this.recognizedText, output, Color.Black, false, length);
                        outputWindow.Show();
                        
                        // stop listening, or else we'll get into a loop with Plato's responses
                        StopListening();
                        // The state stays LISTENING; only the timers and listening window stop and
                        // the recognizer is disabled until the pause ends.
                        this.recognizer.State = SpeechRecoContextState.SRCS_Disabled;
                        
                        Speak(output);
                    
                    } else {
                        log.Info("Plato didn't return a response.");
                    }
                    
                } else if (this.state == CONFIRMING) {
                    // In CONFIRMING, only an exact "yes" or "no" matters; the window is told the
                    // result and the answer is kept for ConfirmOperationEnded.
                    if (yes) {
                        log.Info("Confirmed");
                        this.confirmed = true;
                        this.confirmWindow.Confirmed();
                    } else if (no) {
                        log.Info("Canceled");
                        this.confirmed = false;
                        this.confirmWindow.Canceled();
                    }
                }
            } catch (Exception e) {
                // Any failure while handling a phrase returns to DEFAULT and shows a red error
                // window for 3000 ms.
                this.ChangeState(Grace.DEFAULT);
                log.Error("An unexpected error occurred: " + e.Message, e);
                
                OutputWindow errorWindow = new OutputWindow(this.recognizedText, "An unexpected error occurred.", Color.FromArgb(190, 0, 0), false, 3000);
                errorWindow.ResponseFontSize = 36;
                errorWindow.Show();
            }
        } 
        
        /// <summary>
        /// Estimates how many milliseconds speaking the text takes by summing a cost per word: 700
        /// for "am" or "pm", 1200 for a time such as "3:45", 600 for a one-digit number, 250 per
        /// '0' and 450 per other character of a longer integer, 450 per digit and 100 per other
        /// character of mixed words, and 180 to 750 by length for plain words. Example: "3:45 pm"
        /// gives 1200 + 700 = 1900.
        /// </summary>
        public int CalculateSpeechLength(string text) {
            string[] words = text.Split(' ');
            int length = 0;
            foreach (string word in words) {
                // Empty pieces from repeated spaces add nothing.
                if (word != "") {
                    if (word == "am" || word == "pm") {
                        length += 700;
                    } else if (char.IsDigit(word[0]) && word.Contains(":")) {
                        length += 1200;
                    } else {
                        int number;
                        // In integers of two or more characters, each zero costs less: "105" gives
                        // 450 + 250 + 450 = 1150.
                        if (int.TryParse(word, out number)) {
                            if (word.Length == 1) {
                                length += 600;
                            } else {
                                for (int i = 0; i < word.Length; i++) {
                                    if (word[i] == '0') {
                                        length += 250;
                                    } else {
                                        length += 450;
                                    }
                                }
                            }
                        } else if (Regex.Match(word, @"\d", RegexOptions.IgnoreCase).Success) {
                            for (int i = 0; i < word.Length; i++) {
                                if (Char.IsDigit(word[i])) {
                                    length += 450;
                                } else {
                                    length += 100;
                                }
                            }
                        } else if (word.Length <= 2) {
                            length += 180;
                        } else if (word.Length <= 4) {
                            length += 350;
                        } else if (word.Length == 5) {
                            length += 450;
                        } else if (word.Length == 6) {
                            length += 500;
                        } else if (word.Length == 7) {
                            length += 550;
                        } else if (word.Length == 8) {
                            length += 600;
                        } else if (word.Length == 9) {
                            length += 650;
                        } else if (word.Length >= 10) {
                            length += 750;
                        }
                    }
                }
            }
            return length;
        }
        
        /// <summary>
        /// Ends the speaking pause: the listening timers restart with the 3000 ms interval and the
        /// recognizer is switched back on.
        /// </summary>
        private void PauseTimer_Tick(object sender, EventArgs eArgs) {
            this.pauseTimer.Stop();
            this.pauseTimer = null;
            
            log.Info("Resume listening");
            StartListening(true);
            this.recognizer.State = SpeechRecoContextState.SRCS_Enabled;
        }
        
        private void ListeningTimer1_Tick(object sender, EventArgs eArgs) {
            // a few seconds since last voice command
            ChangeState(Grace.DEFAULT);
        }
        
        private void ListeningTimer2_Tick(object sender, EventArgs eArgs) {
            // 15 seconds (or whatever)
            ChangeState(Grace.DEFAULT);
        }
        
        /// <summary>
        /// Replaces any running silence timer; restart picks 3000 ms, otherwise 4000 ms, and the
        /// tick returns to DEFAULT.
        /// </summary>
        private void StartListeningTimer1(bool restart) {
            if (this.listeningTimer1 != null) {
                this.listeningTimer1.Stop();
                this.listeningTimer1 = null;
            }
            
            this.listeningTimer1 = new Timer();
            if (restart) {
                this.listeningTimer1.Interval = 3000;
            } else {
                this.listeningTimer1.Interval = 4000;
            }
            this.listeningTimer1.Tick += new EventHandler(ListeningTimer1_Tick);
            this.listeningTimer1.Start();
        }
        
        /// <summary>
        /// Overall listening limit: STANDBY_MONITOR_MILLISECONDS after listening starts or resumes,
        /// the tick returns to DEFAULT.
        /// </summary>
        private void StartListeningTimer2() {
            if (this.listeningTimer2 != null) {
                this.listeningTimer2.Stop();
                this.listeningTimer2 = null;
            }
            
            this.listeningTimer2 = new Timer();
            this.listeningTimer2.Interval = STANDBY_MONITOR_MILLISECONDS;
            this.listeningTimer2.Tick += new EventHandler(ListeningTimer2_Tick);
            this.listeningTimer2.Start();
        }
        
        /// <summary>
        /// Starts both timeouts and brings the listening window to the front.
        /// </summary>
        private void StartListening(bool restart) {
            StartListeningTimer1(restart);
            StartListeningTimer2();
            
            this.listeningWindow.TopMost = true;
            this.listeningWindow.Show();
        }
        
        /// <summary>
        /// Stops both listening timeouts and hides the listening window; the state is not changed.
        /// </summary>
        private void StopListening() {
            if (this.listeningTimer1 != null) {
                this.listeningTimer1.Stop();
                this.listeningTimer1 = null;
            }
            
            if (this.listeningTimer2 != null) {
                this.listeningTimer2.Stop();
                this.listeningTimer2 = null;
            }
            
            this.listeningWindow.Hide();
        }
        
        /// <summary>
        /// Fires once: the timer is stopped before the monitor is turned off.
        /// </summary>
        private void StandbyTimer_Tick(object sender, EventArgs eArgs) {
            // 15 seconds of no commands at the command prompt
            StopStandbyTimer();
            TurnMonitorOff();
        }
        
        private void StopStandbyTimer() {
            if (standbyTimer != null) {
                standbyTimer.Stop();
                standbyTimer = null;
            }
        }
        
        /// <summary>
        /// Starts a fresh 15-second countdown, unless DoNotTurnMonitorOff was called since the last
        /// restart; in that case this one restart is skipped and the flag is cleared.
        /// </summary>
        private void RestartStandByTimer() {
            if (doNotTurnMonitorOff) {
                doNotTurnMonitorOff = false;
                return;
            }
            
            StopStandbyTimer();
            standbyTimer = new Timer();
            standbyTimer.Interval = STANDBY_MONITOR_MILLISECONDS;
            standbyTimer.Tick += new EventHandler(StandbyTimer_Tick);
            standbyTimer.Start();
        }
        
        /// <summary>
        /// Stops the current countdown and makes the next RestartStandByTimer a no-op.
        /// </summary>
        public void DoNotTurnMonitorOff() {
            doNotTurnMonitorOff = true;
            StopStandbyTimer();
        }

        /// <summary>
        /// Turns the display off through the listening window's handle, unless iTunesIsPlaying
        /// returns true, in which case monitorOn is left unchanged.
        /// </summary>
        public void TurnMonitorOff() {
            
            if (iTunesIsPlaying()) {
                log.Info("Not turning the monitor off since iTunes is playing.");
                return;
            }
            
            if (monitorOn) {
                log.Info("Turning the monitor off");
            }
            
            // The main form is re-shown maximized only on the change from on to off; the repeated
            // calls from KeepMonitorOffTimer_Tick skip this.
            if (monitorOn) {
                
                // hack... but this keeps the screen black if we turn the monitor back on
                ((Form)form).Hide();
                
                ((Form)form).WindowState = FormWindowState.Maximized;
                ((Form)form).Show();
            }
            
            // Once this is false, KeepMonitorOffTimer_Tick calls this method every 50 ms until
            // TurnMonitorOn runs.
            monitorOn = false;
            
            // monitor (not system) off
            SendMessage(this.listeningWindow.Handle, WM_SYSCOMMAND, (IntPtr) SC_MONITORPOWER, (IntPtr) MONITOR_OFF);
        }
        
        /// <summary>
        /// Runs whenever listening starts; setting monitorOn ends the 50 ms keep-off loop.
        /// </summary>
        public void TurnMonitorOn() {
            if (!monitorOn) {
                log.Info("Turning the monitor on");
            }
            
            monitorOn = true;
            
            // monitor (not system) on
            SendMessage(this.listeningWindow.Handle, WM_SYSCOMMAND, (IntPtr) SC_MONITORPOWER, (IntPtr) MONITOR_ON);
        }
        
        private void HibernateTimer_Tick(object sender, EventArgs eArgs) {
            ConsiderHibernating();
        }
        
        /// <summary>
        /// Runs every second: at 23:30 the machine is suspended, and the one-hour guard on
        /// lastStandbyDateTime keeps the remaining ticks of that minute, and any within the hour,
        /// from suspending again.
        /// </summary>
        private void ConsiderHibernating() {

            DayOfWeek dayOfWeek = System.DateTime.Now.DayOfWeek;
            
            bool isWeekday = false;
            if (dayOfWeek == DayOfWeek.Monday || dayOfWeek == DayOfWeek.Tuesday || dayOfWeek == DayOfWeek.Wednesday || dayOfWeek == DayOfWeek.Thursday || dayOfWeek == DayOfWeek.Friday) {
                isWeekday = true;
            }
            
            System.DateTime now = System.DateTime.Now;
            
            if (Math.Abs(this.lastStandbyDateTime.Subtract(now).TotalHours) < 1) {
                return;
            }
            
            if (isWeekday && now.Hour == 23 && now.Minute == 30) {
                lastStandbyDateTime = now;
                GoToSuspendMode();
            } else if (!isWeekday && now.Hour == 23 && now.Minute == 30) {
                lastStandbyDateTime = now;
                GoToSuspendMode();
            }
        }
        
        /// <summary>
        /// Stops listening and the standby countdown, disables and drops the recognizer, stops
        /// playback if it is playing, waits five seconds, sets goneToSleep and requests a forced
        /// suspend; ResumeTimer_Tick rebuilds recognition afterwards.
        /// </summary>
        public void GoToSuspendMode() {
            log.Info("Going to suspend mode");
            StopListening();
            StopStandbyTimer();
            
            this.recognizer.State = SpeechRecoContextState.SRCS_Disabled;
            grammar = null;
            recognizer = null;
            
            // A failure to stop playback is only logged, so suspending still goes ahead.
            if (Music.iTunesIsRunning()) {
                if (Music.iTunesIsPlaying()) {
                    try {
                        Music.Stop();
                    } catch {
                        log.Error("An error occurred trying to stop iTunes.");
                    }
                }
            }
            
            System.Threading.Thread.Sleep(5000);
            goneToSleep = true;
            Application.SetSuspendState( PowerState.Suspend, true, true );
        }
        
        private void SaveTimer_Tick(object sender, EventArgs eArgs) {
            SaveUserData();
        }
        
        private void KeepMonitorOffTimer_Tick(object sender, EventArgs eArgs) {
            if (!monitorOn) {
                TurnMonitorOff(); // don't want the user to accidentally move the mouse and to turn the monitor back on
            }
        }
        
        /// <summary>
        /// Runs every second: after a suspend, it recompiles the grammar to a new numbered file and
        /// builds a new recognizer, then clears the flag.
        /// </summary>
        private void ResumeTimer_Tick(object sender, EventArgs eArgs) {
            if (goneToSleep) {
                InitializeVoiceGrammar();
                InitializeVoiceRecognition();
            }
            goneToSleep = false;
        }
        
        public void ManuallyClosed() {
            StopStandbyTimer();
        }
        
        /// <summary>
        /// Runs every 5 seconds and compares only the day of the month, so moving to the next day
        /// updates Plato's date entities once.
        /// </summary>
        private void DateTimer_Tick(object sender, EventArgs eArgs) {
            if (lastDateTime.Day != System.DateTime.Now.Day) {
                // update the date entities
                log.Info("Updating the date/time entities");
                this.plato.Brain.UpdateDateTime();
                lastDateTime = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Plato's StateChanged is treated as a request to confirm the last phrase: the state goes
        /// to CONFIRMING, the listening window stops being topmost, and a green confirm window
        /// shows the phrase, after FixAn, for 5000 ms.
        /// </summary>
        private void StateChanged(object sender, EventArgs e) {
            
            log.Info("Require confirmation: " + this.recognizedText);
            
            this.ChangeState(CONFIRMING);
            listeningWindow.TopMost = false;
            
            this.confirmWindow = new OutputWindow("", Plato.Core.Util.FixAn(this.recognizedText), Color.Green, true, 5000);
            this.confirmWindow.Show();
        }
        
        /// <summary>
        /// Shows the program's description for 2500 ms above the listening window; Refresh paints
        /// it right away.
        /// </summary>
        private void ProgramExecuting(object sender, EventArgs e) {
            ProgramEventArgs args = (ProgramEventArgs)e;
            OutputWindow programWindow = new OutputWindow("", args.Program.Description, Color.Gray, false, 2500);
            listeningWindow.TopMost = false;
            programWindow.Show();
            programWindow.Refresh();
        }
        
        /// <summary>
        /// After the program aliased itunes_sync runs, the grammar is recompiled from the current
        /// brain and the recognizer is reloaded.
        /// </summary>
        private void ProgramExecuted(object sender, EventArgs e) {
            ProgramEventArgs args = (ProgramEventArgs)e;
            
            if (args.Program.FunctionAlias == "itunes_sync") {
                InitializeVoiceGrammar();
                InitializeVoiceRecognition();
            }
        }
        
        /// <summary>
        /// Speaks and shows an email reply as "&lt;first name&gt; has replied. He says
        /// &lt;answer&gt;", using She when the person the pending question went to isn't a male
        /// entity; it speaks without the volume reset that Speak does.
        /// </summary>
        private void EmailQuestionAnswered(object sender, EventArgs args) {
            
            QuestionAnsweredEventArgs qargs = (QuestionAnsweredEventArgs)args;
            
            IEntity to = qargs.PendingQuestion.To;
            
            string output = Plato.Core.Util.UnWord(to.Get(plato.Brain.Get("first_name")).Id) + " has replied. ";
            if (to.IsA(plato.Brain.Get("male"))) {
                output += "He ";
            } else {
                output += "She ";
            }
            output = output + "says " + qargs.Answer;
            
            ExpressivoVoice.Speak(output);
            
            OutputWindow replyWindow = new OutputWindow("", output);
            replyWindow.Show();
        }
        
    } // end Grace class
    
}

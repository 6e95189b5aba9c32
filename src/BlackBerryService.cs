/*
 * Receives an uploaded audio recording over TCP, turns it into text with two external programs and
 * answers with the result of running that text as a command. A listener thread gives each
 * connection its own thread, which reads until an "<EOF>" marker, saves the bytes as an .amr file,
 * converts them to a WAV and then raises processFlag. A Forms timer polling every 100 ms picks up
 * that flag and runs the recognizer, whose events execute the text through the shared Plato
 * instance and write the reply to activeClient. When Plato reports a state change, the connection
 * stays open for a "yes" or "no" reply that confirms or drops the operation.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using log4net;
using log4net.Config;
using Plato;
using Timer = System.Windows.Forms.Timer;

namespace Grace {
    public class BlackBerryService {
        /// <summary>
        /// Fixed TCP port; the listener binds it on every local address.
        /// </summary>
        private const int port = 8082;

        private TcpListener tcpListener;
        private Thread listenThread;
        /// <summary>
        /// Set from tcpClient once a full message has arrived; SendResponse writes to this
        /// connection and closes it.
        /// </summary>
        private TcpClient activeClient;

        private WavRecognizer wavRecognizer;

        private bool recognized;
        private Timer timer;
        private Timer timeout;

        /// <summary>
        /// Set by the client thread after conversion succeeds and cleared by Timer_Tick, which then
        /// hands the WAV to recognition.
        /// </summary>
        private bool processFlag = false;

        // Used as persisted variables
        private TcpClient tcpClient;
        private NetworkStream clientStream;

        /// <summary>
        /// Static, so every instance shares it. StateChanged sets it; it is cleared on each new
        /// connection, at the start of ProcessWav and Execute, and after a yes/no answer.
        /// </summary>
        private static bool stateChangedFlag;

        public BlackBerryService() {
            // Polls processFlag every 100 ms, so recognition starts from the timer's message loop
            // rather than on the client thread.
            this.timer = new Timer();
            this.timer.Interval = 100;
            this.timer.Tick += new EventHandler(this.Timer_Tick);
            this.timer.Start();

            // start listener
            this.tcpListener = new TcpListener(IPAddress.Any, port);
            // A background thread, so the blocking accept loop does not keep the process alive at
            // exit.
            this.listenThread = new Thread(new ThreadStart(ListenForClients));
            this.listenThread.IsBackground = true;
            this.listenThread.Start();
        }

        private void ListenForClients() {
            this.tcpListener.Start();

            //blocks until a client has connected to the server
            while (true) {
                TcpClient client = this.tcpListener.AcceptTcpClient();
                // A new connection resets the confirmation state and the recognized flag left by
                // the previous request.
                stateChangedFlag = false;
                this.recognized = false;

                //create a thread to handle communication
                //with connected client
                Thread clientThread = new Thread(new ParameterizedThreadStart(HandleClient));
                clientThread.Start(client);
            }
        }

        private void HandleClient(object client) {
            // Each connection overwrites the tcpClient and clientStream fields that GetData reads
            // from.
            this.tcpClient = (TcpClient)client;
            this.clientStream = this.tcpClient.GetStream();

            this.GetData();
        }

        private void GetData() {
            byte[] data = new byte[65536];
            int totalBytesRead = 0;
            int bytesRead;
            bool done;

            do {
                bytesRead = 0;
                // Keeps at least 4096 free bytes before each read by doubling the buffer. For
                // example, with 62000 bytes stored, 62000 + 4096 > 65536, so it grows to 131072.
                if (totalBytesRead + 4096 > data.Length) {
                    Array.Resize(ref data, data.Length * 2);
                }
                try {
                    //blocks until a client sends a message
                    bytesRead = this.clientStream.Read(data, totalBytesRead, 4096);
                    totalBytesRead += bytesRead;
                }
                catch {
                    //a socket error has occured
                    this.tcpClient.Close();
                    return;
                }

                if (bytesRead == 0) {
                    //the client has disconnected from the server
                    this.tcpClient.Close();
                    return;
                } //end if

                //message has successfully been received
                done = false;
                // The message ends when the bytes so far end with "<EOF>". For example, "abc<EOF>"
                // gives 8 bytes; the last five match, the count drops to 3, and only "abc" is
                // passed on. The marker is checked only at the end of the data after each read.
                if (totalBytesRead >= 5 && data[totalBytesRead - 1] == '>' && data[totalBytesRead - 2] == 'F' && data[totalBytesRead - 3] == 'O' && data[totalBytesRead - 4] == 'E' && data[totalBytesRead - 5] == '<') {
                    done = true;
                    totalBytesRead -= 5;
                }
            } while (!done);

            this.activeClient = this.tcpClient;
            this.ProcessQuery(data, totalBytesRead);
        }

        private void ProcessQuery(byte[] data, int bytes) {
            // In confirmation mode the first bytes are checked for "yes" or "no"; any other data
            // falls through and is handled as a new audio upload.
            if (stateChangedFlag) {
                // Looks like we're in confirmation/cancel mode. Check for "yes" or "no"
                if (data[0] == 'y' && data[1] == 'e' && data[2] == 's') {
                    // Confirm. Needs to be tested
                    stateChangedFlag = false;

                    PlatoInstance plato = Grace.GetInstance().PlatoInstance;
                    // Confirms the pending operation on the shared Plato instance, then replies
                    // "Done" and closes the connection.
                    plato.Confirm();

                    this.SendResponse("Done", true);
                    return;
                }
                else if (data[0] == 'n' && data[1] == 'o') {
                    // Deny/cancel. Needs to be tested
                    stateChangedFlag = false;
                    // A "no" sends an empty reply and closes the connection without calling
                    // Confirm.
                    this.SendResponse("", true);
                    return;
                }
            }
            try {
                // Cleared first, so the polling timer cannot start recognition before this
                // upload's WAV is ready.
                this.processFlag = false;
                Guid guid = Guid.NewGuid();
                string filename = guid.ToString();
                // The upload name is the GUID text without its first and last character, plus
                // ".amr", so each request writes its own file.
                filename = filename.Substring(1, filename.Length - 2) + ".amr";
                string wavFilename = "gracemobile.wav";
                // Every request uses the same WAV name, so the previous one is deleted before
                // converting.
                if ((new FileInfo("C:\\Temp\\" + wavFilename)).Exists) {
                    (new FileInfo("C:\\Temp\\" + wavFilename)).Delete();
                }
                string dir = "C:\\Temp\\";

                Util.WriteFile(dir, filename, data, bytes);
                this.ConvertFile(dir + filename, dir + wavFilename);
                // Raised only after the write and the conversion return without an exception;
                // Timer_Tick then runs recognition on the WAV.
                this.processFlag = true;
            }
            catch (Exception ex) {
                // Write or conversion failures go back as "ERROR: " plus the message and close the
                // connection. A running timeout is stopped so it sends no second reply.
                this.SendResponse("ERROR: " + ex.Message, true);
                if (this.timeout != null) {
                    this.timeout.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Appends character code 4 after the UTF-8 text to end the reply. With close false the
        /// connection stays open for a further message.
        /// </summary>
        private void SendResponse(string response, bool close) {
            // convert response to a stream of 8-bit characters
            byte[] buffer = Encoding.UTF8.GetBytes(response + ((char)4));
            NetworkStream clientStream = this.activeClient.GetStream();
            clientStream.Write(buffer, 0, buffer.Length);
            if (close) {
                this.activeClient.Close();
            }
        }

        /// <summary>
        /// Clears the flag before starting, so one upload triggers one recognition run.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs eArgs) {
            if (this.processFlag) {
                this.processFlag = false;
                this.ProcessWav("gracemobile.wav");
            }
        }

        /// <summary>
        /// Runs the converter with the input and output paths as arguments and waits for it. Exit
        /// code 1 counts as success; any other code, or a failure to start, becomes an exception
        /// prefixed with the conversion message.
        /// </summary>
        public void ConvertFile(string filename, string wavFilename) {
            try {
                Process retroCode = new Process();

                retroCode.EnableRaisingEvents = true;
                retroCode.StartInfo.WorkingDirectory = "C:\\RetroCode";
                retroCode.StartInfo.FileName = "C:\\RetroCode\\code.exe";
                (new FileInfo(retroCode.StartInfo.FileName)).Exists.ToString();
                retroCode.StartInfo.UseShellExecute = false;
                retroCode.StartInfo.RedirectStandardError = true;
                retroCode.StartInfo.Arguments = filename + " " + wavFilename;
                retroCode.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                retroCode.Start();
                // Reading all of the redirected standard error before WaitForExit keeps the child
                // from blocking on a full pipe.
                retroCode.StandardError.ReadToEnd();
                retroCode.WaitForExit();
                if (retroCode.ExitCode != 1) {
                    throw new Exception("RetroCode returned an error code: " + retroCode.ExitCode);
                }
                retroCode.Dispose();
            }
            catch (Exception ex) {
                string s = "An error occured converting the audio file to a WAV: " + ex.Message;
                throw new Exception(s, ex);
            }
        }

        /// <summary>
        /// Starts a 7-second timeout, then runs the recognizer program on the WAV with Grace's
        /// grammar file and fragment count. Its standard-error text goes to a WavRecognizer;
        /// Recognition, Done or Timeout_Tick then sends the reply and stops the timeout.
        /// </summary>
        public void ProcessWav(string wavFilename) {
            this.timeout = new Timer();
            this.timeout.Interval = 7000;
            this.timeout.Tick += new EventHandler(this.Timeout_Tick);
            this.timeout.Start();

            stateChangedFlag = false;
            try {
                Process malcolm = new Process();

                malcolm.EnableRaisingEvents = true;
                malcolm.StartInfo.FileName = "CommandLineRecognizer.exe";
                // Looks for the recognizer in the working directory first, then two directories
                // up.
                FileInfo file = new FileInfo(malcolm.StartInfo.FileName);
                if (!file.Exists) {
                    malcolm.StartInfo.FileName = "../../CommandLineRecognizer.exe";
                }

                malcolm.StartInfo.UseShellExecute = false;
                malcolm.StartInfo.RedirectStandardError = true;
                malcolm.StartInfo.Arguments = "C:\\Temp\\" + wavFilename + " \"" + Grace.GetInstance().GrammarFile + "\" " + Grace.GetInstance().NumVoiceFragments;
                malcolm.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                malcolm.Start();
                // The recognizer's result is read from its standard error, not from standard
                // output.
                string test = malcolm.StandardError.ReadToEnd();
                malcolm.WaitForExit();
                malcolm.Dispose();

                this.wavRecognizer = new WavRecognizer();
                this.wavRecognizer.Recognition += new EventHandler(this.Recognition);
                this.wavRecognizer.Done += new EventHandler(this.Done);
                this.wavRecognizer.Recognize(test);
            }
            catch (Exception ex) {
                // On failure the error is sent, and the timeout is stopped and dropped so it
                // cannot fire later.
                this.SendResponse("ERROR: " + ex.Message, true);
                this.timeout.Enabled = false;
                this.timeout = null;
            }
        }

        /// <summary>
        /// Marks the request recognized, stops the timeout and executes the text. Without a state
        /// change, the reply closes the connection. With one, ":confirm:" plus the text goes out on
        /// the open connection, and GetData blocks on this thread until the client answers;
        /// ProcessQuery then handles the yes/no.
        /// </summary>
        private void Recognition(object sender, EventArgs eventArgs) {
            WavRecognizer.RecognitionEventArgs args = eventArgs as WavRecognizer.RecognitionEventArgs;
            this.recognized = true;
            this.timeout.Enabled = false;
            this.timeout = null;
            string recognizedString = args.RecognizedString;
            string response = this.Execute(recognizedString);
            if (!stateChangedFlag) {
                this.SendResponse(response, true);
                this.CleanUpRecognizer();
            }
            else {
                // This if statement is used as a way of getting an asynchronous-like response
                // from the client, although this isn't currently really used.
                this.SendResponse(":confirm:" + recognizedString, false);
                this.CleanUpRecognizer();
                // Wait for response
                this.GetData();
            }
        }

        /// <summary>
        /// If no Recognition event came first, the client gets "What?" and the timeout is stopped.
        /// </summary>
        private void Done(object sender, EventArgs eventArgs) {
            if (!this.recognized) {
                this.SendResponse("What?", true);
                this.timeout.Enabled = false;
                this.timeout = null;
            }
            this.CleanUpRecognizer();
        }

        private void CleanUpRecognizer() {
        }

        /// <summary>
        /// Fires 7 seconds after ProcessWav if no result has stopped it, replying "Timed out." and
        /// closing the connection.
        /// </summary>
        private void Timeout_Tick(object sender, EventArgs eArgs) {
            this.timeout.Enabled = false;
            this.timeout = null;
            this.SendResponse("Timed out.", true);
            this.CleanUpRecognizer();
        }

        /// <summary>
        /// Attached to Plato only while Execute runs ProcessInput, so it records whether that input
        /// changed state.
        /// </summary>
        private void StateChanged(object sender, EventArgs e) {
            stateChangedFlag = true;
        }
        /// <summary>
        /// Runs the text through Plato and normalizes the reply. An empty reply becomes "?" for
        /// questions (ending in "?" or starting with "what" or "where", in any case), "Done" if
        /// Plato raised a state change, and otherwise stays empty. A non-question reply of
        /// "Nothing" becomes "Done". Exceptions become "ERROR: " plus the message.
        /// </summary>
        public string Execute(string commandOrQuery) {
            PlatoInstance plato = Grace.GetInstance().PlatoInstance;
            string response;

            try {
                plato.StateChanged2 += new EventHandler(this.StateChanged);
                stateChangedFlag = false;

                try {
                    response = plato.ProcessInput(commandOrQuery, true, true);
                }
                finally {
                    // Removing a new delegate for the same method and target detaches the handler
                    // added above; the finally block does this even when ProcessInput throws.
                    plato.StateChanged2 -= new EventHandler(this.StateChanged);
                }
                if (String.IsNullOrEmpty(response)) {
                    if (commandOrQuery.EndsWith("?") || commandOrQuery.ToLower().StartsWith("what") || commandOrQuery.ToLower().StartsWith("where")) {
                        response = "?";
                    }
                    else if (stateChangedFlag) {
                        response = "Done";
                    }
                    else {
                        response = "";
                    }
                }
                else {
                    if (!commandOrQuery.EndsWith("?") && !commandOrQuery.ToLower().StartsWith("what") && !commandOrQuery.ToLower().StartsWith("where") && response == "Nothing") {
                        response = "Done";
                    }
                }
            }
            catch (Exception ex) {
                response = "ERROR: " + ex.Message;
            }

            return response;
        }
    }
}

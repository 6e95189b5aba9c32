using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SpeechLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Grace.Tests {
    /// <summary>
    /// The main window as Program creates it, remembering the balloons Grace shows.
    /// </summary>
    public class RecordingForm : Exercise28, IGraceForm {
        public readonly List<string> Balloons = new List<string>();

        void IGraceForm.ShowBalloon(string text) {
            Balloons.Add(text);
        }

        void IGraceForm.ShowBalloon(string caption, string text) {
            Balloons.Add(caption + ": " + text);
        }
    }

    /// <summary>
    /// Grace over the shipped data with its main window, as Program creates them.
    /// </summary>
    public abstract class GraceTest : IDisposable {
        protected readonly RecordingForm form = new RecordingForm();
        protected readonly Grace grace;

        protected GraceTest() {
            grace = new Grace("data", form);
        }

        /// <summary>
        /// Grace's timers still use the window; only its tray icon goes, as it does at exit.
        /// </summary>
        public void Dispose() {
            Private.Get<NotifyIcon>(form, "trayIcon").Dispose();
        }
    }

    /// <summary>
    /// What the recognizer hands Recognized for one phrase.
    /// </summary>
    class Heard : ISpeechRecoResult, ISpeechPhraseInfo, ISpeechPhraseRule {
        private readonly string text;

        public Heard(string rule, string text) {
            Name = rule;
            this.text = text;
        }

        public ISpeechPhraseInfo PhraseInfo { get { return this; } }
        public ISpeechPhraseRule Rule { get { return this; } }
        public string Name { get; private set; }

        public string GetText(int StartElement, int Elements, bool UseReplacements) {
            return text;
        }
    }

    static class Private {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Call(object target, string method, params object[] args) {
            var type = target.GetType();
            while (type.GetMethod(method, Flags) == null) {
                type = type.BaseType;
            }
            try {
                return type.GetMethod(method, Flags).Invoke(target, args);
            } catch (TargetInvocationException e) {
                throw e.InnerException;
            }
        }

        private static FieldInfo Field(object target, string field) {
            var type = target.GetType();
            while (type.GetField(field, Flags) == null) {
                type = type.BaseType;
            }
            return type.GetField(field, Flags);
        }

        public static T Get<T>(object target, string field) {
            return (T)Field(target, field).GetValue(target);
        }

        public static void Set(object target, string field, object value) {
            Field(target, field).SetValue(target, value);
        }

        /// <summary>
        /// Runs the window messages and timers until the condition holds, for 5 seconds at most.
        /// </summary>
        public static void Pump(Func<bool> until) {
            for (int i = 0; i < 100 && !until(); i++) {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            Assert.True(until());
        }

        public static void Hear(Grace grace, string rule, string text) {
            Call(grace, "Recognized", 1, 0, SpeechRecognitionType.SRTStandard, new Heard(rule, text));
        }
    }

    /// <summary>
    /// Stands where the Expressivo server listens and returns the first line said to it, once the
    /// speaker has closed its connection.
    /// </summary>
    class Speaker : IDisposable {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 17024);

        public Speaker() {
            listener.Start();
        }

        public string Said(Action speak = null) {
            if (speak != null) {
                speak();
            }
            var accept = listener.AcceptTcpClientAsync();
            Private.Pump(() => accept.IsCompleted);
            var buffer = new byte[4096];
            var stream = accept.Result.GetStream();
            var text = "";
            stream.ReadTimeout = 5000;
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
                text += Encoding.UTF8.GetString(buffer, 0, read);
            }
            accept.Result.Close();
            return text.Substring(0, text.Length - 2);
        }

        public void Dispose() {
            listener.Stop();
        }
    }
}

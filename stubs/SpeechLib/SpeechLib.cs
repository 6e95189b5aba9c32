// Stand-in for SAPI's SpeechLib, the Windows shared speech recognizer. Its microphone is the
// program's standard input: each line is one utterance, heard by every live recognition context
// and matched against the SAPI XML grammar that the context loaded. The speech profiles are the
// lines of profiles.txt beside the program; the first is the current one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace SpeechLib {
    /// <summary>
    /// Every event here reports stream number 1 at position 0, where SAPI passes the real stream
    /// and audio position, and SoundStart and SoundEnd fire back to back for each line before any
    /// match is tried.
    /// </summary>
    public enum SpeechRecoContextState { SRCS_Disabled = 0, SRCS_Enabled = 1 }

    public enum SpeechRecognitionType { SRTStandard = 0 }

    public enum SpeechRuleState { SGDSInactive = 0, SGDSActive = 1 }

    public enum SpeechLoadOption { SLOStatic = 0, SLODynamic = 1 }

    public delegate void _ISpeechRecoContextEvents_RecognitionEventHandler(int StreamNumber, object StreamPosition, SpeechRecognitionType RecognitionType, ISpeechRecoResult Result);

    public delegate void _ISpeechRecoContextEvents_SoundStartEventHandler(int StreamNumber, object StreamPosition);

    public delegate void _ISpeechRecoContextEvents_SoundEndEventHandler(int StreamNumber, object StreamPosition);

    public interface ISpeechRecoResult {
        ISpeechPhraseInfo PhraseInfo { get; }
    }

    public interface ISpeechPhraseInfo {
        ISpeechPhraseRule Rule { get; }
        string GetText(int StartElement, int Elements, bool UseReplacements);
    }

    public interface ISpeechPhraseRule {
        string Name { get; }
    }

    public interface ISpeechObjectToken {
        string GetDescription(int Locale);
    }

    public interface ISpeechObjectTokens : IEnumerable {
    }

    public interface ISpeechRecoGrammar {
        void CmdLoadFromFile(string FileName, SpeechLoadOption LoadOption);
        void CmdSetRuleIdState(int RuleId, SpeechRuleState State);
    }

    public class SpObjectToken : ISpeechObjectToken {
        private readonly string description;

        internal SpObjectToken(string description) {
            this.description = description;
        }

        public string GetDescription(int Locale) {
            return description;
        }
    }

    public class SpSharedRecognizer {
        private static readonly List<SpObjectToken> profiles;
        private static SpObjectToken profile;

        private class ObjectTokens : List<SpObjectToken>, ISpeechObjectTokens {
        }

        static SpSharedRecognizer() {
            var lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "profiles.txt"));
            profiles = lines.Where(l => l.Trim() != "").Select(l => new SpObjectToken(l.Trim())).ToList();
            profile = profiles[0];
        }

        /// <summary>
        /// Both attribute filters are ignored and every profile is returned, unlike SAPI, which
        /// returns only the tokens matching the required attributes.
        /// </summary>
        public ISpeechObjectTokens GetProfiles(string RequiredAttributes, string OptionalAttributes) {
            var tokens = new ObjectTokens();
            tokens.AddRange(profiles);
            return tokens;
        }

        public SpObjectToken Profile {
            get { return profile; }
            set { profile = value; }
        }
    }

    public class SpSharedRecoContext {
        private static readonly List<SpSharedRecoContext> contexts = new List<SpSharedRecoContext>();
        private static Thread microphone;

        private readonly SynchronizationContext thread = SynchronizationContext.Current;
        private Grammar grammar;

        public SpSharedRecoContext() {
            State = SpeechRecoContextState.SRCS_Enabled;
            Recognizer = new SpSharedRecognizer();
            lock (contexts) {
                contexts.Add(this);
                if (microphone == null) {
                    microphone = new Thread(Listen);
                    microphone.IsBackground = true;
                    microphone.Start();
                }
            }
        }

        public event _ISpeechRecoContextEvents_RecognitionEventHandler Recognition;
        public event _ISpeechRecoContextEvents_SoundStartEventHandler SoundStart;
        public event _ISpeechRecoContextEvents_SoundEndEventHandler SoundEnd;

        public SpeechRecoContextState State { get; set; }

        public SpSharedRecognizer Recognizer { get; private set; }

        /// <summary>
        /// GrammarId is ignored, and each call replaces the one grammar this context listens with,
        /// where SAPI lets a context hold several grammars at once.
        /// </summary>
        public ISpeechRecoGrammar CreateGrammar(object GrammarId) {
            grammar = new Grammar();
            return grammar;
        }

        private static void Listen() {
            string line;
            while ((line = Console.In.ReadLine()) != null) {
                SpSharedRecoContext[] live;
                lock (contexts) {
                    live = contexts.ToArray();
                }
                foreach (var context in live) {
                    context.Hear(line);
                }
            }
        }

        /// <summary>
        /// SoundStart and SoundEnd, then Recognition when the line matches an active rule, on the
        /// thread that created the context. A disabled context hears nothing.
        /// </summary>
        private void Hear(string line) {
            SendOrPostCallback hear = _ => {
                if (State == SpeechRecoContextState.SRCS_Enabled && SoundStart != null) {
                    SoundStart(1, 0);
                }
                if (State == SpeechRecoContextState.SRCS_Enabled && SoundEnd != null) {
                    SoundEnd(1, 0);
                }
                var result = grammar == null ? null : grammar.Recognize(line);
                if (State == SpeechRecoContextState.SRCS_Enabled && result != null && Recognition != null) {
                    Recognition(1, 0, SpeechRecognitionType.SRTStandard, result);
                }
            };
            if (thread != null) {
                thread.Post(hear, null);
            } else {
                hear(null);
            }
        }
    }

    internal class Grammar : ISpeechRecoGrammar {
        private Dictionary<string, XElement> rules;
        private Dictionary<string, string> spellings;
        private bool active;

        /// <summary>
        /// LoadOption is ignored and the file is parsed as XML text only, whereas SAPI also loads
        /// compiled binary grammar files.
        /// </summary>
        public void CmdLoadFromFile(string FileName, SpeechLoadOption LoadOption) {
            var root = XDocument.Parse(File.ReadAllText(FileName)).Root;
            rules = root.Elements("RULE").ToDictionary(rule => (string)rule.Attribute("NAME"));
            spellings = new Dictionary<string, string>();
            foreach (var word in root.DescendantNodes().OfType<XText>().SelectMany(text => Words(text.Value))) {
                spellings[word.ToLowerInvariant()] = word;
            }
        }

        /// <summary>
        /// Rule id 0 stands for all the top-level rules.
        /// </summary>
        public void CmdSetRuleIdState(int RuleId, SpeechRuleState State) {
            // RuleId is ignored, so any id turns the whole grammar on or off, unlike SAPI, where a
            // nonzero id sets only that one rule.
            active = State == SpeechRuleState.SGDSActive;
        }

        /// <summary>
        /// The first active top-level rule that matches all the words, or null.
        /// </summary>
        internal Result Recognize(string line) {
            var words = Words(line);
            if (!active || rules == null || words.Length == 0) {
                return null;
            }
            foreach (var rule in rules.Values) {
                if ((string)rule.Attribute("TOPLEVEL") == "ACTIVE" && Match(rule, words, 0).Contains(words.Length)) {
                    return new Result((string)rule.Attribute("NAME"), words.Select(w => spellings[w.ToLowerInvariant()]).ToArray());
                }
            }
            return null;
        }

        /// <summary>
        /// The positions where a match of node that starts at word 'at' can end: &lt;P&gt; and
        /// RULE are sequences, &lt;L&gt; alternatives, &lt;O&gt; optional, &lt;RULEREF&gt; the named rule.
        /// </summary>
        private IEnumerable<int> Match(XNode node, string[] words, int at) {
            var text = node as XText;
            if (text != null) {
                foreach (var word in Words(text.Value)) {
                    if (at >= words.Length || !string.Equals(words[at], word, StringComparison.OrdinalIgnoreCase)) {
                        return new int[0];
                    }
                    at++;
                }
                return new[] { at };
            }
            var element = (XElement)node;
            switch (element.Name.LocalName) {
                case "L":
                    return element.Nodes().SelectMany(child => Match(child, words, at)).Distinct().ToList();
                case "RULEREF":
                    return Match(rules[(string)element.Attribute("NAME")], words, at);
                default:
                    IEnumerable<int> ends = new[] { at };
                    foreach (var child in element.Nodes()) {
                        ends = ends.SelectMany(end => Match(child, words, end)).Distinct().ToList();
                    }
                    return element.Name.LocalName == "O" ? ends.Union(new[] { at }).ToList() : ends;
            }
        }

        /// <summary>
        /// Words without punctuation, with a possessive "'s" as a word of its own.
        /// </summary>
        private static string[] Words(string text) {
            text = Regex.Replace(Regex.Replace(text, @"(\w)'s\b", "$1 's"), @"[?!,]|\.(\s|$)", " ");
            return text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    internal class Result : ISpeechRecoResult, ISpeechPhraseInfo, ISpeechPhraseRule {
        private readonly string[] words;

        internal Result(string name, string[] words) {
            Name = name;
            this.words = words;
        }

        public ISpeechPhraseInfo PhraseInfo {
            get { return this; }
        }

        public ISpeechPhraseRule Rule {
            get { return this; }
        }

        public string Name { get; private set; }

        /// <summary>
        /// Elements -1 means all the words from StartElement on.
        /// </summary>
        public string GetText(int StartElement, int Elements, bool UseReplacements) {
            // UseReplacements is ignored and the words come back as spelled in the grammar, where
            // SAPI can apply display replacements.
            return string.Join(" ", words.Skip(StartElement).Take(Elements < 0 ? words.Length : Elements));
        }
    }
}

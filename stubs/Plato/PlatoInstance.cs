// Stand-in for Plato, the natural-language knowledge engine: it answers "who is"/"what is"
// questions from its brain, applies "X is a Y" statements (after confirmation when asked to) and
// runs the programs listed in programs.txt. Only the members Grace calls are here.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Plato.Core;

namespace Plato {
    public class PlatoProgram {
        public PlatoProgram(string functionAlias, string description, string phrase) {
            FunctionAlias = functionAlias;
            Description = description;
            Phrase = phrase;
        }

        public string FunctionAlias { get; private set; }
        public string Description { get; private set; }
        public string Phrase { get; private set; }
    }

    public class ProgramEventArgs : EventArgs {
        public ProgramEventArgs(PlatoProgram program) {
            Program = program;
        }

        public PlatoProgram Program { get; private set; }
    }

    public class PlatoInstance {
        /// <summary>
        /// The functions behind program aliases, registered by Plato.Programs.
        /// </summary>
        internal static readonly Dictionary<string, Action> Functions = new Dictionary<string, Action>();

        private readonly List<PlatoProgram> programs = new List<PlatoProgram>();
        private Action pendingChange;

        /// <summary>
        /// Transformations and rules are kept as read; this stand-in does not interpret them.
        /// </summary>
        private readonly string transformations;
        private readonly string rules;

        public PlatoInstance(string core, string userData, string words, string userDataMapping, string transformations, string rules, string programs) {
            Brain = new Brain();
            Brain.Load(core, false);
            Brain.Load(words, true);
            Brain.Recording = true;
            Brain.Load(userData, false);
            Brain.Load(userDataMapping, true);
            Brain.UpdateDateTime();
            this.transformations = transformations;
            this.rules = rules;
            foreach (var line in programs.Split('\n')) {
                var fields = line.Trim().Split('|');
                if (fields.Length == 3 && !line.StartsWith("#")) {
                    this.programs.Add(new PlatoProgram(fields[0], fields[1], fields[2]));
                }
            }
        }

        public Brain Brain { get; private set; }

        public bool RequireConfirmation { get; set; }

        public event EventHandler StateChanged;
        public event EventHandler StateChanged2;
        public event EventHandler ProgramExecuting;
        public event EventHandler ProgramExecuted;

        /// <summary>
        /// Runs a program phrase, answers a question or takes a statement; the reply is "" for
        /// all but a question with a known answer.
        /// </summary>
        public string ProcessInput(string input, bool remote, bool confirm) {
            var text = input.Trim().TrimEnd('?', '.', '!').Trim();

            var program = programs.Find(p => string.Equals(p.Phrase, text, StringComparison.OrdinalIgnoreCase));
            if (program != null) {
                Raise(ProgramExecuting, new ProgramEventArgs(program));
                Action function;
                if (Functions.TryGetValue(program.FunctionAlias, out function)) {
                    function();
                }
                Raise(ProgramExecuted, new ProgramEventArgs(program));
                return "";
            }

            var match = Regex.Match(text, "^(?:who|what) (?:is|am|are) (.+)$", RegexOptions.IgnoreCase);
            if (match.Success) {
                var entity = Brain.Resolve(match.Groups[1].Value);
                return entity == null ? "" : Brain.Describe(entity);
            }

            match = Regex.Match(text, "^(.+?) is an? (.+)$", RegexOptions.IgnoreCase);
            if (match.Success) {
                string name = match.Groups[1].Value, type = match.Groups[2].Value;
                pendingChange = () => {
                    var subject = Brain.Resolve(name);
                    if (subject == null) {
                        subject = Brain.CreateEntity(name.Replace(" ", ""));
                        Brain.CreateWord(Brain.GetOrCreate("'" + name + "'"), subject);
                    }
                    Brain.CreateRelationship(subject, Brain.IsA, Brain.Resolve(type) ?? Brain.CreateEntity(type.Replace(" ", "_")));
                };
                if (confirm && RequireConfirmation) {
                    Raise(remote ? StateChanged2 : StateChanged, EventArgs.Empty);
                } else {
                    Confirm();
                    Raise(StateChanged2, EventArgs.Empty);
                }
            }
            return "";
        }

        public void Confirm() {
            if (pendingChange != null) {
                pendingChange();
            }
            pendingChange = null;
        }

        public void Cancel() {
            pendingChange = null;
        }

        public string DumpCoreUserData() {
            return Brain.Dump(false);
        }

        public string DumpUserDefinedEntityToWordMappings() {
            return Brain.Dump(true);
        }

        private void Raise(EventHandler handler, EventArgs args) {
            if (handler != null) {
                handler(this, args);
            }
        }
    }
}

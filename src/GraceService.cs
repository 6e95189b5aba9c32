/*
 * A SOAP service whose Execute method passes one command or question to the shared static
 * PlatoInstance and turns its reply into a short answer. During the call, Execute watches the
 * instance's StateChanged2 event through a static flag, so a command with no text reply can still
 * report that it changed something. The Plato property must be set before any request arrives.
 */
using System;
using System.Collections.Generic;
using log4net;
using Microsoft.Web.Services3.Messaging;
using Plato;
using Plato.Core;
using Plato.Derivation;
using Plato.Derivation.Parser;
using Plato.Derivation.Solve;
using Plato.Language;
using Plato.Language.Parser;

namespace Grace {
    class GraceService: SoapService {
        private static ILog log = LogManager.GetLogger(typeof(GraceService));
        static bool stateChangedFlag = false;
        void StateChanged(object sender, EventArgs e) {
            stateChangedFlag = true;
        }

        public static PlatoInstance Plato { get; set; }

        [SoapMethod("Execute")]
        public string[] Execute(string commandOrQuery) {
            log.Info("Execute()");
            string result;
            try {
                
                // The handler is attached only around the ProcessInput call and removed in the
                // finally block, even when ProcessInput throws.
                Plato.StateChanged2 += StateChanged;
                stateChangedFlag = false;
                // A first character that equals its uppercase form is lowercased, so 'What time'
                // becomes 'what time'; digits and symbols stay unchanged.
                if (!String.IsNullOrEmpty(commandOrQuery) && commandOrQuery.Substring(0, 1) == commandOrQuery.Substring(0, 1).ToUpper()) {
                    commandOrQuery = commandOrQuery.Substring(0, 1).ToLower() + commandOrQuery.Substring(1, commandOrQuery.Length - 1);
                }
                try {
                    result = Plato.ProcessInput(commandOrQuery, true, false);
                } finally {
                    Plato.StateChanged2 -= StateChanged;
                }
                // An empty reply becomes '?' for a question, 'Done' for a command that changed
                // state, and empty otherwise; a command answered with 'Nothing' also reports
                // 'Done'.
                if (String.IsNullOrEmpty(result)) {
                    if (commandOrQuery.EndsWith("?")) {
                        result = "?";
                    } else {
                        if (stateChangedFlag) {
                            result = "Done";
                        } else {
                            result = "";
                        }
                    }
                } else if (!commandOrQuery.EndsWith("?")) {
                    if (result == "Nothing") {
                        result = "Done";
                    }
                }
            } catch (Exception e) {
                result = "ERROR: " + e.Message;
            }
            return new string[] { result };
        }

        private IList<IEntity> SolveQuery(string queryStr) {
            var query = CreateQuery(queryStr);
            return RuleSolver.Solve(Plato.Brain, query, (IToken)query.Conclusion, new Dictionary<string, IEntity>());
        }

        private Query CreateQuery(string query) {
            var parser = new QueryParser(Plato.Brain, new TransformationParser(Plato.Brain));
            return parser.Parse(query);
        }
    }
}

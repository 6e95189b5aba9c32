/*
 * Turns parsed voice fragments into the text of an XML speech grammar. BuildGrammar resets the
 * shared rulesStr, rules and referencedEntityTypes fields and writes a fixed top-level Rule0 that
 * matches the word Grace. It then renders the named fragments and the commands, collecting every
 * {entity} type referenced along the way. Each entity type with no named fragment of its own gets
 * a rule listing the words the brain holds for it. Because the fields are reset on each call, one
 * instance cannot build two grammars at the same time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Grace.VoiceCommands;
using Plato.Core;

namespace Grace.VoiceGrammar {
    public class GrammarBuilder {
        Brain brain;

        StringBuilder rulesStr;
        IDictionary<string, bool> rules; // key is a rule name, value is irrelevant
        IDictionary<string, bool> referencedEntityTypes;

        public GrammarBuilder(Brain brain) {
            this.brain = brain;
        }

        public string BuildGrammar(IList<VoiceFragment> voiceFragments) {
            var grammar = new StringBuilder(2000);
            grammar.Append("<GRAMMAR>\r\n\r\n");
            rulesStr = new StringBuilder();
            rules = new Dictionary<string, bool>();
            referencedEntityTypes = new Dictionary<string, bool>();

            // add "Grace" as a top-level rule
            grammar.Append("<RULE NAME=\"Rule0\" TOPLEVEL=\"ACTIVE\"><P>Grace</P></RULE>\r\n");

            // do all voice fragments (not just top-level commands) first, because
            // they may introduce new rule names
            foreach (var vf in voiceFragments) {
                if (!vf.IsCommand) {
                    // Dictionary.Add throws on a repeated key, so two fragments with the same type
                    // prefix make the build fail.
                    rules.Add(vf.Name, true);
                    grammar.Append(RenderVoiceFragment(vf, 0) + "\r\n");
                }
            }

            // time to do the commands
            var i = 0;
            foreach (var vf in voiceFragments) {
                i++;
                if (vf.IsCommand) {
                    grammar.Append(RenderVoiceFragment(vf, i) + "\r\n");
                }
            }

            // add rules for all mentioned entity types that weren't defined using a grammar statement
            foreach (var entityTypeId in referencedEntityTypes.Keys) {
                if (!rules.ContainsKey(entityTypeId)) {
                    RenderEntityType(entityTypeId); // fills up rulesStr
                }
            }

            // The generated entity-type rules go after all the fragment rules.
            grammar.Append(rulesStr.ToString() + "\r\n");
            grammar.Append("</GRAMMAR>\r\n");
            return grammar.ToString();
        }

        private string RenderVoiceFragment(VoiceFragment voiceFragment, int num) {
            var tokens = voiceFragment.Tokens;

            string voiceFragmentName;
            var topLevelExtra = "";
            if (voiceFragment.IsCommand) {
                voiceFragmentName = "Rule" + num;
                topLevelExtra = " TOPLEVEL=\"ACTIVE\"";
            } else {
                voiceFragmentName = voiceFragment.Name;
            }

            var grammar = new StringBuilder(200);
            grammar.Append("<RULE NAME=\"" + voiceFragmentName + "\"" + topLevelExtra + ">\r\n");
            foreach (var token in tokens) {
                grammar.Append(RenderToken(token));
            }
            grammar.Append("</RULE>\r\n");
            return grammar.ToString();
        }

        private string RenderToken(IToken token) {
            if (token is LiteralToken) {
                return "<P>" + token.ToString() + "</P>\r\n";
            } else if (token is EntityTypeToken) {
                return RenderEntityTypeToken(((EntityTypeToken)token).EntityId, ((EntityTypeToken)token).IsPossessive);
            } else if (token is TokenList) {
                return RenderTokenList((TokenList)token);
            } else {
                throw new Exception("Unrecognized token type.");
            }
        }

        private string RenderEntityTypeToken(string entityTypeId, bool isPossessive) {
            var entityType = "<RULEREF NAME=\"" + entityTypeId + "\"/>\r\n";
            if (isPossessive) {
                entityType += "<P>'s</P>\r\n";
            }
            // Indexer assignment is used rather than Add, so a type referenced many times is
            // recorded only once.
            referencedEntityTypes[entityTypeId] = true;
            return entityType;
        }

        private void RenderEntityType(string entityTypeId) {
            // get the things that are of this type
            var entityType = brain.Get(entityTypeId);

            // The rule is an <L> list of the ids, unquoted by UnWord, of the word entities
            // returned by GetInverseIsAList. For example, words 'red' and 'blue' give <P>red</P>
            // and <P>blue</P>, while ids that parse as whole numbers are left out.
            var thingsInList = entityType.GetInverseIsAList();
            var grammar = new StringBuilder(200);
            grammar.Append("<RULE NAME=\"" + entityTypeId + "\">");
            grammar.Append("<L>\r\n");
            foreach (var thing in thingsInList) {
                int x;
                if (thing.IsWord && !int.TryParse(Plato.Core.Util.UnWord(thing.Id), out x)) { // workaround, we don't want integers on their own
                    grammar.Append("<P>");
                    grammar.Append(Plato.Core.Util.UnWord(thing.Id));
                    grammar.Append("</P>\r\n");
                }
            }
            grammar.Append("</L>\r\n");
            grammar.Append("</RULE>\r\n");

            rulesStr.Append(grammar.ToString());
        }

        public string RenderTokenList(TokenList tokenList) {
            var grammar = new StringBuilder(200);
            var beginParen = "P";
            // A one-of list renders as <L> alternatives and any other list as a <P> sequence,
            // wrapped in <O> when it is optional; nested lists recurse through RenderToken.
            if (tokenList.OneOf) {
                beginParen = "L";
            }
            if (tokenList.IsOptional) {
                grammar.Append("<O>\r\n");
            }
            grammar.Append("<" + beginParen + ">\r\n");
            foreach (var token in tokenList.Tokens) {
                grammar.Append(RenderToken(token));
            }
            grammar.Append("</" + beginParen + ">\r\n");
            if (tokenList.IsOptional) {
                grammar.Append("</O>\r\n");
            }
            return grammar.ToString();
        }
    }
}

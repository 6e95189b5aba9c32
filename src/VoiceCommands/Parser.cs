/*
 * Reads voice command specifications, one per line, into VoiceFragment objects whose tokens
 * GrammarBuilder later renders. Each line may start with a 'name: ' prefix. The rest is split on
 * spaces into literal words, {entity} references, [..] groups and (..|..) groups, and the groups
 * are parsed recursively into TokenList objects. Errors are thrown as exceptions, and Parse adds
 * the line number to each one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Plato.Core;
using Plato.Language.Parser;

namespace Grace.VoiceCommands {
    public class Parser {
        public static IList<VoiceFragment> Parse(string str) {
            // Splitting on both \r and \n with empty entries removed skips blank lines, so lineNum
            // counts only non-empty lines.
            var lines = str.Split(new char[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
            var voiceFragments = new List<VoiceFragment>();
            var lineNum = 0;
            foreach(var line in lines) {
                lineNum++;
                var lineTrimmed = line.Trim();
                if (!String.IsNullOrEmpty(lineTrimmed)) {
                    try {
                        voiceFragments.Add(ParseVoiceFragment(lineTrimmed));
                    } catch (Exception e) {
                        throw new Exception(String.Format("Line {0}: {1}", lineNum, e.Message));
                    }
                }
            }
            
            return voiceFragments;
        }

        public static VoiceFragment ParseVoiceFragment(string str) {
            string type = null;
            // The prefix must be letters, digits, +, - or _ followed by a colon and a space; for
            // example, 'time: what time is it' gives the type 'time'.
            var match = Regex.Match(str, "^([A-Za-z0-9+\\-_]+): "); // check for a type
            if (match.Success) {
                type = match.Groups[1].Value;
                str = str.Substring(match.Length, str.Length - match.Length);            
            }

            if (str == "") {
                throw new Exception("The voice command specification is empty.");
            }

            var tokenList = ParseTokenList(str);
            // The second argument is true exactly when no prefix was found.
            return new VoiceFragment(tokenList.Tokens, type == null, type);
        }

        private static TokenList ParseTokenList(string str) {
            string complexToken = "";
            var tokens = new List<IToken>();
            // In state 0 plain tokens are read, state 1 collects a [..] group and state 2 collects
            // a (..) group, each until a token ends with its closing bracket.
            var state = 0;

            foreach (var token in str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                if (state == 0) {
                    if (token.StartsWith("[")) {
                        state = 1;
                        complexToken = "";
                    } else if (token.StartsWith("(")) { // oneof
                        state = 2;
                        complexToken = "";
                    } else {
                        tokens.Add(ParseToken(token));
                    }
                }

                // This is not an else branch, so the token that opened a group is appended too,
                // and a one-word group such as [please] opens and closes in the same pass.
                if (state == 1) {
                    if (complexToken.Length > 0) {
                        complexToken += " ";
                    }
                    complexToken += token;
                    if (token.EndsWith("]")) {
                        tokens.Add(ParseComplexToken(complexToken, state));
                        state = 0;
                    }
                } else if (state == 2) {
                    if (complexToken.Length > 0) {
                        complexToken += " ";
                    }
                    complexToken += token;
                    if (token.EndsWith(")")) {
                        tokens.Add(ParseComplexToken(complexToken, state));
                        state = 0;
                    }
                }
            }

            if (state != 0) {
                throw new Exception(String.Format("The group '{0}' is missing its closing bracket.", complexToken));
            }

            return new TokenList(tokens, false, false);
        }

        public static IToken ParseComplexToken(string complexToken, int state) {
            IList<IToken> items = new List<IToken>();

            // The outer brackets are cut off and the inside is split on |, with each alternative
            // parsed again. A one-token alternative is added bare and a longer one as a nested
            // list, so '(good morning|hi)' yields a list for 'good morning' and the literal 'hi'.
            complexToken = complexToken.Substring(1, complexToken.Length - 2);
            foreach (var token in complexToken.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
                var trimmedToken = token.Trim();
                if (!String.IsNullOrEmpty(trimmedToken)) {
                    var subList = ParseTokenList(trimmedToken);
                    if (subList.Tokens.Count == 1) {
                        items.Add(subList.Tokens[0]);
                    } else {
                        items.Add(subList);
                    }
                }
            }

            // Both group kinds pass true as the second flag; only a (..) group from state 2 passes
            // true as the third.
            return new TokenList(items, true, state == 1 ? false : true);
        }

        public static IToken ParseToken(string token) {         
            if (token.StartsWith("{")) {
                return ParseEntityTypeToken(token);
            } else {
                return new LiteralToken(token);
            }
        }

        public static EntityTypeToken ParseEntityTypeToken(string str) {
            var isPossessive = false;
            // A trailing 's marks a possessive reference and is stripped before the brace check,
            // so {person}'s gives the entity id person.
            if (str.EndsWith("'s")) {
                isPossessive = true;
                str = str.Substring(0, str.Length - 2);
            }

            if (!str.EndsWith("}")) {
                throw new Exception(String.Format("The entity type '{0}' is missing its closing brace.", str));
            }

            var entityId = str.Substring(1, str.Length - 2);
            return new EntityTypeToken(entityId, isPossessive);
        }
    }
}

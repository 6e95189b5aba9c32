/*
 * Holds one parsed voice-command entry: its token sequence, whether it is a command, and an
 * optional name, which stays null when the two-argument constructor is used.
 */
using System.Collections.Generic;
using System.Text;

namespace Grace.VoiceCommands {
    public class VoiceFragment {
        private IList<IToken> tokens;
        private bool isCommand;
        private string name;
        
        public VoiceFragment(IList<IToken> tokens, bool isCommand, string name) : this(tokens, isCommand) {
            this.name = name;
        }
        
        public VoiceFragment(IList<IToken> tokens, bool isCommand) {
            this.tokens = tokens;
            this.isCommand = isCommand;
        }
        
        public IList<IToken> Tokens {
            get {
                return this.tokens;
            }
        }
        
        /// <summary>
        /// Joins each token's string with single spaces, so tokens "play" and "music" give "play
        /// music"; an empty list gives an empty string.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder(50);
            foreach (IToken token in this.tokens) {
                if (sb.Length != 0) {
                    sb.Append(" ");
                }
                sb.Append(token.ToString());
            }
            return sb.ToString();
        }
        
        public bool IsCommand {
            get {
                return this.isCommand;
            }
        }
        
        public string Name {
            get {
                return this.name;
            }
        }
    }
}

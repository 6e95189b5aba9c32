using System.Collections.Generic;
using System.Text;

namespace Grace.VoiceCommands {
    /// <summary>
    /// Represents a list of tokens that maybe be CFG points or alternates, such as words or other lists.  
    /// </summary>

    public class TokenList : IToken {
        private IList<IToken> tokens;
        private bool oneOf;
        private bool optional;

        // constructors
        public TokenList(IList<IToken> tokens, bool oneOf, bool optional) {
            this.tokens = tokens;
            this.oneOf = oneOf;
            this.optional = optional;
        }

        // read only properties
        public IList<IToken> Tokens {
            get { return tokens; }
        }

        public bool OneOf {
            get { return oneOf; }
        }

        public bool IsOptional {
            get { return optional; }
        }

        // Functional Methods
        public override string ToString() {
            // Alternatives are joined with "|" and wrapped in "(...)" when optional or "[...]"
            // when required. Sequences are joined with spaces, left unwrapped, and ignore the
            // optional flag. For example, optional alternatives a and b give "(a|b)".
            string separator = "|";
            if (!oneOf) separator = " ";

            StringBuilder sb = new StringBuilder(50);
            foreach (IToken token in tokens) {
                if (sb.Length != 0) sb.Append(separator);
                sb.Append(token.ToString());
            }

            if (oneOf) {
                if (optional) return "(" + sb.ToString() + ")";
                else return "[" + sb.ToString() + "]";
            }
            else return sb.ToString();
        }
    }
}

namespace Grace.VoiceCommands {
    /// <summary>
    /// A word that must be said as it is written.
    /// </summary>
    public class LiteralToken : IToken {
        private string word;

        public LiteralToken(string word) {
            this.word = word;
        }

        public override string ToString() {
            return word;
        }
    }
}

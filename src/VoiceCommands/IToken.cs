namespace Grace.VoiceCommands {
    /// <summary>
    /// One part of a voice command: a literal word, an entity type or a list of tokens.
    /// ToString gives the part as voice_commands.txt writes it.
    /// </summary>
    public interface IToken {
    }
}

namespace Grace.VoiceCommands {
    /// <summary>
    /// {type} stands for any word of an entity that IsA type, and {type}'s for its possessive.
    /// </summary>
    public class EntityTypeToken : IToken {
        private string entityId;
        private bool isPossessive;

        public EntityTypeToken(string entityId, bool isPossessive) {
            this.entityId = entityId;
            this.isPossessive = isPossessive;
        }

        public string EntityId {
            get { return entityId; }
        }

        public bool IsPossessive {
            get { return isPossessive; }
        }

        public override string ToString() {
            return "{" + entityId + "}" + (isPossessive ? "'s" : "");
        }
    }
}

// Stand-in for Plato's knowledge brain (Plato.Core): entities, words and relationships read
// from the data files, with only the members Grace calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Plato.Core {
    public interface IEntity {
        string Id { get; }
        bool IsWord { get; }
        bool IsA(IEntity entity);
        IEntity Get(IEntity attribute);
        void Set(string attributeId, IEntity value);
        IList<IEntity> GetInverseIsAList();
    }

    /// <summary>
    /// Entities by id. A word is an id in single quotes; CreateWord makes it name an entity.
    /// Everything added after the core data is recorded, so it can be dumped as user data.
    /// </summary>
    public class Brain {
        private readonly Dictionary<string, Entity> entities = new Dictionary<string, Entity>();
        private readonly List<string> userData = new List<string>();
        private readonly List<string> userWords = new List<string>();
        internal bool Recording;

        public Brain() {
            IsA = GetOrCreate("isa");
        }

        public IEntity IsA { get; private set; }

        public bool TestMode { get; set; }

        public IEntity Get(string id) {
            Entity entity;
            return entities.TryGetValue(id, out entity) ? entity : null;
        }

        public IEntity GetOrCreate(string id) {
            return Get(id) ?? CreateEntity(id);
        }

        public IEntity CreateEntity(string id) {
            var entity = new Entity(this, id);
            entities[id] = entity;
            return entity;
        }

        public void CreateWord(IEntity word, IEntity entity) {
            var w = (Entity)word;
            if (!w.Names.Contains(entity)) {
                w.Names.Add(entity);
                ((Entity)entity).Words.Add(w);
                Record(userWords, word.Id + " " + entity.Id);
            }
        }

        public void CreateRelationship(IEntity subject, IEntity relation, IEntity obj) {
            if (relation != IsA) {
                subject.Set(relation.Id, obj);
            } else if (!((Entity)subject).Parents.Contains(obj)) {
                ((Entity)subject).Parents.Add(obj);
                ((Entity)obj).Children.Add(subject);
                Record(userData, subject.Id + " " + relation.Id + " " + obj.Id);
            }
        }

        public void RemoveRelationship(IEntity subject, IEntity relation, IEntity obj) {
            if (relation == IsA) {
                ((Entity)subject).Parents.Remove(obj);
                ((Entity)obj).Children.Remove(subject);
            } else {
                ((Entity)subject).Attributes.Remove(relation.Id);
            }
            userData.Remove(subject.Id + " " + relation.Id + " " + obj.Id);
        }

        /// <summary>
        /// Sets the date of today from the clock. This is not user data.
        /// </summary>
        public void UpdateDateTime() {
            var recording = Recording;
            Recording = false;
            GetOrCreate("today").Set("date", GetOrCreate("'" + DateTime.Now.ToString("dddd, MMMM d, yyyy") + "'"));
            Recording = recording;
        }

        internal IEnumerable<IEntity> Entities {
            get { return entities.Values; }
        }

        internal void Record(List<string> lines, string line) {
            if (Recording && !lines.Contains(line)) {
                lines.Add(line);
            }
        }

        internal void RecordAttribute(IEntity subject, string attributeId, IEntity value) {
            userData.RemoveAll(line => line.StartsWith(subject.Id + " " + attributeId + " "));
            Record(userData, subject.Id + " " + attributeId + " " + value.Id);
        }

        /// <summary>
        /// Reads "subject relation object" lines, or "'word' entity" lines when words is set.
        /// </summary>
        internal void Load(string text, bool words) {
            foreach (var line in text.Split('\n')) {
                var ids = Regex.Matches(line, @"'[^']*'|[^\s']+").Cast<Match>().Select(m => m.Value).ToArray();
                if (ids.Length == 0 || ids[0].StartsWith("#")) {
                    continue;
                }
                if (ids.Length != (words ? 2 : 3)) {
                    throw new Exception("Malformed line: " + line.Trim());
                }
                if (words) {
                    CreateWord(GetOrCreate(ids[0]), GetOrCreate(ids[1]));
                } else {
                    CreateRelationship(GetOrCreate(ids[0]), GetOrCreate(ids[1]), GetOrCreate(ids[2]));
                }
            }
        }

        internal string Dump(bool words) {
            return string.Join("\r\n", words ? userWords : userData);
        }

        private class Entity : IEntity {
            private readonly Brain brain;
            internal readonly List<IEntity> Parents = new List<IEntity>();
            internal readonly List<IEntity> Children = new List<IEntity>();
            internal readonly List<IEntity> Words = new List<IEntity>();
            internal readonly List<IEntity> Names = new List<IEntity>();
            internal readonly Dictionary<string, IEntity> Attributes = new Dictionary<string, IEntity>();

            internal Entity(Brain brain, string id) {
                this.brain = brain;
                Id = id;
            }

            public string Id { get; private set; }

            public bool IsWord {
                get { return Id.Length > 1 && Id.StartsWith("'") && Id.EndsWith("'"); }
            }

            /// <summary>
            /// Follows the IsA chain. Entities are compared by id, so an entity of an older brain
            /// still matches.
            /// </summary>
            public bool IsA(IEntity entity) {
                return entity != null && Parents.Any(p => p.Id == entity.Id || p.IsA(entity));
            }

            /// <summary>
            /// The attribute's value, else the word naming this entity that IsA the attribute.
            /// </summary>
            public IEntity Get(IEntity attribute) {
                IEntity value;
                if (Attributes.TryGetValue(attribute.Id, out value)) {
                    return value;
                }
                return Words.FirstOrDefault(word => word.IsA(attribute));
            }

            public void Set(string attributeId, IEntity value) {
                brain.GetOrCreate(attributeId);
                Attributes[attributeId] = value;
                brain.RecordAttribute(this, attributeId, value);
            }

            public IList<IEntity> GetInverseIsAList() {
                return Children.ToList();
            }

            internal string Name {
                get {
                    IEntity name;
                    if (Attributes.TryGetValue("to_string", out name) || (name = Words.OrderByDescending(w => w.Id.Length).FirstOrDefault()) != null) {
                        return Util.UnWord(name.Id);
                    }
                    return Id.Replace('_', ' ');
                }
            }
        }

        /// <summary>
        /// The entity that a name stands for: the first entity its word names or IsA (as 'I' IsA
        /// the speaker), else the entity with that id. Word case is not significant.
        /// </summary>
        internal IEntity Resolve(string name) {
            var word = entities.Values.FirstOrDefault(e => e.IsWord && string.Equals(e.Id, "'" + name + "'", StringComparison.OrdinalIgnoreCase));
            if (word != null && (word.Names.Count > 0 || word.Parents.Count > 0)) {
                return word.Names.Count > 0 ? word.Names[0] : word.Parents[0];
            }
            return Get(name) ?? Get(name.Replace(" ", "_")) ?? Get(name.Replace(" ", ""));
        }

        /// <summary>
        /// "Sam Smith is a person." from the entity's first IsA parent, or "" when none is known.
        /// </summary>
        internal string Describe(IEntity entity) {
            var e = (Entity)entity;
            if (e.Parents.Count == 0) {
                return "";
            }
            return Util.FixAn(e.Name + " is a " + ((Entity)e.Parents[0]).Name + ".");
        }
    }

    public static class Util {
        public static string UnWord(string word) {
            if (word.Length > 1 && word.StartsWith("'") && word.EndsWith("'")) {
                return word.Substring(1, word.Length - 2);
            }
            return word;
        }

        /// <summary>
        /// "a" becomes "an" before a word that starts with a vowel.
        /// </summary>
        public static string FixAn(string text) {
            return Regex.Replace(text, @"\b([Aa]) (?=[aeiouAEIOU])", "$1n ");
        }

        /// <summary>
        /// Tidies answer text for display: one space between words, "Sam 's" as "Sam's".
        /// </summary>
        public static string LinguisticOutputHacks(string text) {
            if (text == null) {
                return null;
            }
            return Regex.Replace(text, @"\s+", " ").Replace(" 's", "'s").Trim();
        }
    }
}

// Stand-in for Plato's query derivation: a query is one relationship pattern such as
// "?x isa person", and the solver lists the entities that the variable can stand for.
using System.Collections.Generic;
using System.Linq;
using Plato.Core;
using Plato.Language.Parser;

namespace Plato.Language.Parser {
    public interface IToken {
    }

    /// <summary>
    /// "subject relation object"; an id starting with '?' is a variable.
    /// </summary>
    public class RelationshipToken : IToken {
        public RelationshipToken(string subject, string relation, string obj) {
            Subject = subject;
            Relation = relation;
            Object = obj;
        }

        public string Subject { get; private set; }
        public string Relation { get; private set; }
        public string Object { get; private set; }
    }
}

namespace Plato.Derivation {
    public class Query {
        public Query(object conclusion) {
            Conclusion = conclusion;
        }

        public object Conclusion { get; private set; }
    }
}

namespace Plato.Derivation.Parser {
    public class TransformationParser {
        public TransformationParser(Brain brain) {
        }
    }

    public class QueryParser {
        public QueryParser(Brain brain, TransformationParser transformationParser) {
        }

        public Query Parse(string query) {
            var ids = query.Trim().TrimEnd('?').Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            return new Query(new RelationshipToken(ids[0], ids[1], ids[2]));
        }
    }
}

namespace Plato.Derivation.Solve {
    public static class RuleSolver {
        /// <summary>
        /// The entities that make the pattern hold, for its variable subject or object; a
        /// variable already in bindings stands for its bound entity.
        /// </summary>
        public static IList<IEntity> Solve(Brain brain, Query query, IToken goal, IDictionary<string, IEntity> bindings) {
            var pattern = (RelationshipToken)goal;
            IEntity bound;
            var subject = bindings.TryGetValue(pattern.Subject, out bound) ? bound : brain.Get(pattern.Subject);
            var obj = bindings.TryGetValue(pattern.Object, out bound) ? bound : brain.Get(pattern.Object);
            var relation = brain.Get(pattern.Relation);
            if (relation == null) {
                return new List<IEntity>();
            }
            if (subject == null) {
                return brain.Entities.Where(e => relation == brain.IsA ? e.IsA(obj) : e.Get(relation) == obj).ToList();
            }
            if (relation == brain.IsA) {
                return brain.Entities.Where(e => subject.IsA(e)).ToList();
            }
            var value = subject.Get(relation);
            return value == null ? new List<IEntity>() : new List<IEntity> { value };
        }
    }
}

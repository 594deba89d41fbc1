/*
 * Reads typed objects out of an RDF graph by reflection. ConvertFrom finds the subjects typed
 * after T, and Convert fills each writable property of a new T from a predicate, renamed or
 * numbered as the two maps say. Value turns the nodes found into the property's type, and Pick
 * chooses one of several objects by language. The class keeps no state between calls: the maps are
 * only read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using VDS.RDF;
using Solution.InferenceEngineCore.Graphs;

namespace Solution.InferenceEngineCore.Helpers
{
    /// <summary>
    /// Turns the subjects of a graph into knowledge objects. The subjects converted to T are those
    /// of rdf:type sc:&lt;T's name without "Knowledge"&gt; (ProblemKnowledge: sc:Problem); each
    /// settable property is read from the predicate of its name (Title: sc:Title), Id is the
    /// subject. Where a literal is given in several languages, the one in the given language is
    /// taken, else one without a language.
    /// </summary>
    public static class RdfConverter
    {
        /// <summary>Properties read from a predicate of another name.</summary>
        private static readonly Dictionary<string, string> Predicates = new Dictionary<string, string>
        {
            { "SolutionIds", "Solution" },
            { "SolutionId", "Solution" },
            { "ProblemId", "Problem" },
            { "GeneratesSymptomIds", "GeneratesSymptom" }
        };

        /// <summary>Lists read from numbered predicates (sc:Result0, sc:Result1, ...).</summary>
        private static readonly Dictionary<string, string> NumberedPredicates = new Dictionary<string, string>
        {
            { "Results", "Result" },
            { "Exceptions", "ExceptionMessage" }
        };

        public static List<T> ConvertFrom<T>(TerraGraph graph, string language) where T : new()
        {
            // The regex strips only a trailing "Knowledge": ProblemKnowledge looks for sc:Problem,
            // while a class named Foo would look for sc:Foo.
            var typeNode = graph.CreateUriNode("sc:" + Regex.Replace(typeof(T).Name, "Knowledge$", string.Empty));
            // Distinct keeps one object per subject even if the lookup yields a subject more than
            // once.
            return graph.GetSubjectNodesByPredicateObject(graph.RdfTypeNode, typeNode).Distinct()
                .Select(subject => Convert<T>(graph, subject, language)).ToList();
        }

        private static T Convert<T>(TerraGraph graph, INode subject, string language) where T : new()
        {
            var item = new T();
            // Read-only properties are skipped, and a property with no matching predicate keeps
            // the value the constructor of T gave it.
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                if (property.Name == "Id")
                {
                    // Id always comes from the subject itself, in its terse form; no predicate is
                    // read for it.
                    property.SetValue(item, subject.ForceTerseNamespace(), null);
                    continue;
                }

                List<INode> objects;
                string numbered;
                if (NumberedPredicates.TryGetValue(property.Name, out numbered))
                {
                    // Only whole-name matches count. For sc:Result10 the group is "10", and the
                    // numeric sort puts Result2 before Result10, which a string sort would not.
                    var pattern = new Regex("^" + TerraGraph.TerraNameSpace + numbered + "([0-9]+)$");
                    objects = graph.GetTriplesWithSubject(subject)
                        .Select(t => new { t.Object, Match = pattern.Match(((IUriNode)t.Predicate).Uri.AbsoluteUri) })
                        .Where(t => t.Match.Success)
                        .OrderBy(t => int.Parse(t.Match.Groups[1].Value))
                        .Select(t => t.Object).ToList();
                }
                else
                {
                    string predicate;
                    // A renamed property reads another predicate: SolutionIds and SolutionId both
                    // read sc:Solution, and any other property reads the predicate of its own
                    // name.
                    if (!Predicates.TryGetValue(property.Name, out predicate))
                    {
                        predicate = property.Name;
                    }
                    objects = graph.GetObjectNodesBySubjectPredicate(subject, graph.CreateUriNode("sc:" + predicate)).ToList();
                }

                // With no objects, or when Value returns null for an unhandled type, the property
                // is left as constructed.
                if (objects.Count > 0)
                {
                    var value = Value(property.PropertyType, property.Name, objects, language);
                    if (value != null)
                    {
                        property.SetValue(item, value, null);
                    }
                }
            }
            return item;
        }

        private static object Value(Type type, string name, List<INode> objects, string language)
        {
            // A list property takes every object, each in terse form, and no language choice
            // applies.
            if (type == typeof(List<string>))
            {
                return objects.Select(o => o.ForceTerseNamespace()).ToList();
            }

            // Every other type takes one node chosen by Pick, so the remaining objects are
            // ignored; the caller's Count check ensures there is at least one.
            var node = Pick(objects, language);
            var uriNode = node as IUriNode;
            if (name == "ActionUri" && uriNode != null)
            {
                // A script named by a resource is the file of its name: sc:WifiOn runs WifiOn.ps1.
                return node.ForceTerseNamespace().Substring("sc:".Length) + ".ps1";
            }

            var text = node.ForceTerseNamespace();
            // A nullable property reads as its underlying type, so int? and int parse alike. A
            // parse that fails throws out of ConvertFrom.
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string))
            {
                return text;
            }
            if (underlying == typeof(int))
            {
                return int.Parse(text, CultureInfo.InvariantCulture);
            }
            if (underlying == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (underlying == typeof(DateTime))
            {
                // RoundtripKind keeps the kind the text states: a trailing "Z" gives a UTC time.
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (underlying.IsEnum)
            {
                // Names match regardless of case: "high" reads as an enum member named High.
                return Enum.Parse(underlying, text, true);
            }
            return null;
        }

        private static INode Pick(List<INode> objects, string language)
        {
            // Languages match by prefix in either direction: asking for "en-US" matches a literal
            // tagged "en", and asking for "en" matches one tagged "en-GB". With no language asked,
            // nothing matches here.
            Func<ILiteralNode, bool> inLanguage = literal => !string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(literal.Language)
                && (language.StartsWith(literal.Language, StringComparison.OrdinalIgnoreCase)
                    || literal.Language.StartsWith(language, StringComparison.OrdinalIgnoreCase));
            var literals = objects.OfType<ILiteralNode>().ToList();
            // If neither kind of literal is found, the first object of any kind is taken, such as
            // a URI or a literal in another language.
            return literals.FirstOrDefault(inLanguage)
                ?? literals.FirstOrDefault(l => string.IsNullOrEmpty(l.Language))
                ?? objects[0];
        }
    }
}

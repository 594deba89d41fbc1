using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Solution.ServiceCore.Resources;
using Solution.Types.Time;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    /// Writes entries of the user context as Turtle in the Terra namespace. An entry is a subject
    /// typed by its TurtleEntry, with one triple per component: a value that is an "sc:" id becomes
    /// a resource, any other value a literal. For example a symptom entry reads
    /// "sc:WifiOff a sc:Symptom ; sc:Result "true" ; sc:TimeStamp "2024-05-01T10:00:00.0000000Z" ."
    /// </summary>
    public class TurtleBuilder
    {
        private const string TerraNameSpace = "http://terra.example/Terra/0.1/";

        private readonly StringBuilder _entries = new StringBuilder();
        private string _fileContent;

        public string SubjectId { get; private set; }

        private static string Prefix
        {
            get { return TurtleResources.TerraAbbreviation + ":"; }
        }

        /// <summary>A builder holding a Turtle file as it was written.</summary>
        public static TurtleBuilder FromFile(string filePath)
        {
            return new TurtleBuilder { _fileContent = File.ReadAllText(filePath) };
        }

        /// <summary>
        /// Starts an entry with a subject of its own: the machine's one component, or a new name for
        /// any other entry.
        /// </summary>
        public void BeginEntry(TurtleEntry entry)
        {
            BeginEntry(entry, entry == TurtleEntry.Component
                ? TurtleResources.Component
                : NameOf(entry) + "_" + Guid.NewGuid().ToString("N"));
        }

        public void BeginEntry(TurtleEntry entry, string subjectName)
        {
            SubjectId = Prefix + subjectName;
            _entries.AppendFormat("{0} a {1}{2}", SubjectId, Prefix, NameOf(entry));
        }

        public void AddComponent(TurtleComponent component, string value)
        {
            AddComponent(component, value, value == null || !value.StartsWith(Prefix, StringComparison.Ordinal));
        }

        public void AddComponent(TurtleComponent component, string value, bool isLiteral)
        {
            AddTriple(NameOf(component), isLiteral ? Literal(value) : value);
        }

        /// <summary>Each exception's message, as ExceptionMessage0, ExceptionMessage1, ...</summary>
        public void AddExceptions(Exception[] exceptions)
        {
            for (int index = 0; index < exceptions.Length; index++)
            {
                AddTriple(NameOf(TurtleComponent.ExceptionMessage) + index, Literal(exceptions[index].Message));
            }
        }

        public void AddTimeStamp()
        {
            AddTimeStamp(TestableTime.UtcNow);
        }

        public void AddTimeStamp(DateTime timeStamp)
        {
            AddTimeStamp(TurtleComponent.TimeStamp, timeStamp);
        }

        /// <summary>A time as a round-trip (ISO 8601) literal.</summary>
        public void AddTimeStamp(TurtleComponent component, DateTime time)
        {
            AddComponent(component, time.ToString("o", CultureInfo.InvariantCulture), true);
        }

        /// <summary>One output of a script run, as Result0, Result1, ...</summary>
        public void AddResult(int index, object result)
        {
            AddTriple(NameOf(TurtleComponent.Result) + index, Literal(Convert.ToString(result, CultureInfo.InvariantCulture)));
        }

        public void EndEntry()
        {
            _entries.AppendLine(" .");
        }

        public override string ToString()
        {
            if (_fileContent != null)
            {
                return _fileContent;
            }
            return string.Format("{0} {1} <{2}> .{3}{4}", TurtleResources.HeaderPrefix, Prefix, TerraNameSpace, Environment.NewLine, _entries);
        }

        /// <summary>An id without its prefix: "sc:WifiOff" gives "WifiOff".</summary>
        public static string LocalName(string id)
        {
            return id.Substring(id.IndexOf(':') + 1);
        }

        /// <summary>
        /// The first name declared for an enum value; the enums here give some values a second
        /// name, and the first one is the name in the Turtle.
        /// </summary>
        public static string NameOf(Enum value)
        {
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .First(field => field.GetValue(null).Equals(value)).Name;
        }

        private void AddTriple(string predicate, string value)
        {
            _entries.AppendFormat(" ;{0}    {1}{2} {3}", Environment.NewLine, Prefix, predicate, value);
        }

        private static string Literal(string value)
        {
            var text = (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"")
                .Replace("\r", "\\r").Replace("\n", "\\n");
            return "\"" + text + "\"";
        }
    }
}

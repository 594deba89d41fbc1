using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.Types.InferenceEngine
{
    /// <summary>
    /// What the engine inferred, as written to Inferences.xml: the diagnostics to run, the symptoms
    /// seen, the problems they point to and the solutions of those problems.
    /// </summary>
    [Serializable]
    public class InferenceGram
    {
        public AgentKnowledge Agent { get; set; }
        public List<DiagnosticActionKnowledge> Diagnostics { get; set; }
        public List<ProblemKnowledge> Problems { get; set; }
        public List<SolutionKnowledge> Solutions { get; set; }
        public List<SymptomKnowledge> Symptoms { get; set; }

        /// <summary>
        /// 0 when both lists hold the same items in the same order (two missing lists are equal);
        /// otherwise the sign orders them by their serialized form.
        /// </summary>
        public static int CompareList<T>(List<T> first, List<T> second)
        {
            return string.CompareOrdinal(Serialize(first), Serialize(second));
        }

        /// <summary>0 when both grams hold the same knowledge; a missing gram equals only another.</summary>
        public static int Compare(InferenceGram first, InferenceGram second)
        {
            return string.CompareOrdinal(Serialize(first), Serialize(second));
        }

        private static string Serialize<T>(T value) where T : class
        {
            if (value == null)
            {
                return null;
            }
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }

    /// <summary>Where the machine's user is: the country and language of the knowledge to use.</summary>
    public class ComponentKnowledge
    {
        public string Country { get; set; }
        public string Language { get; set; }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Country) && string.IsNullOrEmpty(Language);
        }
    }
}

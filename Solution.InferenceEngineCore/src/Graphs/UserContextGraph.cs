/*
 * Extends the sc-prefixed Terra graph to hold one user's context, caching the predicate nodes used
 * to read and write it and reading a symptom's detection time. GetFirstDetectedTime reads
 * sc:FirstDetectedTime and falls back to GetTimeStampFromSymptom, which reads the base class's
 * sc:TimeStamp. Neither method throws on bad data: each logs the problem and returns
 * DateTime.MinValue.
 */
using System;
using VDS.RDF;
using VDS.RDF.Nodes;

using Solution.InferenceEngineCore.Helpers;

namespace Solution.InferenceEngineCore.Graphs
{
    public sealed class UserContextGraph : TerraGraph
    {

        //NodeCache NodeObject Properties
        public IUriNode
            AlertedNode,
            AskForFeedbackOnNode,
            ClearDismissalKnowledgeNode,
            ComponentNode,
            DismissKnowledgeNode,
            FeedbackProvidedOnNode,
            InferredFeedbackNode,
            ProblemIdPredicateNode,
            ProblemNode,
            ResultNode,
            ResultTextNode,
            SolutionReportNode,
            SymptomNode,
            TitleNode,
            UserFeedbackNode,
            CountryNode,
            LanguageNode;

        //additional nodes used for timeseries mining for the UICConsole
        public INode ExceptionMessage0;
        public INode FirstDetectedTimeNode;

        /// <summary>
        /// The "sc:" names below resolve through the prefix that the TerraGraph constructor maps,
        /// which C# always runs before this body.
        /// </summary>
        public UserContextGraph() : base()
        {
            
            // must have a valid BaseUri defined in the sc namespace
            BaseUri = TerraUri("UserContext");

            AlertedNode = CreateUriNode("sc:Alerted");
            ProblemIdPredicateNode = CreateUriNode("sc:ProblemId");
            ResultNode = CreateUriNode("sc:Result");
            UserFeedbackNode = CreateUriNode("sc:UserFeedback");
            InferredFeedbackNode = CreateUriNode("sc:InferredFeedback");
            ComponentNode = CreateUriNode("sc:Component");
            SolutionReportNode = CreateUriNode("sc:SolutionReport");
            SymptomNode = CreateUriNode("sc:Symptom");
            TitleNode = CreateUriNode("sc:Title");
            ProblemNode = CreateUriNode("sc:Problem");
            AskForFeedbackOnNode = CreateUriNode("sc:AskForFeedbackOn");
            FeedbackProvidedOnNode = CreateUriNode("sc:FeedbackProvidedOn");
            ResultTextNode = CreateUriNode("sc:ResultText");
            DismissKnowledgeNode = CreateUriNode("sc:DismissKnowledge");
            ClearDismissalKnowledgeNode = CreateUriNode("sc:ClearDismissalKnowledge");
            ExceptionMessage0 = CreateUriNode("sc:ExceptionMessage0");
            FirstDetectedTimeNode = CreateUriNode("sc:FirstDetectedTime");
            CountryNode = CreateUriNode("sc:Country");
            LanguageNode = CreateUriNode("sc:Language");
        }

        /// <summary>
        /// A present but unparsable sc:FirstDetectedTime does not fall back to sc:TimeStamp: it
        /// yields DateTime.MinValue.
        /// </summary>
        public DateTime GetFirstDetectedTime( INode symptomSubject ) {
            var firstDetectedTimeStringNode = GetFirstObjectNodeBySubjectPredicate(symptomSubject,FirstDetectedTimeNode);
            if ( firstDetectedTimeStringNode != null )
            {
                var dateTimeString = firstDetectedTimeStringNode.AsValuedNode().AsString();
                var result = DateTime.MinValue;
                // TryParse uses the current culture and sets result to DateTime.MinValue on
                // failure, so the earlier assignment only satisfies the compiler.
                if ( !DateTime.TryParse(dateTimeString, out result)) {
                    Logger.Error("Invalid FirstDetectedDate time string {0} for symptom {1}",dateTimeString,symptomSubject.ForceTerseNamespace());
                }
                return result;
            }
            // return TimeStampNode
            return GetTimeStampFromSymptom(symptomSubject);
        }
        /// <summary>
        /// When several sc:TimeStamp triples exist, only the first one returned by the graph is
        /// read.
        /// </summary>
        public DateTime GetTimeStampFromSymptom(INode symptomSubject)
        {
            var timeStampNode = GetFirstObjectNodeBySubjectPredicate(symptomSubject, TimeStampNode);
            if (timeStampNode != null)
            {
                var dateTimeString = timeStampNode.AsValuedNode().AsString();
                var result = DateTime.MinValue;
                if (!DateTime.TryParse(dateTimeString, out result))
                {
                    Logger.Error("Invalid TimeStamp date time string {0} for symptom {1}", dateTimeString, symptomSubject.ForceTerseNamespace());
                }
                return result;
            }
            // A missing timestamp also returns DateTime.MinValue, so callers can tell missing from
            // unparsable only through the log.
            Logger.Error("Missing TimeStamp for symptom {0}", symptomSubject.ForceTerseNamespace());
            return DateTime.MinValue;
        }
    }
}

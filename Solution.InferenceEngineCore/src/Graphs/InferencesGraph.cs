/*
 * Builds the graph that holds inference results. It sets the base URI and creates the URI nodes
 * for rdf:type and the sc: problem, agent and feedback terms once, in the constructor, so callers
 * can reuse them when reading or writing triples.
 */
using VDS.RDF;

namespace Solution.InferenceEngineCore.Graphs
{
    public sealed class InferencesGraph : TerraGraph
    {
        public IUriNode RdfTypeNode;
        public IUriNode ProblemNode;
        public IUriNode LocalAgentNode;
        public IUriNode AgentNode;
        public IUriNode MissingFeedbackNode;
        public IUriNode AskForFeedbackOnNode;
        public IUriNode ProblemsResolvedNode;
        public IUriNode RequestFeedbackNode;

        public InferencesGraph()
            : base()
        {
            BaseUri = TerraUri("Inferences");

            RdfTypeNode = CreateUriNode(RdfTypeUri);
            // These are prefixed names, so the sc prefix must already be in the graph's namespace
            // map when this constructor runs, or CreateUriNode throws.
            ProblemNode = CreateUriNode("sc:Problem");
            LocalAgentNode = CreateUriNode("sc:LocalAgent");
            AgentNode = CreateUriNode("sc:Agent");
            MissingFeedbackNode = CreateUriNode("sc:MissingFeedback");
            AskForFeedbackOnNode = CreateUriNode("sc:AskForFeedbackOn");
            ProblemsResolvedNode = CreateUriNode("sc:ProblemsResolved");
            RequestFeedbackNode = CreateUriNode("sc:RequestFeedback");
        }
    }
}

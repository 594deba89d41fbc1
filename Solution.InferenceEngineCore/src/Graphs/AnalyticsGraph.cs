/*
 * Solution-knowledge graph that sets its base URI on construction and keeps an rdf:type node ready
 * for building type triples.
 */
using VDS.RDF;

namespace Solution.InferenceEngineCore.Graphs
{
    public sealed class AnalyticsGraph : TerraGraph
    {
        public IUriNode RdfTypeNode;
       
        public AnalyticsGraph()
        {
            BaseUri = TerraUri("SolutionKnowledge");

            RdfTypeNode = CreateUriNode(RdfTypeUri);
        }
    }
}

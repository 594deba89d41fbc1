using VDS.RDF;
using Solution.InferenceEngineCore.Graphs;

namespace Solution.InferenceEngineCore.Helpers
{
    public static class NodeExtensions
    {
        /// <summary>
        /// The node as the engine names it: a Terra URI in its "sc:" form (the id the knowledge
        /// classes carry), a literal as its value, any other node as dotNetRDF writes it.
        /// </summary>
        public static string ForceTerseNamespace(this INode node)
        {
            var uriNode = node as IUriNode;
            if (uriNode != null && uriNode.Uri.AbsoluteUri.StartsWith(TerraGraph.TerraNameSpace))
            {
                return "sc:" + uriNode.Uri.AbsoluteUri.Substring(TerraGraph.TerraNameSpace.Length);
            }
            var literalNode = node as ILiteralNode;
            return literalNode != null ? literalNode.Value : node.ToString();
        }
    }
}

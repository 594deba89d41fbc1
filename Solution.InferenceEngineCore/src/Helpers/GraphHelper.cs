using System.IO;

using VDS.RDF;
using VDS.RDF.Writing;


namespace Solution.InferenceEngineCore.Helpers
{
    /// <summary>
    /// Serializes a graph to Turtle text with prefix compression turned off, so every URI is
    /// written out in full.
    /// </summary>
    public class GraphHelper
    {

        public static string GraphAsTurtleString( Graph g ) 
        {
           
            CompressingTurtleWriter writer = new CompressingTurtleWriter();
            // CompressionLevel None keeps the output free of prefix shortening;
            // TerraGraph.SaveGraphAsTurtleString keeps the default compression instead.
            writer.CompressionLevel = WriterCompressionLevel.None;

            System.IO.StringWriter writer01 = new System.IO.StringWriter();
            writer.Save(g, writer01);
            return(writer01.GetStringBuilder().ToString());
        }

    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using VDS.RDF;
using VDS.RDF.Nodes;
using VDS.RDF.Parsing;
using VDS.RDF.Writing;
using Solution.InferenceEngineCore.Helpers;
using Solution.Types.Logger;

namespace Solution.InferenceEngineCore.Graphs
{
    /****************************************************************
     * class extending Graph to have a "namespace" 
     * support for convenient access to Terra specific Uris
     * 
     * Neesd a Grah extender supporting Things
     * like RetractSubject()
     * 
    Many properties are NodeObjects on the class for caching sake
    ****/
    public class TerraGraph : Graph
    {
        // some aliases for convenience
        public const string TerraNameSpace = "http://terra.example/Terra/0.1/";

        //NodeObject Properties
        public INode
            SolutionKnowledgeNode,
            VersionNode;

        //Predicates
        public IUriNode
            TimeStampNode,
            SolutionNode,
            RdfTypeNode;

        /// <summary>
        /// Declared as INode rather than IUriNode, so callers only get the node, not its URI.
        /// </summary>
        public INode
            FeedbackNode,
            StatusNode;

        /// <summary>
        /// The standard rdf:type predicate; it lies outside the sc namespace, so the node is made
        /// from the full Uri.
        /// </summary>
        public Uri RdfTypeUri = new Uri("http://www.w3.org/1999/02/22-rdf-syntax-ns#type");

        /// <summary>
        /// Registers the "sc" prefix before any node is made, because every CreateUriNode("sc:...")
        /// call below resolves through it.
        /// </summary>
        public TerraGraph( ) : base()
        {
            NamespaceMap.AddNamespace("sc", new Uri(TerraNameSpace));

            //NodeCache NodeObject Properties
            SolutionKnowledgeNode = CreateUriNode("sc:SolutionKnowledge");
            // Used as a predicate on SolutionKnowledgeNode by GetVersion, even though it sits with
            // the object nodes.
            VersionNode = CreateUriNode("sc:Version");

            //Predicates
            TimeStampNode = CreateUriNode("sc:TimeStamp");
            // Feedback and Status are created here, but nothing in this class reads them.
            FeedbackNode = CreateUriNode("sc:Feedback");
            SolutionNode = CreateUriNode("sc:Solution");
            RdfTypeNode = CreateUriNode(RdfTypeUri);
            StatusNode = CreateUriNode("sc:Status");


        }


        /// <summary>
        /// Builds a new serialization on every get, so reading it in a loop repeats the whole
        /// write.
        /// </summary>
        public string Turtle
        {
            get { return SaveGraphAsTurtleString(this); }
        }

        public Uri TerraUri( string uriFragement )
        {
            return new Uri(TerraNameSpace + uriFragement);
        }

        protected readonly LoggerEx Logger = LoggerEx.Instance;

        /****
         * Turtle Parser for all TerraGraphs
         * 
         * Not thread safe
         */
        public TurtleParser TurtleParser = new TurtleParser();

        /// <summary>
        /// Replaces the graph contents; Clear runs first, so triples from before are dropped even
        /// if the parse then throws.
        /// </summary>
        public void LoadFromTurtleString(string turtleString)
        {
            System.IO.StringReader stringReader;
            // If the parse throws, the graph is left empty or partly filled.
            Clear();

            stringReader = new System.IO.StringReader(turtleString);
            TurtleParser.Load(this, stringReader);
            // Close is skipped when Load throws.
            stringReader.Close();
        }

        /******
         * return a Turtle String for the graph states
         * */
        public static string SaveGraphAsTurtleString( Graph g ) {

            CompressingTurtleWriter writer = new CompressingTurtleWriter();

            System.IO.StringWriter writer01 = new System.IO.StringWriter();
            writer.Save(g, writer01);
            return (writer01.GetStringBuilder().ToString());
        }
        /**
         * This method is used to remove all 
         * triples with a given subject node
         */  
        public void RetractSubject( INode subjectNode )
        {

            //cast to a list so we can modify the graph while we loop over the input
            var tripleList = GetTriplesWithSubject(subjectNode).ToList();
          
            // The triples are copied into a list before Retract, so the graph is not changed while
            // its own enumeration is still open.
            Retract(tripleList);
        }

        /// <summary>
        /// Returns null when no triple matches; with several matches, which one comes back depends
        /// on the graph's enumeration order.
        /// </summary>
        public INode GetFirstObjectNodeBySubjectPredicate( INode subjectNode, INode predicateNode)
        {
            return GetObjectNodesBySubjectPredicate(subjectNode,predicateNode).FirstOrDefault();
        }

        public IEnumerable< INode > GetObjectNodesBySubjectPredicate( INode subjectNode, INode predicateNode)
        {
            return GetTriplesWithSubjectPredicate(subjectNode,predicateNode).Select(
                t => t.Object);
        }

        /// <summary>
        /// Same null and ordering rule as GetFirstObjectNodeBySubjectPredicate, but this one looks
        /// up by predicate and object.
        /// </summary>
        public INode GetFirstSubjectNodeByPredicateObject(INode predicateNode, INode objectNode)
        {
            return GetSubjectNodesByPredicateObject(predicateNode,objectNode).FirstOrDefault();
        }
        
        public IEnumerable< INode > GetSubjectNodesByPredicateObject(INode predicateNode, INode objectNode)
        {
            return GetTriplesWithPredicateObject(predicateNode, objectNode).Select(
                t => t.Subject);
        }

        /****
         * Assume only the current Version Node 
         * was inserted into TerraGraph
         */
        public int GetVersion()
        {
            // Only the first sc:Version triple is read, so if there are duplicates one of them is
            // picked arbitrarily.
            var triple = GetTriplesWithSubjectPredicate(SolutionKnowledgeNode, VersionNode).FirstOrDefault();
            var versionNumber =  0;
            if (triple != null)
            {
                // A missing triple gives 0. If the literal is not an integer, AsInteger fails.
                // Values outside the int range are truncated by the cast.
                versionNumber = (int)triple.Object.AsValuedNode().AsInteger();
            }
            return versionNumber;
        }

        /****
         * Sets a uniqueu Value for a subject / predicate
         * Throws out all other subject / predicate values
         * and replaces with a new value
         * 
         * eg: version = 1;
         *      SO.v = 2
         *      now version = 2
         */
        public void UpdateObjectForSubjectPredicate( INode subjectNode, INode predicateNode, INode newObjectNode) {
            // The old values are removed before the new one is asserted, so the pair ends up with
            // exactly one object.
            RetractSubjectPredicate(subjectNode,predicateNode);
            Assert(new Triple(subjectNode, predicateNode, newObjectNode));
        }

        public void RetractSubjectPredicate(INode subjectNode, INode predicateNode)
        {
            // Matches are copied to a list first, so retracting them does not change the
            // collection being enumerated.
            var existingTriples = GetTriplesWithSubjectPredicate(subjectNode, predicateNode).ToList();
            foreach ( var triple in existingTriples ) {
                Retract(triple);
            }
        }

        public bool HasTopicTypeOf( INode topicSubjectNode, INode typeNode ) {
            // True when any rdf:type of the subject equals typeNode; a subject with no type gives
            // false.
            return GetObjectNodesBySubjectPredicate(topicSubjectNode,RdfTypeNode).Any(typeNode.Equals);
        }
    }

}

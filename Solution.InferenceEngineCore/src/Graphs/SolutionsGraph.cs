using System;
using System.Collections.Generic;
using System.Linq;
using VDS.RDF;
using VDS.RDF.Nodes;

using Solution.InferenceEngineCore.Helpers;

namespace Solution.InferenceEngineCore.Graphs
{
    /****************************************************************
     * 
     * Many properties are NodeObjects on the class for caching sake
     * 
     ***************************************************************/

    public sealed class SolutionsGraph : TerraGraph
    {

        // A SolutionsGraph has UriNodes for these Predicates right now
        public IUriNode SymptomNode;
        /// <summary>
        /// Every node here is made in the constructor through the "sc" prefix that TerraGraph
        /// registers.
        /// </summary>
        public IUriNode InferredFeedbackEnabledNode;
        public IUriNode InferredFeedbackDelayNode;
        public IUriNode InferredFeedbackDelayUnitNode;
        public IUriNode UserFeedbackEnabledNode;
        public IUriNode UserFeedbackDelayNode;
        public IUriNode UserFeedbackDelayUnitNode;
        public IUriNode ProblemNode;
        public IUriNode DiagnosticActionNode;
        public IUriNode GeneratesSymptomNode;
        public IUriNode LifeCycleNode;
        public IUriNode NextStepNode;
        public IUriNode ComponentNode;
        //additional nodes used for timeseries mining for the UICConsole
        public INode ActionUriNode;
        /// <summary>
        /// A field holding the predicate node, not a version number; GetProblemSetVersion reads the
        /// integer through it.
        /// </summary>
        public INode UpdatedInVersion;
        public INode PELVOVANNode;
        public INode FixActionNode;


        //for DiagPromoter
        public INode LastPromotedVersion, PromotedInVersionNode;

        // Populate our Nodes
        public SolutionsGraph() : base()
        {

            // The base URI is set before the nodes are created; every node is a prefixed name, so
            // none of them depends on it.
            BaseUri = TerraUri("SolutionKnowledge");

            SymptomNode = CreateUriNode("sc:Symptom");
            InferredFeedbackEnabledNode = CreateUriNode("sc:InferredFeedbackEnabled");
            UserFeedbackEnabledNode = CreateUriNode("sc:UserFeedbackEnabled");
            ProblemNode = CreateUriNode("sc:Problem");
            DiagnosticActionNode = CreateUriNode("sc:DiagnosticAction");
            GeneratesSymptomNode = CreateUriNode("sc:GeneratesSymptom");
            InferredFeedbackDelayNode = CreateUriNode("sc:InferredFeedbackDelay");
            InferredFeedbackDelayUnitNode = CreateUriNode("sc:InferredFeedbackDelayUnit");
            UserFeedbackDelayNode = CreateUriNode("sc:UserFeedbackDelay");
            UserFeedbackDelayUnitNode = CreateUriNode("sc:UserFeedbackDelayUnit");
            LifeCycleNode = CreateUriNode("sc:LifeCycle");
            NextStepNode = CreateUriNode("sc:NextStep");
            ComponentNode = CreateUriNode("sc:Component");
            ActionUriNode = CreateUriNode("sc:ActionUri");
            UpdatedInVersion = CreateUriNode("sc:UpdatedInVersion");
            PELVOVANNode = CreateUriNode("sc:VIAO");
            FixActionNode = CreateUriNode("sc:FixAction");

            LastPromotedVersion = CreateUriNode("sc:LastPromotedVersion");
            PromotedInVersionNode = CreateUriNode("sc:PromotedInVersion");
        }

        

        /*****
         * Version stored in a ProblemSet
         * refers to the version the ProblemSet is
         * currently Updated In
         */
        public int GetProblemSetVersion(INode problemSubjectNode)
        {
            // A problem with no sc:UpdatedInVersion counts as version 0, the same value as a
            // failed lookup in the callers.
            var node = GetFirstObjectNodeBySubjectPredicate(problemSubjectNode, UpdatedInVersion);
            if ( node == null ) {
                return 0;
            }
            // Needs an integer literal. The cast gives int, e.g. "3"^^xsd:integer becomes 3.
            return (int)node.AsValuedNode().AsInteger();
        }

        /// <summary>
        /// The version the knowledge set is updated in (its sc:Version), or null when it names
        /// none.
        /// </summary>
        public int? GetProblemSetVersion()
        {
            if (!GetTriplesWithSubjectPredicate(SolutionKnowledgeNode, VersionNode).Any())
            {
                return null;
            }
            return GetVersion();
        }

        /****
         * Given a Diagnostic Subject Node, find the appropriate ProblemSet  Version
         * Used by GetActionsService to diagnose which Actions should be part
         * of the response
         */
        public int GetProblemSetVersionFromDiagnosticNode(INode diagnosticSubjectNode) {
            // The chain is diagnostic → sc:GeneratesSymptom → symptom ← sc:Symptom ← problem,
            // taking the first match at each step.
            var problemNode = GetProblemNodeFromDiagnosticNode(diagnosticSubjectNode);
            if ( problemNode != null ) {
                return GetProblemSetVersion(problemNode);
            }

            // A return of 0 does not show whether the link was missing or the version was really
            // 0.
            Logger.Error("Unabled to get ProblemNode from DiagnosticNode {0}", diagnosticSubjectNode.ForceTerseNamespace());
            return 0;
        }

        private INode GetProblemNodeFromDiagnosticNode(INode diagnosticSubjectNode) {
            // Only the first symptom is followed, so a diagnostic with several symptoms resolves
            // through just one of them.
            var symptom = GetFirstObjectNodeBySubjectPredicate(diagnosticSubjectNode, GeneratesSymptomNode);
            if (symptom != null) {
                // If no problem points to the symptom, null is returned without a log entry; only
                // a missing symptom gets logged.
                var problem = GetFirstSubjectNodeByPredicateObject(SymptomNode, symptom);
                if (problem != null) {
                    return problem;
                }
            } else {
                Logger.Error("Unable to find sc:GeneratesSymptom for DiagnosticNode {0}", diagnosticSubjectNode.ForceTerseNamespace());
            }
            return null;
        }

        /****
         * Given a ProblemSet SolutionNode find the appropriate ProblemSet  Version
         * Used by GetActionsService to diagnose which Actions should be part
         * of the response
         */
        public int GetProblemSetVersionFromSolutionNode(INode solutionSubjectNode)
        {
            // GetProblemNodeFromSolutionNode has already logged the failure, so a missing problem
            // is logged twice.
            var problemNode = GetProblemNodeFromSolutionNode(solutionSubjectNode);
            if (problemNode != null)
            {
                return GetProblemSetVersion(problemNode);
            }

            Logger.Error("Unable to get ProblemNode from SolutionNode {0}", solutionSubjectNode.ForceTerseNamespace());
            return 0;
        }

        public INode GetProblemNodeFromSolutionNode(INode solutionSubjectNode)
        {
            // The problem is the subject of a sc:Solution triple whose object is this solution;
            // with several, the first one wins.
            var problemNode = GetFirstSubjectNodeByPredicateObject(SolutionNode, solutionSubjectNode);
            if (problemNode != null)
            {
                return problemNode;
            }
            Logger.Error("Unable to find Problem with Solution {0}", solutionSubjectNode.ForceTerseNamespace());
            return null;
        }

        /****
         * Find the Symptom associated with a ProblemSubjectNode
         */

        public INode GetSymptomFromProblem(INode problemSubjectNode)
        {
            // Logs and returns null when the problem has no sc:Symptom. With several symptoms only
            // one is returned; GetSymptomsFromProblem returns all of them.
            var symptom = GetFirstObjectNodeBySubjectPredicate(problemSubjectNode, SymptomNode);
            if ( symptom != null ) {
                return symptom;
            }
            // The node is logged in full here, unlike the terse form used in the other messages.
            Logger.Error("Unable to find Symptom for problem {0}", problemSubjectNode);
            return null;
        }


        /****
         * Given a Problem Get all Diagnostics ( if any ) that are 
         * associated with it's Symptom.
         */
        internal IEnumerable< INode > GetDiagnosticNodesFromProblem( INode problemSetNode ) {
            // Gathers the diagnostics for every symptom. Duplicates are kept when one diagnostic
            // produces several symptoms of the same problem.
            return GetSymptomsFromProblem(problemSetNode).SelectMany(GetDiagnosticNodesFromSymptom);
        }

        /** Get all sc:Diagnostics that have 
         * a sc:GeneratesSymptom 'symptom'
         ***/
        private IEnumerable<INode> GetDiagnosticNodesFromSymptom( INode symptom ) {
            // The result is lazy, so it reflects the graph at the time it is enumerated.
            return GetSubjectNodesByPredicateObject(GeneratesSymptomNode, symptom);
        }

        /// <summary>
        /// Get Symptoms from a problem
        /// </summary>
        /// <param name="problem">Problem INode</param>
        /// <returns></returns>
        private IEnumerable<INode> GetSymptomsFromProblem( INode problem ) {
            // The result is lazy; it is empty when the problem has no sc:Symptom triples.
            return GetObjectNodesBySubjectPredicate(problem,SymptomNode);
        }
    }
}

/*
 * Shared MEF fix-action executor for actions that carry a URL instead of a script. ExecuteAsync
 * checks whether the URL's target exists and logs the outcome; any exception from the check is
 * logged, not thrown. It always returns a new SimpleSynchronizationObject and raises its Completed
 * event from a background task after a short delay.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.Logger;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL
{
    [Export(typeof(UrlManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UrlManager : IKnowledgeActionExecution<FixActionKnowledge>
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        #region IKnowledgeActionExecution<FixActionKnowledge>

        public void Initialize()
        {

        }


        private bool ResourceExists(string url)
        {
            if (url.ToLowerInvariant().StartsWith("file://"))
            {
                string filename = url.Substring("file://".Length);
                return File.Exists(filename);
            }
            return true;
        }


        public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action,
                                                                 params string[] parameters)
        {

            var syncObject = new SimpleSynchronizationObject(action);
            try
            {
                if (ResourceExists(action.Knowledge.Url))
                {
                    _logger.Debug("Unable to locate ILaunchBrowser plugin.");
                }
                else
                {
                    _logger.Debug("URL \"{0}\" does not exist!", action.Knowledge.Url);
                }
            }
            catch (Exception e)
            {
                _logger.ErrorException("Exception launching browser", e);
            }

            // The callback is started on a separate task, so ExecuteAsync normally returns the
            // object before Completed is raised.
            Action completionCallback = () => 
            {
                Thread.Sleep(150); // sometimes flag raised too fast...
                syncObject.RaiseCompleted();
            };


            Task.Factory.StartNew(completionCallback);
            
            
            // The same object is returned whether or not the resource exists or the check threw.
            return syncObject;
        }


        /// <summary>
        /// URI can be handled if it is a file or http URL
        /// </summary>
        /// <param name="actionUri"></param>
        /// <returns></returns>
        public bool CanHandleActionUri(string actionUri)
        {
            var lower_case = actionUri.ToLowerInvariant();
            return lower_case.StartsWith("file://") || lower_case.StartsWith("http://");
        }

        public void Shutdown()
        {

        }

        #endregion
    }
}

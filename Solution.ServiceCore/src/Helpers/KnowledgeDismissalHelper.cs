using System;
using System.IO;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    /// Tells the engine that the user dismissed a problem: it is no longer inferred until the
    /// dismissals are cleared.
    /// </summary>
    public static class KnowledgeDismissalHelper
    {
        public static void DismissEntity(string id)
        {
            var builder = new TurtleBuilder();
            builder.BeginEntry(TurtleEntry.DismissKnowledge, "DismissKnowledge_" + TurtleBuilder.LocalName(id));
            builder.AddComponent(TurtleComponent.Problem, id);
            builder.AddTimeStamp();
            builder.EndEntry();

            var filename = string.Format("dismiss_{0:MMddyyyy_HHmmssfff}.ttl", DateTime.Now);
            SymptomFolderFileHelper.WriteFileToSymptomsFolder(Path.Combine(ConfigHelper.SymptomsFolder, filename), builder.ToString());
        }
    }
}

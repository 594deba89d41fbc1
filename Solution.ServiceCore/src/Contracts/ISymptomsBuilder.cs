/*
 * Declares a symptom collector: symptoms are added singly, exposed as one string, and persisted
 * under a diagnostic name either together or one at a time.
 */
using Solution.Types.Logger;
using System.Xml.Serialization;


using Solution.ServiceCore.ExtensionMethods;
using Solution.ServiceCore.LogEntries;
using Solution.ServiceCore.Helpers;

namespace Solution.ServiceCore.Contracts
{
    public interface ISymptomsBuilder
    {
        string Symptoms { get; }
        void PersistSymptoms(string diagnosticName);
        void PersistSingleSymptom(string symptom, string diagnosticName);
        void AddSymptom(string symptom);
    }
}

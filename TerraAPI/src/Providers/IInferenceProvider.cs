using System;
using Solution.Types.InferenceEngine;

namespace TerraAPI.Providers
{
    public delegate void InferenceChangedDelegate(InferenceGram inferences);

    public delegate void InferenceTimestampChangedDelegate(DateTime timeStamp);

    /// <summary>
    /// The engine's latest inferences, read from Inferences.xml; InferenceChanged is raised when
    /// they change.
    /// </summary>
    public interface IInferenceProvider
    {
        InferenceGram Inferences { get; set; }
        InferenceGram PreviousInferences { get; set; }

        event InferenceChangedDelegate InferenceChanged;
        event InferenceTimestampChangedDelegate InferenceTimestampChanged;
    }
}

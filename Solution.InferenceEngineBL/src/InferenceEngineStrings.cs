namespace Solution.InferenceEngineBL
{
    /// <summary>
    /// The inference engine strings.
    /// </summary>
    public class InferenceEngineStrings
    {
        /// <summary>
        /// Holds the key string identifying the inference engine component.
        /// </summary>
        public const string InferenceEngine = "InferenceEngineBL.InferenceEngine";
    }
}

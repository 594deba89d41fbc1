namespace OneClickCarePL.View
{
    /// <summary>The link of an item that is fixed by starting a program: the command and its argument.</summary>
    public class FixItemParameters
    {
        public string Link { get; set; }
        public string LinkParam { get; set; }
    }
}

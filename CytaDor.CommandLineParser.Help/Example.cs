/*
 * Holds one usage example and its description. The implicit conversion lets a bare string stand
 * for an example with an empty description.
 */
namespace CytaDor.CommandLineParser.Help
{
    public class Example
    {
        public Example(string exampleText, string description = "")
        {
            ExampleText = exampleText;
            Description = description;
        }
        public string ExampleText { get; }
        public string Description { get; }

        public static implicit operator Example(string exampleText)
        {
            return new Example(exampleText);
        }
    }
}

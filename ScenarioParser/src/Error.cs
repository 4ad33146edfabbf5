/*
 * Codes ParseRuby returns: Success and Customized come with records, and the rest are failures
 * grouped by hundreds.
 */
namespace ScenarioParser
{
    public class Error
    {
        public enum ErrorType
        {
            Success = 0,
            Customized = 1,
            InvalidArgument = 100,
            FileDoesNotExists = 101,
            DefinitionDoesNotExists = 102,
            LoadError = 200,
            SyntaxError = 201,
            Empty = 202,
            FailedToUnzip = 300,
            Unsupported = 400,
        }
    }
}

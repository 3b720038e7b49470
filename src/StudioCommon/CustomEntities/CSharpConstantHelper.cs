using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace UiPath.StudioCommon.CustomEntities
{
    public static class CSharpConstantHelper
    {
        /// <summary>
        /// Returns the escaped contents of a C# string literal, without the surrounding quotes.
        /// </summary>
        public static string Escape(string text)
        {
            var token = SyntaxFactory.Literal(text);
            // Text is text as it appears in the code, so with quotes and escape sequences, while ValueText is with escape sequences evaluated.
            var expr = SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, token).ToFullString();
            // Strips the opening quote, or @" for a verbatim literal, and the closing quote.
            return expr.StartsWith("@") ? expr[2..^1] : expr[1..^1];
        }
    }
}

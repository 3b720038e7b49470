/*
 * Makes a variable name for an output mapping. It uses the property's name hint when present, or
 * else builds one from the display name checked against the VB or C# identifier rules. It then
 * appends _1, _2 and so on until the name is absent from the given set. The set is not updated, so
 * the caller must add the result before asking for another name.
 */
using System;
using System.Activities.DesignViewModels;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UiPath.StudioWeb.StudioCommon;

public static class MappingVariableNamingHelpers
{
    private const string FallbackVariableName = "outputVariable";

    private static readonly Regex DisplayNameSanitizer = new Regex(@"[^\p{L}\p{N} ]", RegexOptions.Compiled);
    private static readonly Lazy<CodeDomProvider> VbProvider = new(() => CodeDomProvider.CreateProvider("VisualBasic"));
    private static readonly Lazy<CodeDomProvider> CsProvider = new(() => CodeDomProvider.CreateProvider("CSharp"));

    public static string GenerateVisualBasicName(DesignProperty sourceProperty, HashSet<string> existingVariableNames) =>
        GenerateName(sourceProperty, existingVariableNames, VbProvider.Value);

    public static string GenerateCSharpName(DesignProperty sourceProperty, HashSet<string> existingVariableNames) =>
        GenerateName(sourceProperty, existingVariableNames, CsProvider.Value);

    private static string GenerateName(DesignProperty sourceProperty,
        HashSet<string> existingVariableNames,
        CodeDomProvider provider)
    {
        var name = sourceProperty.VariableNameHint;
        if (name is null)
        {
            // The regex strips everything except letters, digits and spaces, so "Output File
            // (path)" becomes "Output File path" and then "outputFilePath".
            var hint = DisplayNameSanitizer.Replace(sourceProperty.DisplayName, "");
            name = string.IsNullOrWhiteSpace(hint) ? FallbackVariableName : ToCamelCase(hint);
            // A leading digit or a reserved word gets an underscore: "2nd value" gives
            // "_2ndValue", and "Class" gives "_class" in C#.
            if (!provider.IsValidIdentifier(name))
                name = "_" + name;
        }

        var variableName = name;
        var i = 1;
        // With the set {outputFilePath, outputFilePath_1} the loop returns outputFilePath_2; a
        // hint name is only suffixed, never sanitized.
        while (existingVariableNames.Contains(variableName))
        {
            variableName = $"{name}_{i}";
            i++;
        }

        return variableName;
    }

    private static string ToCamelCase(string input)
    {
        // The caller passes only strings with a non-blank part, so parts[0] exists; a one-letter
        // word gives an empty part[1..].
        var parts = input.Split(" ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var builder = new StringBuilder(parts[0].ToLowerInvariant());
        foreach (var part in parts.Skip(1))
        {
            builder.Append(char.ToUpperInvariant(part[0]));
            builder.Append(part[1..].ToLowerInvariant());
        }

        return builder.ToString();
    }
}

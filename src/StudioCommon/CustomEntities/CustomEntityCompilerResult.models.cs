using System.Collections.Immutable;
using Microsoft.CodeAnalysis;

namespace UiPath.StudioCommon.CustomEntities;

/// <summary>
/// Model for compilation results.
/// </summary>
public record CustomEntityCompilerResult()
{
    /// <summary>
    /// Gets the compiled assembly bytes.
    /// </summary>
    public byte[] Bytes { get; init; }

    /// <summary>
    /// Gets the syntax tree.
    /// </summary>
    public SyntaxTree SyntaxTree { get; init; }

    /// <summary>
    /// Gets a value indicating whether the compilation succeeded.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Gets compilation errors.
    /// </summary>
    public ImmutableArray<Diagnostic> CompilationErrors { get; init; } = ImmutableArray<Diagnostic>.Empty;
}

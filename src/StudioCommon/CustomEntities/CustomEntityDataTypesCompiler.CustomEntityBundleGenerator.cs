/*
 * Turns the entity types of a bundle into Roslyn type declarations, picking a change-notifying
 * generator for types that ask for change notifications and a plain one otherwise. When any type
 * asks for notifications, the shared event-args classes are appended. The helper class is appended
 * as well if a notifying generator signalled that it needs it.
 */
using System;
using System.Activities.DesignViewModels;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace UiPath.StudioCommon.CustomEntities;

internal partial class CustomEntityBundleGenerator
{
    /// <summary>
    /// Parsed once on first use and reused by every call; the template's first member is the helper
    /// class.
    /// </summary>
    private static readonly Lazy<ClassDeclarationSyntax> LazyCodeGenHelperSyntax = new(() =>
        (ClassDeclarationSyntax)SyntaxFactory.ParseCompilationUnit(CodeGenHelperTemplate).Members[0]);

    private static readonly Lazy<IEnumerable<ClassDeclarationSyntax>> LazyCodeGenArgsSyntax =
        new(() =>
            SyntaxFactory.ParseCompilationUnit(CodeGenArgsTemplate).Members.OfType<ClassDeclarationSyntax>());

    private readonly EntitiesBundle _bundle;
    private bool _codeGenHelperRequired;

    public CustomEntityBundleGenerator(EntitiesBundle bundle)
    {
        _bundle = bundle;
    }

    private CustomEntityTypeGenerator CreateGenerator(
        EntityType entityType, EntitiesBundle bundle)
    {
        CustomEntityTypeGenerator CreateNotifyChangesGenerator()
        {
            var gen = new CustomEntityTypeNotifyChangesGenerator(entityType, bundle);
            gen.CodeGenHelperRequired += (_, _) => _codeGenHelperRequired = true;
            return gen;
        }

        return entityType.GenerateChangeNotifications
            ? CreateNotifyChangesGenerator()
            : new CustomEntityTypeGenerator(entityType, bundle);
    }

    public IReadOnlyList<BaseTypeDeclarationSyntax> GenerateClasses()
    {
        // Clears the result of a previous call, since the flag lives on the instance.
        _codeGenHelperRequired = false;

        // ToList runs every generator now, so any CodeGenHelperRequired event has fired before the
        // flag is read below.
        var classes = _bundle.Types
            .Select(t => CreateGenerator(t, _bundle).GenerateTypeDeclaration()).Where(type => type is not null)
            .ToList();

        if (_bundle.Types.All(x => !x.GenerateChangeNotifications))
            return classes;

        if (_codeGenHelperRequired)
            classes.Add(LazyCodeGenHelperSyntax.Value);

        classes.AddRange(LazyCodeGenArgsSyntax.Value);

        return classes;
    }
}

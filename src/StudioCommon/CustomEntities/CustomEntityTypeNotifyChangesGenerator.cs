/*
 * Extends the custom entity class generator so generated classes raise property change
 * notifications. For each of INotifyPropertyChanging and INotifyPropertyChanged it picks one of
 * three cases, `None`, `ClrType` or `CustomEntity`, by walking the entity's base type chain
 * through `Bundle`. With `None`, the class gets the interface in its base list plus an event and
 * an On... method copied from parsed template source. With `ClrType`, it gets an On... method that
 * calls a helper class, and `CodeGenHelperRequired` is raised. With `CustomEntity`, this generator
 * adds nothing for that interface. Property code comes from
 * `CustomEntityPropertyNotifyChangesGenerator`.
 */
using System;
using System.Activities.DesignViewModels;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;

namespace UiPath.StudioCommon.CustomEntities
{
    /// <summary>
    /// Both GenerateClassDeclaration and AddBaseClasses recompute the kinds, so each call walks the
    /// base chain again.
    /// </summary>
    internal class CustomEntityTypeNotifyChangesGenerator : CustomEntityTypeGenerator
    {
        /// <summary>
        /// None means no ancestor supplies the interface. CustomEntity means a generated ancestor
        /// has GenerateChangeNotifications set. ClrType means a CLR base class implements the
        /// interface.
        /// </summary>
        internal enum InterfaceImplementationKind
        {
            None,
            CustomEntity,
            ClrType
        }

        /// <summary>
        /// The name is fully qualified with global:: so that it cannot bind to a user type or
        /// namespace that is also named System or ComponentModel.
        /// </summary>
        private static readonly BaseTypeSyntax NotifyPropertyChangingBaseTypeSyntax = SimpleBaseType(
            QualifiedName(QualifiedName(AliasQualifiedName(IdentifierName(Token(SyntaxKind.GlobalKeyword)), IdentifierName("System")), IdentifierName("ComponentModel")), IdentifierName(nameof(INotifyPropertyChanging))));

        private static readonly BaseTypeSyntax NotifyPropertyChangedBaseTypeSyntax = SimpleBaseType(
            QualifiedName(QualifiedName(AliasQualifiedName(IdentifierName(Token(SyntaxKind.GlobalKeyword)), IdentifierName("System")), IdentifierName("ComponentModel")), IdentifierName(nameof(INotifyPropertyChanged))));

        /// <summary>
        /// Only the members of Template are used. The class name and its unqualified base list are
        /// dropped after parsing, which is why the member bodies use global:: qualified names.
        /// </summary>
        private const string NotifyPropertyChangingMembers = @"
        internal class Template : INotifyPropertyChanging
        {
            public event global::System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

            protected virtual void OnPropertyChanging(string propertyName, global::System.Runtime.CompilerServices.ITuple tuple)
            {
                if (PropertyChanging == null) return;
                PropertyChanging.Invoke(this, new PropertyChangingEventArgs_bce574d32a4845c4b02032e8f265cf76(propertyName, tuple));
            }
        }";

        private const string NotifyPropertyChangedMembers = @"
     internal class Template : INotifyPropertyChanged
     {
         public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

         protected virtual void OnPropertyChanged(string propertyName, global::System.Runtime.CompilerServices.ITuple tuple)
         {
             if (PropertyChanged == null) return;
             PropertyChanged.Invoke(this, new PropertyChangedEventArgs_bce574d32a4845c4b02032e8f265cf76(propertyName, tuple));
         }
     }";

        /// <summary>
        /// A C# event can be invoked only inside the class that declares it, so a class deriving
        /// from a CLR type that already owns the event routes the call through the helper class
        /// instead of declaring a second event.
        /// </summary>
        private const string NotifyPropertyChangingReflectionInvoker = @"
     internal class Template
     {
         protected virtual void OnPropertyChanging(string propertyName, global::System.Runtime.CompilerServices.ITuple tuple)
         {
            CodeGenHelper_bce574d32a4845c4b02032e8f265cf76.OnPropertyChanging(this, propertyName, tuple);
         }
     }";

        private const string NotifyPropertyChangedReflectionInvoker = @"
 internal class Template
 {
     protected virtual void OnPropertyChanged(string propertyName, global::System.Runtime.CompilerServices.ITuple tuple)
     {
        CodeGenHelper_bce574d32a4845c4b02032e8f265cf76.OnPropertyChanged(this, propertyName, tuple);
     }
 }";

        /// <summary>
        /// Each template is parsed at most once, on first use. Members[0] is the Template class,
        /// and its members are cached as an array so they can be appended to any number of
        /// generated classes.
        /// </summary>
        private static readonly Lazy<IEnumerable<MemberDeclarationSyntax>> LazyNotifyPropertyChangingMembers =
            new Lazy<IEnumerable<MemberDeclarationSyntax>>(() =>
                (((ClassDeclarationSyntax)SyntaxFactory.ParseCompilationUnit(NotifyPropertyChangingMembers).Members[0])).Members.ToArray());

        private static readonly Lazy<IEnumerable<MemberDeclarationSyntax>> LazyNotifyPropertyChangedMembers =
            new Lazy<IEnumerable<MemberDeclarationSyntax>>(() =>
                (((ClassDeclarationSyntax)SyntaxFactory.ParseCompilationUnit(NotifyPropertyChangedMembers).Members[0])).Members.ToArray());

        private static readonly Lazy<IEnumerable<MemberDeclarationSyntax>> LazyNotifyPropertyChangingReflectionInvoker =
            new Lazy<IEnumerable<MemberDeclarationSyntax>>(() =>
                (((ClassDeclarationSyntax)SyntaxFactory.ParseCompilationUnit(NotifyPropertyChangingReflectionInvoker).Members[0])).Members.ToArray());

        private static readonly Lazy<IEnumerable<MemberDeclarationSyntax>> LazyNotifyPropertyChangedReflectionInvoker =
            new Lazy<IEnumerable<MemberDeclarationSyntax>>(() =>
                (((ClassDeclarationSyntax)SyntaxFactory.ParseCompilationUnit(NotifyPropertyChangedReflectionInvoker).Members[0])).Members.ToArray());

        public CustomEntityTypeNotifyChangesGenerator(EntityType type, EntitiesBundle bundle)
            : base(type, bundle)
        {
        }

        protected override CustomEntityPropertyGenerator CreatePropertyGenerator()
        {
            return new CustomEntityPropertyNotifyChangesGenerator(EntityType, AttributesGenerator);
        }

        /// <summary>
        /// The two switches run independently, so a class can mix cases, for example template
        /// members for INotifyPropertyChanging and a helper invoker for INotifyPropertyChanged.
        /// </summary>
        protected override ClassDeclarationSyntax GenerateClassDeclaration()
        {
            ClassDeclarationSyntax cls = base.GenerateClassDeclaration();

            switch (GetBaseNotifyPropertyChangingKind())
            {
                // The CustomEntity case has no branch here, so no event or On... method is added
                // for that interface.
                case InterfaceImplementationKind.None:
                    cls = cls.WithMembers(cls.Members.AddRange(LazyNotifyPropertyChangingMembers.Value));
                    break;
                case InterfaceImplementationKind.ClrType:
                    cls = cls.WithMembers(cls.Members.AddRange(LazyNotifyPropertyChangingReflectionInvoker.Value));
                    // Fires once for each interface in the ClrType case, so a single class can
                    // raise this event twice.
                    OnCodeGenHelperRequired();
                    break;
            }

            switch (GetBaseNotifyPropertyChangedKind())
            {
                case InterfaceImplementationKind.None:
                    cls = cls.WithMembers(cls.Members.AddRange(LazyNotifyPropertyChangedMembers.Value));
                    break;
                case InterfaceImplementationKind.ClrType:
                    cls = cls.WithMembers(cls.Members.AddRange(LazyNotifyPropertyChangedReflectionInvoker.Value));
                    OnCodeGenHelperRequired();
                    break;
            }

            return cls;
        }

        /// <summary>
        /// Raised while a class declaration is built, to signal that the generated code calls the
        /// helper class.
        /// </summary>
        public event EventHandler CodeGenHelperRequired;

        protected virtual void OnCodeGenHelperRequired()
        {
            CodeGenHelperRequired?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Interfaces are added only in the None case, matching the members that
        /// GenerateClassDeclaration adds. With ClrType or CustomEntity the interface already comes
        /// from the base class.
        /// </summary>
        protected override ClassDeclarationSyntax AddBaseClasses(ClassDeclarationSyntax cls)
        {
            cls = base.AddBaseClasses(cls);

            var baseTypes = new List<BaseTypeSyntax>();

            if (GetBaseNotifyPropertyChangingKind() == InterfaceImplementationKind.None)
                baseTypes.Add(NotifyPropertyChangingBaseTypeSyntax);

            if (GetBaseNotifyPropertyChangedKind() == InterfaceImplementationKind.None)
                baseTypes.Add(NotifyPropertyChangedBaseTypeSyntax);

            return cls.AddBaseListTypes(baseTypes.ToArray());
        }

        /// <summary>
        /// Yields the resolved entity ancestors, nearest first. It stops when a base has no
        /// definition name, when the name cannot be resolved, or when a name repeats.
        /// </summary>
        private IEnumerable<EntityType> FindBaseEntityTypes()
        {
            // Records names already yielded so that a cyclic chain such as B : C : B ends after C
            // instead of looping forever.
            var visited = new HashSet<string>();

            if (string.IsNullOrEmpty(EntityType.BaseType?.DefinitionName))
                yield break;

            if (!Bundle.TryResolveType(EntityType.BaseType.DefinitionName, out EntityType baseType))
                yield break;

            while (baseType != null)
            {
                visited.Add(baseType.Name);
                yield return baseType;
                // Resolves the next ancestor in one expression. Any failing condition sets
                // baseType to null, which ends the loop.
                baseType = string.IsNullOrEmpty(baseType.BaseType?.DefinitionName) || !Bundle.TryResolveType(baseType.BaseType.DefinitionName, out EntityType nextBaseType) || visited.Contains(nextBaseType.Name) ? null : nextBaseType;
            }
        }

        /// <summary>
        /// Example: A derives from entity B, and B derives from entity C, whose base is a CLR class
        /// implementing INotifyPropertyChanging. A's own base has no ClrType, so the first check
        /// fails. The chain is [B, C]. If neither B nor C generates notifications, LastOrDefault
        /// gives C, and C's CLR base makes the result ClrType.
        /// </summary>
        private InterfaceImplementationKind GetBaseNotifyPropertyChangingKind()
        {
            if (EntityType.BaseType == null)
                return InterfaceImplementationKind.None;

            bool HasClrTypeImplementingInterface(EntityType t) => typeof(INotifyPropertyChanging).IsAssignableFrom(t?.BaseType?.ClrType);

            // Catches an entity whose base reference is a CLR type directly, before any entity
            // chain is walked.
            if(HasClrTypeImplementingInterface(EntityType))
                return InterfaceImplementationKind.ClrType;

            var baseTypes = FindBaseEntityTypes().ToArray();

            // A generated ancestor with notifications turned on wins over a CLR type further up
            // the chain.
            if (baseTypes.Any(t => t.GenerateChangeNotifications))
                return InterfaceImplementationKind.CustomEntity;

            // Only the root of the chain can have a CLR base. An empty chain gives null, and the
            // null-conditional lambda then returns false.
            if(HasClrTypeImplementingInterface(baseTypes.LastOrDefault()))
                return InterfaceImplementationKind.ClrType;

            return InterfaceImplementationKind.None;
        }

        /// <summary>
        /// Same decision as GetBaseNotifyPropertyChangingKind, applied to INotifyPropertyChanged.
        /// </summary>
        private InterfaceImplementationKind GetBaseNotifyPropertyChangedKind()
        {
            if (EntityType.BaseType == null)
                return InterfaceImplementationKind.None;

            bool HasClrTypeImplementingInterface(EntityType t) => typeof(INotifyPropertyChanged).IsAssignableFrom(t?.BaseType?.ClrType);

            if (HasClrTypeImplementingInterface(EntityType))
                return InterfaceImplementationKind.ClrType;

            var baseTypes = FindBaseEntityTypes().ToArray();

            if (baseTypes.Any(t => t.GenerateChangeNotifications))
                return InterfaceImplementationKind.CustomEntity;

            if (HasClrTypeImplementingInterface(baseTypes.LastOrDefault()))
                return InterfaceImplementationKind.ClrType;

            return InterfaceImplementationKind.None;
        }
    }
}

namespace UiPath.StudioCommon.CustomEntities
{
    public record DiscardGeneratedAssemblyCommand
    {
        /// <summary>
        ///     The source for which to remove the assembly
        /// </summary>
        public ICustomAssembliesProvider Source { get; init; }

        /// <summary>
        ///     The name of the assembly that should be removed
        /// </summary>
        public string AssemblyName { get; init; }

        /// <summary>
        ///     The replacement assembly name is used for types defined in <b>AssemblyName</b> so that they can be safely
        ///     resolved without binding to the <b>AssemblyName</b>
        /// </summary>
        public string ReplacementAssemblyName { get; init; }

        /// <summary>
        /// Validate does not check Namespace or ReplacementAssemblyName, so either can be null
        /// after validation.
        /// </summary>
        public string Namespace { get; init; }

        public void Deconstruct(out ICustomAssembliesProvider source, out string assemblyName, out string replacementAssemblyName, out string nameSpace)
        {
            source = Source;
            assemblyName = AssemblyName;
            replacementAssemblyName = ReplacementAssemblyName;
            nameSpace = Namespace;
        }

        /// <summary>
        /// Only Source and AssemblyName are required to describe an assembly to discard.
        /// </summary>
        public void Validate()
        {
            if (Source is null)
            {
                throw new InvalidOperationException($"{nameof(Source)} is required");
            }

            // An empty name fails here just as null does.
            if (string.IsNullOrEmpty(AssemblyName))
            {
                throw new InvalidOperationException($"{nameof(AssemblyName)} is required");
            }
        }
    }
}

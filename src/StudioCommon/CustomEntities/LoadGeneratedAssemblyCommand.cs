/*
 * Carries what is needed to load one generated assembly: its provider, key, namespace and raw
 * bytes. Validate throws InvalidOperationException for the first of these that is missing or
 * empty.
 */
namespace UiPath.StudioCommon.CustomEntities
{
    public record LoadGeneratedAssemblyCommand
    {
        public ICustomAssembliesProvider Source { get; init; }
        /// <summary>
        /// Key has a plain setter rather than init, so it can be reassigned after construction.
        /// </summary>
        public EntityAssemblyKey Key { get; set; }
        public string Namespace { get; init; }
        public byte[] Bytes { get; init; }

        public void Deconstruct(out ICustomAssembliesProvider source, out EntityAssemblyKey key, out string nameSpace, out byte[] bytes)
        {
            source = Source;
            key = Key;
            nameSpace = Namespace;
            bytes = Bytes;
        }

        public void Validate()
        {
            if (Source is null)
            {
                throw new InvalidOperationException($"{nameof(Source)} is required");
            }

            // A null Key fails here too; nameof(Key.AssemblyName) evaluates to just
            // "AssemblyName", so the message reads "AssemblyName is required".
            if (string.IsNullOrEmpty(Key?.AssemblyName))
            {
                throw new InvalidOperationException($"{nameof(Key.AssemblyName)} is required");
            }

            if (string.IsNullOrEmpty(Namespace))
            {
                throw new InvalidOperationException($"{nameof(Namespace)} is required");
            }

            if (Bytes == null || Bytes.Length == 0)
            {
                throw new InvalidOperationException($"{nameof(Bytes)} is required");
            }
        }
    }
}

/*
 * Carries the assemblies discarded and added in one change of custom assemblies; neither list is
 * ever null, because the init accessors turn a null value into an empty array.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UiPath.StudioCommon.CustomEntities
{
    public record CustomAssembliesChangedArgs
    {
        private readonly IReadOnlyList<Assembly> _discarded = Array.Empty<Assembly>();
        public IReadOnlyList<Assembly> Discarded
        {
            get => _discarded;
            init => _discarded = value ?? Array.Empty<Assembly>();
        }

        private readonly IReadOnlyList<Assembly> _added = Array.Empty<Assembly>();
        public IReadOnlyList<Assembly> Added
        {
            get => _added;
            init => _added = value ?? Array.Empty<Assembly>();
        }
    }
}

/*
 * Builds the identity of a generated entity assembly from a view model's assembly and bundle
 * options, and prepares names and attributes for generated members. The three GetEntityAssemblyKey
 * overloads all lead to the Assembly overload, which does the validation.
 * EnsureValidCSharpIdentifier rewrites arbitrary text into identifier characters, while
 * AddPropertyAttributes keeps the original text as the JSON key and the display name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UiPath.StudioCommon.CustomEntities;
using System.Activities.ViewModels.Interfaces;
using System.Activities.DesignViewModels;

namespace UiPath.StudioCommon.CustomEntities
{
    internal static class EntityHelpers
    {
        /// <summary>
        /// A null view model gives a null assembly, so the ArgumentNullException comes from the
        /// Assembly overload and names viewModelAssembly.
        /// </summary>
        internal static EntityAssemblyKey GetEntityAssemblyKey(IDesignerPropertiesViewModel viewModel, BundleOptions options)
        {
            return GetEntityAssemblyKey(viewModel?.GetType().Assembly, options);
        }

        internal static EntityAssemblyKey GetEntityAssemblyKey(Type viewModelType, BundleOptions options)
        {
            return GetEntityAssemblyKey(viewModelType?.Assembly, options);
        }

        internal static EntityAssemblyKey GetEntityAssemblyKey(Assembly viewModelAssembly, BundleOptions options)
        {
            if (viewModelAssembly == null)
            {
                throw new ArgumentNullException(nameof(viewModelAssembly));
            }
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            AssemblyName assemblyIdentity = viewModelAssembly.GetName();
            // For example, assembly "Acme.Activities" with bundle " Orders " gives
            // "Acme.Activities", then the EntityAssemblyNameSuffix constant, then "Orders", joined
            // by dots.
            var jitNameSegments = new List<string> { assemblyIdentity.Name, CustomTypesConstants.EntityAssemblyNameSuffix, options.BundleName.Trim() };

            var jitName = string.Join(".", jitNameSegments);
            // A null or empty hash stays null instead of being Base64-encoded.
            string encodedHash = string.IsNullOrEmpty(options.Hash) ? null : JitAssemblyUtils.StringToBase64(options.Hash);

            // AssemblyName is created from BundleName as passed, not from the trimmed value used
            // in Name.
            return new EntityAssemblyKey
            {
                Name = jitName,
                Hash = encodedHash,
                AssemblyName = EntityAssemblyKey.CreateAssemblyName(options.BundleName)
            };
        }

        /// <summary>
        /// Hands the work to the options, so how the bundle is created depends on the BundleOptions
        /// instance.
        /// </summary>
        internal static Task<EntitiesBundle> GetEntitiesBundle(BundleOptions options)
        {
            return options.CreateBundle();
        }

        /// <summary>
        /// Keeps letters, and digits after the first character, and replaces every other character
        /// with "_{hex code}_", so "1st Name" becomes "_31_st_20_Name". The input must be
        /// non-empty, because reading the first character of an empty span throws.
        /// </summary>
        internal static string EnsureValidCSharpIdentifier(this string identifier)
        {
            // The capacity is 1.5 times the input length, with a minimum of 200, because escapes
            // make the output longer.
            var sb = new StringBuilder(Math.Max((int)(identifier.Length * 1.5), 200));

            var nameSpan = identifier.AsSpan();

            var firstChar = nameSpan[0];
            if (char.IsLetter(firstChar))
            {
                sb.Append(firstChar);
            }
            else
            {
                sb.Append($"_{(int)(firstChar):X}_");
            }

            var nameWithoutStart = nameSpan[1..];
            for (var i = 0; i < nameWithoutStart.Length; i++)
            {
                var c = nameWithoutStart[i];
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append($"_{(int)c:X}_");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Both attributes carry the unchanged original name, so the JSON key and the displayed
        /// name stay the original text even when the C# identifier was rewritten.
        /// </summary>
        internal static IReadOnlyList<EntityAttribute> AddPropertyAttributes(this string originalEntityName)
        {
            var jsonPropertyArgument = new EntityAttributeArgumentValue(originalEntityName);
            var jsonPropertyAttribute = new EntityAttribute(typeof(JsonPropertyAttribute))
            {
                ConstructorArguments = new List<EntityAttributeArgumentValue> { jsonPropertyArgument }
            };

            var displayNameArgument = new EntityAttributeArgumentValue(originalEntityName);
            var displayNameAttribute = new EntityAttribute(typeof(DisplayNameAttribute))
            {
                ConstructorArguments = new List<EntityAttributeArgumentValue> { displayNameArgument }
            };
            return new List<EntityAttribute> { jsonPropertyAttribute, displayNameAttribute }.AsReadOnly();
        }
    }
}

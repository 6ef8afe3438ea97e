/*
 * Supplies System.Text.Json contract metadata for LicenseRecord and for the types of its
 * properties: the BillingInterval, LicenseState, LicenseType, ProductEdition and ProductFeature
 * enums, the ProductFeature array, DateTimeOffset, nullable DateTimeOffset and string. The
 * explicit IJsonTypeInfoResolver.GetTypeInfo sends each requested type to its Create method. That
 * method lets a matching converter from the options take over, and otherwise builds the metadata
 * by hand. The public Info properties fetch that metadata once through Options and keep it in a
 * private field. LicenseRecord is read through its twelve-argument constructor, because its
 * property setters throw, and written by Serializea2edd4b2, which emits the twelve properties in a
 * fixed order.
 */
namespace LicenseRecords {
    /// <summary>
    /// Serializer context tied to LicenseRecord by the JsonSerializable attribute. It is both the
    /// context handed to JsonSerializer calls and the resolver that turns a requested Type into
    /// JsonTypeInfo for a given set of options.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.3008")]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::LicenseRecords.LicenseRecord))]
    internal sealed class LicenseJsonContext2 : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Cache for BillingIntervalInfo. It stays null until the property is first read, then
        /// holds the metadata the options returned for BillingInterval.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.BillingInterval>? _BillingInterval;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.BillingInterval> BillingIntervalInfo
        {
            // The first read asks Options for the metadata and stores the cast result here, and
            // later reads return the stored instance. The options build that metadata through
            // their resolver and keep it in their own cache. When this context is that resolver,
            // the cast holds because Createa15cb783, or the converter branch of
            // TryGetTypeInfoForRuntimeCustomConverter, creates a JsonTypeInfo<BillingInterval>.
            get => _BillingInterval ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.BillingInterval>)Options.GetTypeInfo(typeof(global::LANLARIO.Commercial.BillingInterval));
        }

        /// <summary>
        /// Builds BillingInterval metadata for the given options and is reached from the explicit
        /// GetTypeInfo when that type is requested. A converter registered in options.Converters
        /// wins; the library's enum converter is used only when no registered converter claims the
        /// type.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.BillingInterval> Createa15cb783(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Because the options are checked first, a caller can add an enum converter, including
            // a converter factory, to Converters and have it used here instead of the default.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::LANLARIO.Commercial.BillingInterval>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.BillingInterval> jsonTypeInfo))
            {
                // GetEnumConverter supplies the library's default enum converter for these
                // options. It is built into value metadata because an enum is written as a single
                // JSON value, not as an object.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::LANLARIO.Commercial.BillingInterval>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::LANLARIO.Commercial.BillingInterval>(options));
            }

            // Set on both branches, so the returned metadata records this context as the resolver
            // that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cache behind LicenseInfo. It is filled on first read, in the same way as
        /// _BillingInterval.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LicenseRecords.LicenseRecord>? _License;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LicenseRecords.LicenseRecord> LicenseInfo
        {
            // Same lazy lookup as BillingIntervalInfo. This is the metadata to pass to
            // JsonSerializer for a whole LicenseRecord, for example
            // JsonSerializer.Serialize(record, LicenseJsonContext2.Default.LicenseInfo).
            get => _License ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LicenseRecords.LicenseRecord>)Options.GetTypeInfo(typeof(global::LicenseRecords.LicenseRecord));
        }

        /// <summary>
        /// Builds the object contract for LicenseRecord unless a runtime converter claims the type.
        /// The contract combines the twelve-argument constructor for reading, the property list
        /// from Mb97acf98, the parameter list from M5ef4db4a, and Serializea2edd4b2 for writing.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LicenseRecords.LicenseRecord> CreateLicenseRecord(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When a converter in the options handles LicenseRecord, that converter receives the
            // whole object and none of the object metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::LicenseRecords.LicenseRecord>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LicenseRecords.LicenseRecord> jsonTypeInfo))
            {
                // Three lists here must stay in step: the args index in the creator lambda, the
                // Position in M5ef4db4a, and the type array in
                // ConstructorAttributeProviderFactory. All three run from LicenseKey at 0 to
                // BillingInterval at 11. Reordering one without the others makes a cast fail or
                // picks the wrong constructor.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::LicenseRecords.LicenseRecord>
                {
                    // No parameterless creator is given, so reading builds the record through
                    // ObjectWithParameterizedConstructorCreator. The reader gathers constructor
                    // arguments into args by Position and then calls the creator once. For
                    // example, a JSON ExpiresAt value lands at Position 8 and is cast back to
                    // DateTimeOffset? from args[8]. BillingInterval missing from the JSON arrives
                    // at args[11] as Unspecified.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::LicenseRecords.LicenseRecord(
                        (string)args[0],
                        (string)args[1],
                        (string)args[2],
                        (global::LANLARIO.Commercial.ProductEdition)args[3],
                        (global::LANLARIO.Commercial.LicenseType)args[4],
                        (global::LANLARIO.Commercial.LicenseState)args[5],
                        (global::System.DateTimeOffset)args[6],
                        (global::System.DateTimeOffset?)args[7],
                        (global::System.DateTimeOffset?)args[8],
                        (global::System.DateTimeOffset?)args[9],
                        (global::LANLARIO.Commercial.ProductFeature[])args[10],
                        (global::LANLARIO.Commercial.BillingInterval)args[11]),
                    PropertyMetadataInitializer = _ => Mb97acf98(options),
                    ConstructorParameterMetadataInitializer = () => M5ef4db4a(),
                    ConstructorAttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, new global::System.Type[]{typeof(string), typeof(string), typeof(string), typeof(global::LANLARIO.Commercial.ProductEdition), typeof(global::LANLARIO.Commercial.LicenseType), typeof(global::LANLARIO.Commercial.LicenseState), typeof(global::System.DateTimeOffset), typeof(global::System.DateTimeOffset?), typeof(global::System.DateTimeOffset?), typeof(global::System.DateTimeOffset?), typeof(global::LANLARIO.Commercial.ProductFeature[]), typeof(global::LANLARIO.Commercial.BillingInterval)}, null),
                    SerializeHandler = Serializea2edd4b2,
                };

                // CreateObjectInfo turns the collected values into the JsonTypeInfo. The property
                // and parameter initializers are kept as delegates for the library to invoke
                // later, not run at this point.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Null leaves number handling to the options rather than fixing it for this type.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lists the twelve LicenseRecord properties with their getters; the library uses this list
        /// when it handles the record from metadata. Every Setter throws InvalidOperationException,
        /// so values reach a new record only through the constructor. Each JSON property is paired
        /// with a constructor parameter by name.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] Mb97acf98(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The size must equal the number of slots filled below, which is twelve. A new
            // property needs a larger array and its own slot.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[12];

            // LicenseKey is a public, non-virtual string property with no converter, ignore
            // condition or JSON name override of its own. The options therefore decide its key
            // naming, its converter and when it is skipped.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).LicenseKey,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.LicenseKey),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.LicenseKey), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatePropertyInfo binds these values to the options. With Converter left null, the
            // property uses the string converter the options resolve.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // The three string properties and Features are marked non-nullable in both directions.
            // With the options' RespectNullableAnnotations turned on, writing a null LicenseKey or
            // reading a JSON null into it raises an error. With that setting off, these flags
            // change nothing.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // InstanceId follows the same pattern as LicenseKey: a read-only string, a getter
            // only, and a name taken from the C# property.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).InstanceId,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.InstanceId),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.InstanceId), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Stored at index 1, the same number as InstanceId's constructor Position.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // Non-nullable when written and when read, as described for LicenseKey.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            // LicenseId is the third string and uses the same read-only pattern.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).LicenseId,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.LicenseId),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.LicenseId), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 2 completes the three string properties, which are the only ones of reference
            // type apart from Features.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // Edition is a ProductEdition enum. Its values go through whatever ProductEdition
            // metadata the options resolve, normally the metadata built by Createb4fa4224.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::LANLARIO.Commercial.ProductEdition>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).Edition,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.Edition),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.Edition), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::LANLARIO.Commercial.ProductEdition), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Value-type properties such as this enum get no IsGetNullable or IsSetNullable
            // settings, since they cannot hold null.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::LANLARIO.Commercial.ProductEdition>(options, info3);

            // Type is a LicenseType enum and follows the same pattern as Edition.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::LANLARIO.Commercial.LicenseType>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).Type,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.Type),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.Type), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::LANLARIO.Commercial.LicenseType), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Index 4 matches Type's constructor Position 4.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::LANLARIO.Commercial.LicenseType>(options, info4);

            // State is a LicenseState enum and follows the same pattern as Edition.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::LANLARIO.Commercial.LicenseState>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).State,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.State),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.State), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::LANLARIO.Commercial.LicenseState), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::LANLARIO.Commercial.LicenseState>(options, info5);

            // ActivatedAt is a plain DateTimeOffset; unlike the three dates after it, it cannot be
            // null.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).ActivatedAt,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.ActivatedAt),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.ActivatedAt), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Uses the DateTimeOffset metadata from the options, which is normally built by
            // Created9914a2ad.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info6);

            // LastVerifiedAt is a DateTimeOffset?, so a missing value is JSON null in both
            // directions. This matches IsNullable being true for constructor Position 7.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).LastVerifiedAt,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.LastVerifiedAt),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.LastVerifiedAt), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.DateTimeOffset?), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Resolved through the nullable converter from Created485dfe64, like the other two
            // nullable dates.
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset?>(options, info7);

            // ExpiresAt is nullable like LastVerifiedAt; its constructor parameter is Position 8.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).ExpiresAt,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.ExpiresAt),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.ExpiresAt), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.DateTimeOffset?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset?>(options, info8);

            // GraceUntil is the last nullable date and fills constructor Position 9.
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).GraceUntil,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.GraceUntil),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.GraceUntil), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.DateTimeOffset?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset?>(options, info9);

            // Features is an array of the ProductFeature enum. Its converter comes from the array
            // metadata the options resolve, normally the metadata built by
            // CreateProductFeatureArray.
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::LANLARIO.Commercial.ProductFeature[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).Features,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.Features),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.Features), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::LANLARIO.Commercial.ProductFeature[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 10, matching constructor Position 10 for Features.
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::LANLARIO.Commercial.ProductFeature[]>(options, info10);
            // Marked non-nullable like the strings, so with RespectNullableAnnotations on, a null
            // Features array is rejected in either direction. An empty array is allowed and
            // appears as [].
            properties[10].IsGetNullable = false;
            properties[10].IsSetNullable = false;

            // BillingInterval is the only constructor parameter with a default,
            // BillingInterval.Unspecified, so JSON without this key can still be read.
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::LANLARIO.Commercial.BillingInterval>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::LicenseRecords.LicenseRecord),
                Converter = null,
                Getter = static obj => ((global::LicenseRecords.LicenseRecord)obj).BillingInterval,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException(global::ResourceStrings.PropertyLacksPublicSetter()),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = nameof(global::LicenseRecords.LicenseRecord.BillingInterval),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::LicenseRecords.LicenseRecord).GetProperty(nameof(global::LicenseRecords.LicenseRecord.BillingInterval), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::LANLARIO.Commercial.BillingInterval), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Last slot. Indexes 0 through 11 are now all filled.
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::LANLARIO.Commercial.BillingInterval>(options, info11);

            // Returned in constructor order, which is also the order Serializea2edd4b2 writes.
            return properties;
        }

        /// <summary>
        /// Writes a LicenseRecord straight to the writer without walking the property metadata. The
        /// keys come from the pre-encoded PropName_ fields, so the JSON names are exactly the C#
        /// property names. They appear in this order: LicenseKey, InstanceId, LicenseId, Edition,
        /// Type, State, ActivatedAt, LastVerifiedAt, ExpiresAt, GraceUntil, Features,
        /// BillingInterval.
        /// </summary>
        private void Serializea2edd4b2(global::System.Text.Json.Utf8JsonWriter writer, global::LicenseRecords.LicenseRecord? value)
        {
            // A null record becomes a JSON null literal instead of an object, and nothing else is
            // written.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // The three strings go through WriteString directly; a null string is written as a
            // JSON null value under its key.
            writer.WriteStartObject();
            writer.WriteString(PropName_LicenseKey, value.LicenseKey);
            writer.WriteString(PropName_InstanceId, value.InstanceId);
            writer.WriteString(PropName_LicenseId, value.LicenseId);
            // Each enum is written as its property name first, then its value serialized through
            // that enum's metadata. The converter picked by the matching Create method therefore
            // decides the value's JSON form.
            writer.WritePropertyName(PropName_Edition);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Edition, ProductEditionInfo);
            writer.WritePropertyName(PropName_Type);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Type, LicenseTypeInfo);
            writer.WritePropertyName(PropName_State);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.State, LicenseStateInfo);
            // ActivatedAt uses the writer's own DateTimeOffset overload, which emits the ISO 8601
            // round-trip text, instead of going through DateTimeOffsetInfo.
            writer.WriteString(PropName_ActivatedAt, value.ActivatedAt);
            // The nullable dates go through NullableDateTimeOffsetInfo, so a date without a value
            // is written as key plus null rather than left out.
            writer.WritePropertyName(PropName_LastVerifiedAt);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.LastVerifiedAt, NullableDateTimeOffsetInfo);
            writer.WritePropertyName(PropName_ExpiresAt);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.ExpiresAt, NullableDateTimeOffsetInfo);
            writer.WritePropertyName(PropName_GraceUntil);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.GraceUntil, NullableDateTimeOffsetInfo);
            writer.WritePropertyName(PropName_Features);
            // Features is written by SerializeProductFeatureArray directly, which also turns a
            // null array into JSON null.
            SerializeProductFeatureArray(writer, value.Features);
            writer.WritePropertyName(PropName_BillingInterval);
            // BillingInterval is written through its metadata even when it holds Unspecified; no
            // default value is skipped.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.BillingInterval, BillingIntervalInfo);
            // Closes the object opened above. Every path past the null check writes all twelve
            // keys.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the twelve constructor parameters used when reading. Position is the index
        /// into args in ObjectWithParameterizedConstructorCreator, and ParameterType must match the
        /// cast at that index. Only LastVerifiedAt, ExpiresAt and GraceUntil are IsNullable, and
        /// only BillingInterval has a default.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] M5ef4db4a()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    // Each parameter takes its Name from the property it fills, through nameof. A
                    // JSON key read for LicenseKey is therefore routed to Position 0, and the same
                    // holds for each pairing down to BillingInterval at 11.
                    Name = nameof(global::LicenseRecords.LicenseRecord.LicenseKey),
                    ParameterType = typeof(string),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.InstanceId),
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.LicenseId),
                    ParameterType = typeof(string),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.Edition),
                    ParameterType = typeof(global::LANLARIO.Commercial.ProductEdition),
                    Position = 3,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.Type),
                    ParameterType = typeof(global::LANLARIO.Commercial.LicenseType),
                    Position = 4,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.State),
                    ParameterType = typeof(global::LANLARIO.Commercial.LicenseState),
                    Position = 5,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.ActivatedAt),
                    ParameterType = typeof(global::System.DateTimeOffset),
                    Position = 6,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.LastVerifiedAt),
                    ParameterType = typeof(global::System.DateTimeOffset?),
                    Position = 7,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.ExpiresAt),
                    ParameterType = typeof(global::System.DateTimeOffset?),
                    Position = 8,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.GraceUntil),
                    ParameterType = typeof(global::System.DateTimeOffset?),
                    Position = 9,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.Features),
                    ParameterType = typeof(global::LANLARIO.Commercial.ProductFeature[]),
                    Position = 10,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = nameof(global::LicenseRecords.LicenseRecord.BillingInterval),
                    ParameterType = typeof(global::LANLARIO.Commercial.BillingInterval),
                    Position = 11,
                    HasDefaultValue = true,
                    DefaultValue = global::LANLARIO.Commercial.BillingInterval.Unspecified,
                    IsNullable = false,
                },
            };
        }

        /// <summary>
        /// Cache for LicenseStateInfo, null until first read.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseState>? _LicenseState;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseState> LicenseStateInfo
        {
            // Lazy lookup of LicenseState metadata; Serializea2edd4b2 uses it to write State.
            get => _LicenseState ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseState>)Options.GetTypeInfo(typeof(global::LANLARIO.Commercial.LicenseState));
        }

        /// <summary>
        /// Builds LicenseState metadata the same way as Createa15cb783: a converter from the
        /// options first, otherwise the default enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseState> Createb193d3af(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::LANLARIO.Commercial.LicenseState>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseState> jsonTypeInfo))
            {
                // Runs only when no registered converter accepts LicenseState.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::LANLARIO.Commercial.LicenseState>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::LANLARIO.Commercial.LicenseState>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cache for LicenseTypeInfo, null until first read.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseType>? _LicenseType;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseType> LicenseTypeInfo
        {
            // Lazy lookup of LicenseType metadata; Serializea2edd4b2 uses it to write Type.
            get => _LicenseType ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseType>)Options.GetTypeInfo(typeof(global::LANLARIO.Commercial.LicenseType));
        }

        /// <summary>
        /// Builds LicenseType metadata with the same converter precedence as the other enums.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseType> Create8930cabf(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::LANLARIO.Commercial.LicenseType>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.LicenseType> jsonTypeInfo))
            {
                // The default enum converter is taken from these options, so any enum settings the
                // options carry apply here.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::LANLARIO.Commercial.LicenseType>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::LANLARIO.Commercial.LicenseType>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cache for ProductEditionInfo, null until first read.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductEdition>? _ProductEdition;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductEdition> ProductEditionInfo
        {
            // Lazy lookup of ProductEdition metadata; Serializea2edd4b2 uses it to write Edition.
            get => _ProductEdition ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductEdition>)Options.GetTypeInfo(typeof(global::LANLARIO.Commercial.ProductEdition));
        }

        /// <summary>
        /// Builds ProductEdition metadata: a registered converter if one accepts the type, else the
        /// default enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductEdition> Createb4fa4224(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::LANLARIO.Commercial.ProductEdition>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductEdition> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::LANLARIO.Commercial.ProductEdition>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::LANLARIO.Commercial.ProductEdition>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cache for ProductFeatureInfo, null until first read.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature>? _ProductFeature;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature> ProductFeatureInfo
        {
            // Lazy lookup of ProductFeature metadata; SerializeProductFeatureArray uses it once
            // per element.
            get => _ProductFeature ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature>)Options.GetTypeInfo(typeof(global::LANLARIO.Commercial.ProductFeature));
        }

        /// <summary>
        /// Builds metadata for a single ProductFeature value. The array metadata relies on it for
        /// each element.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature> Created05a1e4e(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::LANLARIO.Commercial.ProductFeature>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::LANLARIO.Commercial.ProductFeature>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::LANLARIO.Commercial.ProductFeature>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cache for ProductFeatureArrayInfo, null until first read.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature[]>? _ProductFeatureArray;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature[]> ProductFeatureArrayInfo
        {
            // Lazy lookup of the metadata for the whole ProductFeature array.
            get => _ProductFeatureArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature[]>)Options.GetTypeInfo(typeof(global::LANLARIO.Commercial.ProductFeature[]));
        }

        /// <summary>
        /// Builds metadata for ProductFeature[]. Without a runtime converter, this is array
        /// metadata whose elements use ProductFeature's own metadata, with
        /// SerializeProductFeatureArray as the write handler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature[]> CreateProductFeatureArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::LANLARIO.Commercial.ProductFeature[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::LANLARIO.Commercial.ProductFeature[]> jsonTypeInfo))
            {
                var arrayInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::LANLARIO.Commercial.ProductFeature[]>
                {
                    // No creator is given for the array; when reading, the library's array
                    // handling builds the array from the elements it reads.
                    ObjectCreator = null,
                    SerializeHandler = SerializeProductFeatureArray,
                };

                // CreateArrayInfo takes the element type, ProductFeature, as its type argument,
                // while the returned metadata describes the array.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::LANLARIO.Commercial.ProductFeature>(options, arrayInfo);
                // Null leaves number handling for the array to the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // Records this context as the origin of the array metadata, on either branch.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a ProductFeature array element by element. Serializea2edd4b2 calls it for
        /// Features, and the array metadata registers it as its write handler.
        /// </summary>
        private void SerializeProductFeatureArray(global::System.Text.Json.Utf8JsonWriter writer, global::LANLARIO.Commercial.ProductFeature[]? value)
        {
            // A null array is written as JSON null, not as an empty array.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            // Each element goes through ProductFeatureInfo, so all elements share that enum's
            // converter. A zero-length array skips the loop and produces just [] from the start
            // and end calls.
            for (int i = 0; i < value.Length; i++)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], ProductFeatureInfo);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cache for DateTimeOffsetInfo, null until first read.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>? _DateTimeOffset;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> DateTimeOffsetInfo
        {
            // Lazy lookup of DateTimeOffset metadata from Options.
            get => _DateTimeOffset ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset));
        }

        /// <summary>
        /// Builds DateTimeOffset metadata; ActivatedAt uses it when the record is handled from
        /// metadata.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> Created9914a2ad(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> jsonTypeInfo))
            {
                // DateTimeOffsetConverter is the library's built-in converter for this type and is
                // used only when no registered converter accepts DateTimeOffset.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DateTimeOffsetConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cache for NullableDateTimeOffsetInfo, null until first read.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?>? _NullableDateTimeOffset;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?> NullableDateTimeOffsetInfo
        {
            // Lazy lookup of DateTimeOffset? metadata; Serializea2edd4b2 uses it for the three
            // nullable dates.
            get => _NullableDateTimeOffset ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset?));
        }

        /// <summary>
        /// Builds DateTimeOffset? metadata. A registered converter for the nullable type wins;
        /// otherwise a nullable wrapper is used.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?> Created485dfe64(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?> jsonTypeInfo))
            {
                // GetNullableConverter builds a DateTimeOffset? converter on top of a
                // DateTimeOffset converter for these options. That converter writes null for a
                // value that has none and reads JSON null back as null.
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::System.DateTimeOffset>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cache for StringInfo, null until first read.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>? _String;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> StringInfo
        {
            // Lazy lookup of string metadata from Options.
            get => _String ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));
        }

        /// <summary>
        /// Builds string metadata. The three string properties of LicenseRecord use it when the
        /// record is handled from metadata.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create1e0c90d4(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo))
            {
                // StringConverter is the library's built-in string converter and is used only when
                // no registered converter accepts string.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Plain default options used in two ways: GeneratedSerializerOptions reports them, and the
        /// Default instance below is built on a copy of them.
        /// </summary>
        private static readonly global::System.Text.Json.JsonSerializerOptions _defaultOptions = new global::System.Text.Json.JsonSerializerOptions();

        /// <summary>
        /// The default <see cref="LicenseJsonContext2" /> associated with a default <see cref="global::System.Text.Json.JsonSerializerOptions" />.
        /// </summary>
        public static LicenseJsonContext2 Default { get; } = new LicenseJsonContext2(new global::System.Text.Json.JsonSerializerOptions(_defaultOptions));

        /// <summary>
        /// The source-generated options associated with this context.
        /// </summary>
        protected override global::System.Text.Json.JsonSerializerOptions? GeneratedSerializerOptions => _defaultOptions;

        /// <summary>
        /// Property names are encoded once as JSON text, so Serializea2edd4b2 does not encode them
        /// on every call. Because each comes from nameof, renaming a LicenseRecord property also
        /// changes its JSON key.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_LicenseKey = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.LicenseKey));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_InstanceId = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.InstanceId));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_LicenseId = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.LicenseId));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Edition = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.Edition));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Type = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.Type));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_State = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.State));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ActivatedAt = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.ActivatedAt));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_LastVerifiedAt = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.LastVerifiedAt));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ExpiresAt = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.ExpiresAt));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_GraceUntil = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.GraceUntil));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Features = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.Features));
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BillingInterval = global::System.Text.Json.JsonEncodedText.Encode(nameof(global::LicenseRecords.LicenseRecord.BillingInterval));

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseJsonContext2"/> class.
        /// </summary>
        public LicenseJsonContext2() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseJsonContext2"/> class
        /// with a specified <see cref="global::System.Text.Json.JsonSerializerOptions"/>.
        /// </summary>
        public LicenseJsonContext2(global::System.Text.Json.JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Looks in options.Converters for a converter that accepts TJsonMetadataType. On success
        /// it wraps that converter in value metadata, and each Create method returns that metadata
        /// in place of its own.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            // The converter returned here has already been expanded from any factory, so it
            // converts the type itself.
            global::System.Text.Json.Serialization.JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            // Any converter found takes over the whole type, even an object type such as
            // LicenseRecord.
            if (converter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            // Returning null with false tells the caller to build its own metadata.
            jsonTypeInfo = null;
            return false;
        }

        // If the type has custom converter return it; otherwise null.
        private static global::System.Text.Json.Serialization.JsonConverter? GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            // Walks the list in order, so when two converters accept the same type, the earlier
            // one wins.
            for (int i = 0; i < options.Converters.Count; i++)
            {
                global::System.Text.Json.Serialization.JsonConverter? converter = options.Converters[i];
                // The ?. skips null entries in the list, and comparing with true turns the
                // nullable result into a plain test.
                if (converter?.CanConvert(type) == true)
                {
                    // CanConvert was just checked, so the expansion does not check it again.
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            // Null means no registered converter accepts the type.
            return null;
        }

        /// <summary>
        /// Turns a converter into one usable for the given type. A factory is asked to create the
        /// concrete converter, and any other converter is returned unchanged.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // With validateCanConvert set, a converter that refuses the type raises
            // InvalidOperationException naming the converter's type and the target type.
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException(string.Format(global::ResourceStrings.ConverterNotCompatible(), converter.GetType(), type));
            }

            // A factory produces converters rather than converting; for example, a factory that
            // accepts every enum must be asked for the converter for this particular enum.
            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);
                // A factory that returns null or another factory leaves nothing to convert with,
                // so this fails with InvalidOperationException naming the factory.
                if (converter is null || converter is global::System.Text.Json.Serialization.JsonConverterFactory)
                {
                    throw new global::System.InvalidOperationException(string.Format(global::ResourceStrings.ConverterFactoryReturnsNull(), factory.GetType()));
                }
            }

            return converter;
        }

        /// <inheritdoc/>
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type)
        {
            // Answers through Options, so the result comes from the options' resolver and cache. A
            // type that nothing can resolve gives null instead of throwing.
            Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? typeInfo);
            return typeInfo;
        }

        /// <summary>
        /// Resolver entry point that the options call. An exact Type comparison picks the Create
        /// method for each of the ten supported types. Each call builds new metadata for the
        /// options passed in, which may differ from this context's own Options.
        /// </summary>
        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            // Types are compared for exact equality, so a derived type, or any array type other
            // than ProductFeature[], matches none of these branches.
            if (type == typeof(global::LANLARIO.Commercial.BillingInterval))
            {
                return Createa15cb783(options);
            }
            // LicenseRecord gets the full object contract, which in turn draws on the metadata for
            // the other nine types.
            if (type == typeof(global::LicenseRecords.LicenseRecord))
            {
                return CreateLicenseRecord(options);
            }
            if (type == typeof(global::LANLARIO.Commercial.LicenseState))
            {
                return Createb193d3af(options);
            }
            if (type == typeof(global::LANLARIO.Commercial.LicenseType))
            {
                return Create8930cabf(options);
            }
            if (type == typeof(global::LANLARIO.Commercial.ProductEdition))
            {
                return Createb4fa4224(options);
            }
            if (type == typeof(global::LANLARIO.Commercial.ProductFeature))
            {
                return Created05a1e4e(options);
            }
            // The array has its own branch; its element type ProductFeature is resolved separately
            // by the branch above.
            if (type == typeof(global::LANLARIO.Commercial.ProductFeature[]))
            {
                return CreateProductFeatureArray(options);
            }
            // DateTimeOffset and DateTimeOffset? are distinct types and get separate metadata.
            if (type == typeof(global::System.DateTimeOffset))
            {
                return Created9914a2ad(options);
            }
            if (type == typeof(global::System.DateTimeOffset?))
            {
                return Created485dfe64(options);
            }
            // string is the last supported type checked.
            if (type == typeof(string))
            {
                return Create1e0c90d4(options);
            }
            // Any other type returns null, leaving it to another resolver if the options have one;
            // int or List<ProductFeature>, for example, are not covered here.
            return null;
        }
    }
}

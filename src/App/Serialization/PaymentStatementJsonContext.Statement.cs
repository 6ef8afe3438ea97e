/*
 * Supplies System.Text.Json metadata for payment-statement types, built from delegates rather than
 * reflection. A statement's constructor takes thirteen parameters, the last a read-only list of
 * receipts. Allocation and receipt metadata each pair an eight-string parameterized constructor
 * with parameter metadata whose positions match the creator's argument slots. Each public TypeInfo
 * property resolves its type through Options once and keeps the result, while the Create methods
 * build the object info and stamp this context as its origin. Allocations also get a direct write
 * handler that emits a fixed eight-member object.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using App.Localization;

namespace App.Serialization;

internal sealed partial class PaymentStatementJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Describes the thirteen constructor parameters of the statement type, in the order the
    /// serializer fills its argument array. The serializer pairs each parameter with a property by
    /// name, so each Position must equal the matching constructor argument index.
    /// </summary>
    private static JsonParameterInfoValues[] BuildStatementParameters() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // Names come from StringTable rather than literals. The same accessor must also name
            // the matching property for binding by name to work.
            Name = StringTable.GetString361(),
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString531(),
            ParameterType = typeof(string),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString532(),
            ParameterType = typeof(string),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString533(),
            ParameterType = typeof(string),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString534(),
            ParameterType = typeof(string),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString535(),
            ParameterType = typeof(string),
            Position = 5,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString536(),
            ParameterType = typeof(string),
            Position = 6,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString537(),
            ParameterType = typeof(string),
            Position = 7,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString538(),
            ParameterType = typeof(string),
            Position = 8,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString539(),
            ParameterType = typeof(string),
            Position = 9,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString540(),
            ParameterType = typeof(string),
            Position = 10,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString541(),
            ParameterType = typeof(string),
            Position = 11,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString542(),
            ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::LANLARIO.Domain.PaymentStatementReceipt>),
            Position = 12,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        }
    };

    /// <summary>
    /// Gives typed access to allocation metadata. The first read fetches it from Options and stores
    /// it in allocationTypeInfo, so later reads skip the lookup.
    /// </summary>
    public JsonTypeInfo<global::LANLARIO.Domain.PaymentStatementAllocation> AllocationTypeInfo
    {
        // The cast relies on Options.GetTypeInfo returning the generic JsonTypeInfo for the exact
        // type requested.
        get => allocationTypeInfo ??= (JsonTypeInfo<global::LANLARIO.Domain.PaymentStatementAllocation>)this.Options.GetTypeInfo(typeof(global::LANLARIO.Domain.PaymentStatementAllocation));
    }

    /// <summary>
    /// Builds allocation metadata for the given options. It creates object metadata only when
    /// TryCreateValueInfo yields nothing, and marks the result as coming from this context either
    /// way.
    /// </summary>
    private JsonTypeInfo<global::LANLARIO.Domain.PaymentStatementAllocation> CreateAllocationTypeInfo(JsonSerializerOptions options)
    {
        // When TryCreateValueInfo supplies metadata, every object-building step below is skipped
        // and only the origin is recorded.
        if (!TryCreateValueInfo<global::LANLARIO.Domain.PaymentStatementAllocation>(options, out JsonTypeInfo<global::LANLARIO.Domain.PaymentStatementAllocation>? jsonTypeInfo))
        {
            // Wires construction, property and parameter metadata, and fast-path writing together
            // for one object type.
            var objectInfo = new JsonObjectInfoValues<global::LANLARIO.Domain.PaymentStatementAllocation>
            {
                // With no parameterless creator, deserialization must go through the
                // eight-argument constructor. For example, args[2], args[6] and args[7] may hold
                // null because they are cast to string?, matching the nullable parameters at those
                // positions.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static (args) => new global::LANLARIO.Domain.PaymentStatementAllocation((string)args[0], (string)args[1], (string?)args[2], (string)args[3], (string)args[4], (string)args[5], (string?)args[6], (string?)args[7]),
                PropertyMetadataInitializer = _ => CreateAllocationProperties(options),
                ConstructorParameterMetadataInitializer = () => CreateAllocationParameters(),
                ConstructorAttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetConstructor(new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) }),
                SerializeHandler = WriteAllocation
            };
            // CreateObjectInfo only stores the initializers here. CreateAllocationProperties and
            // CreateAllocationParameters run when the serializer asks for property or parameter
            // metadata.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::LANLARIO.Domain.PaymentStatementAllocation>(options, objectInfo);
            // A null NumberHandling leaves number handling to the options-level setting instead of
            // overriding it for this type.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set after both branches, so metadata from TryCreateValueInfo is also attributed to this
        // context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Returns property metadata for all eight allocation properties, each with a static getter, a
    /// setter and a reflection-based attribute lookup. Array order follows the constructor
    /// parameter order.
    /// </summary>
    private static JsonPropertyInfo[] CreateAllocationProperties(JsonSerializerOptions options)
    {
        // The size must equal the number of entries filled below; an unfilled slot would stay
        // null.
        var properties = new JsonPropertyInfo[8];
        // Id is typed string? here, but its get and set are marked non-nullable just after
        // creation.
        var info0 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::LANLARIO.Domain.PaymentStatementAllocation),
            Converter = null,
            Getter = static (obj) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).Id,
            Setter = static (obj, value) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).Id = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = StringTable.CachedString543(),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), System.Array.Empty<Type>(), null),
        };
        // CreatePropertyInfo binds the values to these options. The lambdas capture nothing, so
        // they can stay static.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);
        // Marking get and set as non-nullable lets the serializer reject null for this property
        // when nullable annotations are respected. Slots 2, 6 and 7 leave these flags unset, in
        // line with their nullable constructor parameters.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        var info1 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::LANLARIO.Domain.PaymentStatementAllocation),
            Converter = null,
            Getter = static (obj) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).VatCategory,
            Setter = static (obj, value) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).VatCategory = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = StringTable.CachedString544(),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetProperty("VatCategory", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), System.Array.Empty<Type>(), null),
        };
        // VatCategory gets the same non-nullable marking as Id.
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        var info2 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::LANLARIO.Domain.PaymentStatementAllocation),
            Converter = null,
            Getter = static (obj) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).VatRate,
            Setter = static (obj, value) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).VatRate = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = StringTable.CachedString545(),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetProperty("VatRate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), System.Array.Empty<Type>(), null),
        };
        // VatRate keeps the default nullability, matching the nullable constructor parameter at
        // position 2.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

        // From here the three amount properties are declared as string. Their names reuse
        // StringTable entries 536 to 538, the same ones that name statement parameters 6 to 8.
        var info3 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::LANLARIO.Domain.PaymentStatementAllocation),
            Converter = null,
            Getter = static (obj) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).NetAmount,
            Setter = static (obj, value) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).NetAmount = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = StringTable.CachedString536(),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetProperty("NetAmount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), System.Array.Empty<Type>(), null),
        };
        // NetAmount, TaxAmount and GrossAmount are all marked non-nullable for both reading and
        // writing.
        properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;

        var info4 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::LANLARIO.Domain.PaymentStatementAllocation),
            Converter = null,
            Getter = static (obj) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).TaxAmount,
            Setter = static (obj, value) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).TaxAmount = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = StringTable.CachedString537(),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetProperty("TaxAmount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), System.Array.Empty<Type>(), null),
        };
        properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
        properties[4].IsGetNullable = false;
        properties[4].IsSetNullable = false;

        var info5 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::LANLARIO.Domain.PaymentStatementAllocation),
            Converter = null,
            Getter = static (obj) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).GrossAmount,
            Setter = static (obj, value) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).GrossAmount = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = StringTable.CachedString538(),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetProperty("GrossAmount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), System.Array.Empty<Type>(), null),
        };
        properties[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
        properties[5].IsGetNullable = false;
        properties[5].IsSetNullable = false;

        // ExemptionReason and ExemptionReasonCode are optional strings with no nullability
        // marking, like VatRate.
        var info6 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::LANLARIO.Domain.PaymentStatementAllocation),
            Converter = null,
            Getter = static (obj) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).ExemptionReason,
            Setter = static (obj, value) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).ExemptionReason = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = StringTable.CachedString546(),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetProperty("ExemptionReason", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), System.Array.Empty<Type>(), null),
        };
        // Slots 6 and 7 close the array. Adding a property means growing the array, adding a
        // constructor argument and a parameter entry at the same position, and writing it in
        // WriteAllocation.
        properties[6] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info6);

        var info7 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::LANLARIO.Domain.PaymentStatementAllocation),
            Converter = null,
            Getter = static (obj) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).ExemptionReasonCode,
            Setter = static (obj, value) => ((global::LANLARIO.Domain.PaymentStatementAllocation)obj).ExemptionReasonCode = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = StringTable.CachedString547(),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementAllocation).GetProperty("ExemptionReasonCode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), System.Array.Empty<Type>(), null),
        };
        properties[7] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info7);

        // The returned array is used as built. Nothing here checks it for gaps.
        return properties;
    }

    /// <summary>
    /// Serializes an allocation straight to the writer without walking property metadata. It emits
    /// the same eight members in the same order as the property array.
    /// </summary>
    private void WriteAllocation(Utf8JsonWriter writer, global::LANLARIO.Domain.PaymentStatementAllocation? value)
    {
        // A null allocation becomes a JSON null literal instead of an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // Each member is written unconditionally, so a null string value comes out as a JSON null
        // pair rather than being omitted. For example, an allocation without an exemption reason
        // still yields eight members, with ExemptionReason null.
        writer.WriteStartObject();
        writer.WriteString(EncodedName014, value.Id);
        writer.WriteString(EncodedName015, value.VatCategory);
        // VatRate's name comes from StringTable here, while the other members use the EncodedName
        // fields.
        writer.WriteString(StringTable.CachedString545(), value.VatRate);
        // The amounts are written as JSON strings, matching their string type, not as numbers.
        writer.WriteString(EncodedName007, value.NetAmount);
        writer.WriteString(EncodedName008, value.TaxAmount);
        writer.WriteString(EncodedName009, value.GrossAmount);
        writer.WriteString(EncodedName017, value.ExemptionReason);
        writer.WriteString(EncodedName018, value.ExemptionReasonCode);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Describes the eight allocation constructor parameters. Positions 0 to 7 index the args array
    /// that the creator in CreateAllocationTypeInfo casts from, and each name matches a property
    /// name from CreateAllocationProperties.
    /// </summary>
    private static JsonParameterInfoValues[] CreateAllocationParameters() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // Position 0 and its name match property slot 0. Reordering either list without the
            // other would pair values with the wrong constructor argument.
            Name = StringTable.CachedString543(),
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString544(),
            ParameterType = typeof(string),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString545(),
            ParameterType = typeof(string),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString536(),
            ParameterType = typeof(string),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString537(),
            ParameterType = typeof(string),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString538(),
            ParameterType = typeof(string),
            Position = 5,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString546(),
            ParameterType = typeof(string),
            Position = 6,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true,
        },
        new JsonParameterInfoValues
        {
            Name = StringTable.CachedString547(),
            ParameterType = typeof(string),
            Position = 7,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true,
        }
    };

    /// <summary>
    /// Gives typed access to receipt metadata, cached in receiptTypeInfo after the first lookup
    /// through Options. The statement's twelfth parameter is a list of this type.
    /// </summary>
    public JsonTypeInfo<global::LANLARIO.Domain.PaymentStatementReceipt> ReceiptTypeInfo
    {
        // As with AllocationTypeInfo, only the first read pays for the Options lookup.
        get => receiptTypeInfo ??= (JsonTypeInfo<global::LANLARIO.Domain.PaymentStatementReceipt>)this.Options.GetTypeInfo(typeof(global::LANLARIO.Domain.PaymentStatementReceipt));
    }

    /// <summary>
    /// Mirrors CreateAllocationTypeInfo for receipts. It uses the receipt-specific property and
    /// parameter builders and WriteReceipt as the write handler.
    /// </summary>
    private JsonTypeInfo<global::LANLARIO.Domain.PaymentStatementReceipt> CreateReceiptTypeInfo(JsonSerializerOptions options)
    {
        // If TryCreateValueInfo supplies the metadata, the object-info construction below is
        // skipped.
        if (!TryCreateValueInfo<global::LANLARIO.Domain.PaymentStatementReceipt>(options, out JsonTypeInfo<global::LANLARIO.Domain.PaymentStatementReceipt>? jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::LANLARIO.Domain.PaymentStatementReceipt>
            {
                // Receipts also have no parameterless creator. Their constructor takes eight
                // strings, with slots 2, 6 and 7 cast to string? and so allowed to be null.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static (args) => new global::LANLARIO.Domain.PaymentStatementReceipt((string)args[0], (string)args[1], (string?)args[2], (string)args[3], (string)args[4], (string)args[5], (string?)args[6], (string?)args[7]),
                PropertyMetadataInitializer = _ => CreateReceiptPropertyInfos(options),
                ConstructorParameterMetadataInitializer = () => CreateReceiptParameterInfos(),
                ConstructorAttributeProviderFactory = static () => typeof(global::LANLARIO.Domain.PaymentStatementReceipt).GetConstructor(new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) }),
                SerializeHandler = WriteReceipt
            };
            // As for allocations, the property and parameter initializers are stored and only run
            // on demand.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::LANLARIO.Domain.PaymentStatementReceipt>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // Recording this context as the origin happens for both branches, so it applies to every
        // receipt metadata instance returned.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}

/*
 * Supplies System.Text.Json metadata and direct write routines for TaxSubtotal, StatementReference
 * and InvoiceDocument. For TaxSubtotal and StatementReference there are three pieces that have to
 * agree: property descriptors built from accessor delegates, constructor-parameter descriptors
 * whose positions index the argument array, and a writer that emits the same properties in the
 * same order. The public type-info properties cache whatever Options returns for their type. The
 * Build methods either keep the result of TryCreateValueInfo or assemble object metadata whose
 * property and parameter lists the library produces lazily, on first need. No parameterless
 * creator is supplied anywhere, so reading any of these types always goes through a constructor.
 */
#pragma warning disable CS0618
#nullable disable annotations
#nullable enable warnings
#pragma warning disable CS0162, IL2026, IL3050
namespace App.Serialization
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal sealed partial class PaymentStatementJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Builds the ten property descriptors for TaxSubtotal in a fixed order. Each one binds a
        /// getter and setter delegate, which cast the boxed object to TaxSubtotal, to the name
        /// returned by a StringTable call. CreateInvoiceDetailsParameters and WriteInvoiceDetails
        /// must keep this same order and these same names, so any property added here has to be
        /// added there at the matching position.
        /// </summary>
        private static JsonPropertyInfo[] CreateInvoiceDetailsProperties(JsonSerializerOptions options)
        {
            // The array size must equal the number of descriptors filled below; a tenth slot left
            // null or an eleventh write would fail at run time.
            JsonPropertyInfo[] props = new JsonPropertyInfo[10];

            // The AttributeProviderFactory repeats the same StringTable name so that reflection
            // can find the public instance property of that name and type declared directly on
            // TaxSubtotal, which is used for attribute lookup. If the name or type drifts,
            // GetProperty returns null and no attributes are found.
            var info0 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetIsTaxable(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetIsTaxable(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString554(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString554(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatePropertyInfo binds the descriptor to these options. Slot 0 lines up with
            // parameter position 0 and with the first value WriteInvoiceDetails writes.
            props[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            // Percent is a non-nullable decimal, so a JSON null cannot be read into it and the
            // value always serializes as a number.
            var info1 = new JsonPropertyInfoValues<decimal>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetPercent(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetPercent(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString555(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString555(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(decimal), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 1 matches constructor position 1 and the second written property.
            props[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            // Both scheme strings keep the default nullability flags, so null is accepted in
            // either direction.
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetTaxSchemeId(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetTaxSchemeId(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString556(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString556(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 2 matches constructor position 2 and the third written property.
            props[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            // The scheme name descriptor follows the same Get/Set method pattern as the scheme id.
            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetTaxSchemeName(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetTaxSchemeName(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString557(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString557(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 3 matches constructor position 3 and the fourth written property.
            props[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            // VatCategory is read and assigned as a plain property, unlike the other nine, which
            // go through Get and Set methods.
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).VatCategory,
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).VatCategory = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString544(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString544(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 4 matches constructor position 4, whose parameter descriptor is also marked
            // non-nullable.
            props[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            // When the options enforce nullable annotations, writing a null VatCategory is
            // reported as an error instead of producing JSON null.
            props[4].IsGetNullable = false;
            // Under the same option, reading JSON null into VatCategory is rejected rather than
            // stored.
            props[4].IsSetNullable = false;

            // The three decimal? descriptors map JSON null to null and a JSON number to a value,
            // so a missing amount round-trips as null rather than as 0.
            var info5 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetTaxableAmount(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetTaxableAmount(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString545(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString545(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 5 matches constructor position 5 and the taxable amount written after the
            // DiscountPropertyName key.
            props[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            // The tax amount descriptor uses the same nullable decimal handling as the taxable
            // amount.
            var info6 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetTaxAmount(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetTaxAmount(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString558(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString558(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 6 matches constructor position 6.
            props[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            // The rate amount descriptor is the last of the three nullable decimal descriptors.
            var info7 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetRateAmount(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetRateAmount(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString559(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString559(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 7 matches constructor position 7.
            props[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);

            // The two exemption strings are nullable in both metadata and parameters.
            var info8 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetExemptionReason(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetExemptionReason(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString560(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString560(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 8 matches constructor position 8.
            props[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);

            // The exemption reason code is the final descriptor, filling the last array slot.
            var info9 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.TaxSubtotal),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.TaxSubtotal)obj).GetExemptionReasonCode(),
                Setter = static (obj, value) => ((global::App.Serialization.TaxSubtotal)obj).SetExemptionReasonCode(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString561(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.TaxSubtotal).GetProperty(global::App.Localization.StringTable.CachedString561(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 9 matches constructor position 9 and the last property WriteInvoiceDetails
            // writes.
            props[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);

            // The library calls this lazily, through a property initializer, the first time it
            // needs the property list.
            return props;
        }

        /// <summary>
        /// Writes a TaxSubtotal directly to the writer, without walking the property descriptors.
        /// The JSON keys come from the context's encoded-name fields used here, so a renamed
        /// property must be changed both in those fields and in the StringTable-based metadata if
        /// the two paths are to produce the same output.
        /// </summary>
        private void WriteInvoiceDetails(Utf8JsonWriter writer, global::App.Serialization.TaxSubtotal? value)
        {
            // A null TaxSubtotal becomes a JSON null literal rather than an empty object.
            if (value is null)
            {
                // This writes the value slot only; any property name was already written by the
                // caller.
                writer.WriteNullValue();
                // Returning here keeps the start and end object calls below from running for a
                // null value.
                return;
            }

            // This opens the object; the WriteEndObject call at the end must stay paired with it.
            writer.WriteStartObject();
            // WriteBoolean emits the literal true or false.
            writer.WriteBoolean(EncodedName026, value.GetIsTaxable());
            // The non-nullable percent is written directly as a JSON number.
            writer.WriteNumber(AmountPropertyName, value.GetPercent());
            // WriteString with a null string writes the key followed by JSON null, so the key is
            // never dropped.
            writer.WriteString(EncodedName028, value.GetTaxSchemeId());
            // Same null behaviour as the scheme id: null produces the key with a null value.
            writer.WriteString(CurrencyPropertyName, value.GetTaxSchemeName());
            // VatCategory is written without a null check here, even though its metadata is marked
            // non-nullable.
            writer.WriteString(EncodedName015, value.VatCategory);
            // The key is written on its own because the value below is written by a separate
            // serializer call.
            writer.WritePropertyName(DiscountPropertyName);
            // NullableDecimalTypeInfo writes either null or the number, so for example null gives
            // the key with null, and 12.50m gives 12.50.
            JsonSerializer.Serialize(writer, value.GetTaxableAmount(), NullableDecimalTypeInfo);
            // The key for the tax amount, written before its value.
            writer.WritePropertyName(EncodedName030);
            // The tax amount uses the same split key-then-value pattern.
            JsonSerializer.Serialize(writer, value.GetTaxAmount(), NullableDecimalTypeInfo);
            // The key for the rate amount, written before its value.
            writer.WritePropertyName(EncodedName031);
            // The rate amount is the last nullable decimal, written the same way.
            JsonSerializer.Serialize(writer, value.GetRateAmount(), NullableDecimalTypeInfo);
            // Both exemption strings, like the scheme strings, write null as a JSON null value.
            writer.WriteString(EncodedName032, value.GetExemptionReason());
            // The exemption reason code is the final key, matching descriptor slot 9.
            writer.WriteString(CodePropertyName, value.GetExemptionReasonCode());
            // Closes the object opened above, leaving the writer at the same depth it had on
            // entry.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Returns the ten constructor-parameter descriptors. Each Position is the index of that
        /// value in the argument array passed to the object creator. The names match the property
        /// names, which lets the deserializer route each JSON property to its constructor argument.
        /// </summary>
        private static JsonParameterInfoValues[]? CreateInvoiceDetailsParameters()
        {
            // IsNullable is false for the bool and decimal entries, which are value types, and for
            // the VatCategory string at position 4, matching that property's flags.
            return new JsonParameterInfoValues[]
            {
                new JsonParameterInfoValues
                {
                    // HasDefaultValue is false on every entry, so no parameter gets a declared
                    // default value from this metadata.
                    Name = global::App.Localization.StringTable.CachedString554(),
                    ParameterType = typeof(bool),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString555(),
                    ParameterType = typeof(decimal),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString556(),
                    ParameterType = typeof(string),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString557(),
                    ParameterType = typeof(string),
                    Position = 3,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString544(),
                    ParameterType = typeof(string),
                    Position = 4,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString545(),
                    ParameterType = typeof(decimal?),
                    Position = 5,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString558(),
                    ParameterType = typeof(decimal?),
                    Position = 6,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString559(),
                    ParameterType = typeof(decimal?),
                    Position = 7,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString560(),
                    ParameterType = typeof(string),
                    Position = 8,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString561(),
                    ParameterType = typeof(string),
                    Position = 9,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                }
            };
        }

        /// <summary>
        /// Exposes the StatementReference metadata, fetched once through Options.
        /// </summary>
        public JsonTypeInfo<global::App.Serialization.StatementReference> DocumentTypeInfo
        {
            // The first read asks Options for the StatementReference metadata, casts it to the
            // generic form and stores it in cachedDocumentTypeInfo; later reads return the stored
            // instance without asking again.
            get => cachedDocumentTypeInfo ?? (cachedDocumentTypeInfo = (JsonTypeInfo<global::App.Serialization.StatementReference>)Options.GetTypeInfo(typeof(global::App.Serialization.StatementReference)));
        }

        /// <summary>
        /// Produces the StatementReference metadata and marks it as coming from this context.
        /// </summary>
        private JsonTypeInfo<global::App.Serialization.StatementReference> BuildDocumentTypeInfo(JsonSerializerOptions options)
        {
            // Object metadata is assembled only when TryCreateValueInfo returns false; otherwise
            // its info is kept as is.
            if (!TryCreateValueInfo<global::App.Serialization.StatementReference>(options, out JsonTypeInfo<global::App.Serialization.StatementReference> info))
            {
                // Describes how to create, populate and write a StatementReference.
                var objectInfo = new JsonObjectInfoValues<global::App.Serialization.StatementReference>
                {
                    // With ObjectCreator null there is no parameterless path. The creator casts
                    // args[0] to InvoicePaymentStatement and args[1] to string, which depends on
                    // the Position values 0 and 1 in CreateDocumentParameters. The property
                    // initializer captures options and ignores its own argument. The attribute
                    // factory looks for the constructor taking exactly those two types, public or
                    // not.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::App.Serialization.StatementReference(
                        (global::LANLARIO.Domain.InvoicePaymentStatement)args[0],
                        (string)args[1]),
                    PropertyMetadataInitializer = _ => CreateDocumentProperties(options),
                    ConstructorParameterMetadataInitializer = CreateDocumentParameters,
                    ConstructorAttributeProviderFactory = static () => typeof(global::App.Serialization.StatementReference).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[]{typeof(global::LANLARIO.Domain.InvoicePaymentStatement), typeof(string)}, null),
                    SerializeHandler = WriteDocument
                };

                // CreateObjectInfo combines the creator, the lazy initializers and WriteDocument
                // into one JsonTypeInfo.
                info = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Leaving NumberHandling at default sets no override for this type.
                info.NumberHandling = default;
            }

            // The resolver is assigned on both paths, including when TryCreateValueInfo supplied
            // the info.
            info.OriginatingResolver = this;
            // The same info object is returned whichever branch produced it.
            return info;
        }

        /// <summary>
        /// Builds the two StatementReference property descriptors; both are marked non-nullable.
        /// </summary>
        private static JsonPropertyInfo[] CreateDocumentProperties(JsonSerializerOptions options)
        {
            // Two slots, matching the two constructor parameters.
            JsonPropertyInfo[] props = new JsonPropertyInfo[2];

            // The statement descriptor uses the GetStatement and SetStatement methods.
            var info0 = new JsonPropertyInfoValues<global::LANLARIO.Domain.InvoicePaymentStatement>
            {
                // The attribute factory resolves the property by the name from CachedString553 and
                // the InvoicePaymentStatement type.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.StatementReference),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.StatementReference)obj).GetStatement(),
                Setter = static (obj, value) => ((global::App.Serialization.StatementReference)obj).SetStatement(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString553(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.StatementReference).GetProperty(global::App.Localization.StringTable.CachedString553(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(global::LANLARIO.Domain.InvoicePaymentStatement), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 0 matches constructor position 0 and the first key WriteDocument writes.
            props[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Under enforced nullable annotations, a null statement is rejected when writing.
            props[0].IsGetNullable = false;
            // Under the same option, JSON null cannot be read into the statement.
            props[0].IsSetNullable = false;

            // The reference string goes through the GetReference and SetReference methods.
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Serialization.StatementReference),
                Converter = null,
                Getter = static obj => ((global::App.Serialization.StatementReference)obj).GetReference(),
                Setter = static (obj, value) => ((global::App.Serialization.StatementReference)obj).SetReference(value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = global::App.Localization.StringTable.CachedString562(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::App.Serialization.StatementReference).GetProperty(global::App.Localization.StringTable.CachedString562(), global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 1 matches constructor position 1.
            props[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            // As with the statement, a null reference is an error when writing under enforced
            // annotations.
            props[1].IsGetNullable = false;
            // Reading JSON null into the reference is likewise rejected under that option.
            props[1].IsSetNullable = false;

            // Called lazily through the PropertyMetadataInitializer in BuildDocumentTypeInfo.
            return props;
        }

        /// <summary>
        /// Writes a StatementReference directly as an object holding the nested statement followed
        /// by the reference string.
        /// </summary>
        private void WriteDocument(Utf8JsonWriter writer, global::App.Serialization.StatementReference? value)
        {
            // A null reference becomes JSON null instead of an object.
            if (value is null)
            {
                // Only the value is written; the caller has already handled any enclosing key.
                writer.WriteNullValue();
                // Returning skips the object framing for a null value.
                return;
            }

            // This opens the object; it is paired with WriteEndObject below.
            writer.WriteStartObject();
            // The key is written alone because the nested value comes from a separate routine.
            writer.WritePropertyName(DetailsPropertyName);
            // SerializeInvoiceStatement must write exactly one JSON value here, or the surrounding
            // object becomes malformed.
            SerializeInvoiceStatement(writer, value.GetStatement());
            // A null reference is written as JSON null despite the non-nullable metadata.
            writer.WriteString(EncodedName034, value.GetReference());
            // Closes the object, restoring the writer's depth.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Both parameters are non-nullable and have no defaults, so both values come from the
        /// JSON.
        /// </summary>
        private static JsonParameterInfoValues[]? CreateDocumentParameters()
        {
            // Position 0 and 1 decide which slot of args each value lands in for the creator
            // lambda.
            return new JsonParameterInfoValues[]
            {
                new JsonParameterInfoValues
                {
                    // The name from CachedString553 matches property slot 0, so the JSON statement
                    // value fills args[0].
                    Name = global::App.Localization.StringTable.CachedString553(),
                    ParameterType = typeof(global::LANLARIO.Domain.InvoicePaymentStatement),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new JsonParameterInfoValues
                {
                    Name = global::App.Localization.StringTable.CachedString562(),
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                }
            };
        }

        /// <summary>
        /// Exposes the InvoiceDocument metadata with the same lazy caching as DocumentTypeInfo.
        /// </summary>
        public JsonTypeInfo<global::App.Serialization.InvoiceDocument> RecordTypeInfo
        {
            // The first read stores the Options result in cachedRecordTypeInfo; later reads reuse
            // it.
            get => cachedRecordTypeInfo ?? (cachedRecordTypeInfo = (JsonTypeInfo<global::App.Serialization.InvoiceDocument>)Options.GetTypeInfo(typeof(global::App.Serialization.InvoiceDocument)));
        }

        /// <summary>
        /// Produces the InvoiceDocument metadata in the same two-path form as
        /// BuildDocumentTypeInfo.
        /// </summary>
        private JsonTypeInfo<global::App.Serialization.InvoiceDocument> BuildRecordTypeInfo(JsonSerializerOptions options)
        {
            // The fallback object metadata is used only when TryCreateValueInfo fails.
            if (!TryCreateValueInfo<global::App.Serialization.InvoiceDocument>(options, out JsonTypeInfo<global::App.Serialization.InvoiceDocument> info))
            {
                // Describes how to create, populate and write an InvoiceDocument.
                var objectInfo = new JsonObjectInfoValues<global::App.Serialization.InvoiceDocument>
                {
                    // The creator does not call a fixed constructor. Activator.CreateInstance
                    // picks one at run time from the runtime types of args, whose order comes from
                    // CreateConstructorParameters. The attribute factory takes the first
                    // constructor with exactly 28 parameters, public or not; if none exists,
                    // Array.Find returns null. Serialization uses WriteOrderNode.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => (global::App.Serialization.InvoiceDocument)global::System.Activator.CreateInstance(typeof(global::App.Serialization.InvoiceDocument), args)!,
                    PropertyMetadataInitializer = _ => CreatePropertyInfos(options),
                    ConstructorParameterMetadataInitializer = CreateConstructorParameters,
                    ConstructorAttributeProviderFactory = static () => global::System.Array.Find(typeof(global::App.Serialization.InvoiceDocument).GetConstructors(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance), constructor => constructor.GetParameters().Length == 28),
                    SerializeHandler = WriteOrderNode
                };

                // CreateObjectInfo ties the creator, the initializers and WriteOrderNode into one
                // JsonTypeInfo.
                info = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // No type-level NumberHandling override is set.
                info.NumberHandling = default;
            }

            // As for StatementReference, this context is recorded as the resolver on both paths.
            info.OriginatingResolver = this;
            // The returned info serves InvoiceDocument reads and writes for these options.
            return info;
        }
    }
}
#nullable restore
#pragma warning restore CS0162, IL2026, IL3050
#pragma warning restore CS0618

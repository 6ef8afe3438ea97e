/*
 * Builds, once per process, the serializer settings and the pre-escaped JSON property names for a
 * System.Text.Json serializer context that also implements IJsonTypeInfoResolver. CamelCaseOptions
 * holds a camel-case naming policy, and Default is an instance of this context built on a copy of
 * those options. The 110 JsonEncodedText fields each encode the string returned by one StringTable
 * method. Every member here is private static readonly, so the type initializer sets all of them
 * in the order written, and they are available to the rest of the partial class without being
 * rebuilt on each call.
 */
using App.Localization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace App.Serialization
{
	internal sealed partial class PaymentStatementJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
	{
		/// <summary>
		/// The camel-case policy rewrites CLR member names when the serializer derives JSON names
		/// from them, so BuyerName becomes buyerName and Amount becomes amount. This field must
		/// stay above Default, because static initializers in one file run top to bottom. If
		/// Default came first, this field would still be null when Default's copy constructor runs,
		/// which throws ArgumentNullException and fails the whole type initializer.
		/// </summary>
		private static readonly JsonSerializerOptions CamelCaseOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

		/// <summary>
		/// The context gets a new JsonSerializerOptions copied from CamelCaseOptions rather than
		/// CamelCaseOptions itself. It therefore works with its own options instance, which carries
		/// the same naming policy. Because Default is private, it can be reached only from inside
		/// this class.
		/// </summary>
		private static readonly PaymentStatementJsonContext Default = new PaymentStatementJsonContext(new JsonSerializerOptions(CamelCaseOptions));

		/// <summary>
		/// Each JsonEncodedText is escaped once here with the default encoder and then reused, so
		/// the same property name is not escaped again on every write. The encoded text is written
		/// exactly as stored, which means the camel-case policy above never touches these names.
		/// Each StringTable string must already hold the exact spelling wanted in the JSON. Encode
		/// throws on a null string or on invalid UTF-16. Because this runs in a static initializer,
		/// such a failure shows up as TypeInitializationException the first time the class is used.
		/// </summary>
		private static readonly JsonEncodedText EncodedName001 = JsonEncodedText.Encode(StringTable.GetString362());

		private static readonly JsonEncodedText EncodedName002 = JsonEncodedText.Encode(StringTable.CachedString635());

		private static readonly JsonEncodedText EncodedName003 = JsonEncodedText.Encode(StringTable.CachedString636());

		/// <summary>
		/// CurrencyName and CurrencyPropertyName further down are two separate fields, each
		/// encoding its own StringTable entry. Nothing in this file links them, so editing one
		/// leaves the other unchanged.
		/// </summary>
		private static readonly JsonEncodedText CurrencyName = JsonEncodedText.Encode(StringTable.CachedString637());

		private static readonly JsonEncodedText EncodedName005 = JsonEncodedText.Encode(StringTable.CachedString638());

		private static readonly JsonEncodedText BuyerNameName = JsonEncodedText.Encode(StringTable.CachedString639());

		private static readonly JsonEncodedText EncodedName007 = JsonEncodedText.Encode(StringTable.CachedString640());

		private static readonly JsonEncodedText EncodedName008 = JsonEncodedText.Encode(StringTable.CachedString641());

		private static readonly JsonEncodedText EncodedName009 = JsonEncodedText.Encode(StringTable.CachedString642());

		private static readonly JsonEncodedText EncodedName010 = JsonEncodedText.Encode(StringTable.CachedString643());

		private static readonly JsonEncodedText EncodedName011 = JsonEncodedText.Encode(StringTable.CachedString644());

		private static readonly JsonEncodedText EncodedName012 = JsonEncodedText.Encode(StringTable.CachedString645());

		private static readonly JsonEncodedText EncodedName013 = JsonEncodedText.Encode(StringTable.CachedString646());

		private static readonly JsonEncodedText EncodedName014 = JsonEncodedText.Encode(StringTable.CachedString647());

		private static readonly JsonEncodedText EncodedName015 = JsonEncodedText.Encode(StringTable.CachedString648());

		/// <summary>
		/// JsonEncodedText equality compares the encoded text. If two of these fields are built
		/// from identical strings, they compare equal, and nothing here detects or rejects such
		/// duplicates.
		/// </summary>
		private static readonly JsonEncodedText DiscountPropertyName = JsonEncodedText.Encode(StringTable.CachedString649());

		private static readonly JsonEncodedText EncodedName017 = JsonEncodedText.Encode(StringTable.CachedString650());

		private static readonly JsonEncodedText EncodedName018 = JsonEncodedText.Encode(StringTable.CachedString651());

		private static readonly JsonEncodedText EncodedName019 = JsonEncodedText.Encode(StringTable.CachedString652());

		private static readonly JsonEncodedText EncodedName020 = JsonEncodedText.Encode(StringTable.CachedString653());

		private static readonly JsonEncodedText EncodedName021 = JsonEncodedText.Encode(StringTable.CachedString654());

		private static readonly JsonEncodedText EncodedName022 = JsonEncodedText.Encode(StringTable.CachedString655());

		/// <summary>
		/// Most names come from consecutively numbered CachedString methods, but this one and a few
		/// others call GetString methods instead. The position of each field in this list fixes the
		/// order in which those StringTable methods run during type initialization.
		/// </summary>
		private static readonly JsonEncodedText EncodedName023 = JsonEncodedText.Encode(StringTable.GetString364());

		private static readonly JsonEncodedText EncodedName024 = JsonEncodedText.Encode(StringTable.CachedString656());

		/// <summary>
		/// Like every field in this list, DetailsPropertyName holds a struct value fixed at type
		/// initialization. Readonly prevents reassignment, and JsonEncodedText offers no way to
		/// change its text, so the value stays the same for the life of the process.
		/// </summary>
		private static readonly JsonEncodedText DetailsPropertyName = JsonEncodedText.Encode(StringTable.CachedString657());

		private static readonly JsonEncodedText EncodedName026 = JsonEncodedText.Encode(StringTable.CachedString658());

		/// <summary>
		/// A field named in words, such as AmountPropertyName, is initialized exactly like the
		/// numbered ones. Its name is not checked against the string it encodes, so confirm the
		/// StringTable method it calls before relying on the name.
		/// </summary>
		private static readonly JsonEncodedText AmountPropertyName = JsonEncodedText.Encode(StringTable.CachedString659());

		private static readonly JsonEncodedText EncodedName028 = JsonEncodedText.Encode(StringTable.CachedString660());

		private static readonly JsonEncodedText CurrencyPropertyName = JsonEncodedText.Encode(StringTable.CachedString661());

		private static readonly JsonEncodedText EncodedName030 = JsonEncodedText.Encode(StringTable.CachedString662());

		private static readonly JsonEncodedText EncodedName031 = JsonEncodedText.Encode(StringTable.CachedString663());

		private static readonly JsonEncodedText EncodedName032 = JsonEncodedText.Encode(StringTable.CachedString664());

		private static readonly JsonEncodedText CodePropertyName = JsonEncodedText.Encode(StringTable.CachedString665());

		private static readonly JsonEncodedText EncodedName034 = JsonEncodedText.Encode(StringTable.CachedString666());

		private static readonly JsonEncodedText EncodedName035 = JsonEncodedText.Encode(StringTable.CachedString667());

		private static readonly JsonEncodedText EncodedName036 = JsonEncodedText.Encode(StringTable.CachedString668());

		private static readonly JsonEncodedText EncodedName037 = JsonEncodedText.Encode(StringTable.CachedString669());

		private static readonly JsonEncodedText EncodedName038 = JsonEncodedText.Encode(StringTable.CachedString670());

		private static readonly JsonEncodedText EncodedName039 = JsonEncodedText.Encode(StringTable.CachedString671());

		private static readonly JsonEncodedText EncodedName040 = JsonEncodedText.Encode(StringTable.CachedString672());

		private static readonly JsonEncodedText EncodedName041 = JsonEncodedText.Encode(StringTable.CachedString673());

		private static readonly JsonEncodedText EncodedName042 = JsonEncodedText.Encode(StringTable.CachedString674());

		private static readonly JsonEncodedText EncodedName043 = JsonEncodedText.Encode(StringTable.CachedString675());

		private static readonly JsonEncodedText EncodedName044 = JsonEncodedText.Encode(StringTable.CachedString676());

		private static readonly JsonEncodedText EncodedName045 = JsonEncodedText.Encode(StringTable.CachedString677());

		private static readonly JsonEncodedText EncodedName046 = JsonEncodedText.Encode(StringTable.CachedString678());

		private static readonly JsonEncodedText EncodedName047 = JsonEncodedText.Encode(StringTable.CachedString679());

		private static readonly JsonEncodedText EncodedName048 = JsonEncodedText.Encode(StringTable.CachedString680());

		private static readonly JsonEncodedText EncodedName049 = JsonEncodedText.Encode(StringTable.CachedString681());

		private static readonly JsonEncodedText EncodedName050 = JsonEncodedText.Encode(StringTable.CachedString682());

		private static readonly JsonEncodedText EncodedName051 = JsonEncodedText.Encode(StringTable.CachedString683());

		private static readonly JsonEncodedText EncodedName052 = JsonEncodedText.Encode(StringTable.CachedString684());

		private static readonly JsonEncodedText EncodedName053 = JsonEncodedText.Encode(StringTable.CachedString685());

		private static readonly JsonEncodedText EncodedName054 = JsonEncodedText.Encode(StringTable.CachedString686());

		private static readonly JsonEncodedText EncodedName055 = JsonEncodedText.Encode(StringTable.CachedString687());

		private static readonly JsonEncodedText EncodedName056 = JsonEncodedText.Encode(StringTable.CachedString688());

		private static readonly JsonEncodedText EncodedName057 = JsonEncodedText.Encode(StringTable.CachedString689());

		private static readonly JsonEncodedText EncodedName058 = JsonEncodedText.Encode(StringTable.CachedString690());

		private static readonly JsonEncodedText EncodedName059 = JsonEncodedText.Encode(StringTable.CachedString691());

		private static readonly JsonEncodedText EncodedName060 = JsonEncodedText.Encode(StringTable.CachedString692());

		private static readonly JsonEncodedText EncodedName061 = JsonEncodedText.Encode(StringTable.CachedString693());

		/// <summary>
		/// This is another GetString call placed among the CachedString calls. Moving this line
		/// changes only when its StringTable method runs relative to the others, not the text it
		/// produces.
		/// </summary>
		private static readonly JsonEncodedText EncodedName062 = JsonEncodedText.Encode(StringTable.GetString294());

		private static readonly JsonEncodedText EncodedName063 = JsonEncodedText.Encode(StringTable.CachedString694());

		private static readonly JsonEncodedText EncodedName064 = JsonEncodedText.Encode(StringTable.CachedString695());

		private static readonly JsonEncodedText EncodedName065 = JsonEncodedText.Encode(StringTable.CachedString696());

		private static readonly JsonEncodedText EncodedName066 = JsonEncodedText.Encode(StringTable.CachedString697());

		private static readonly JsonEncodedText EncodedName067 = JsonEncodedText.Encode(StringTable.CachedString698());

		private static readonly JsonEncodedText EncodedName068 = JsonEncodedText.Encode(StringTable.CachedString699());

		private static readonly JsonEncodedText EncodedName069 = JsonEncodedText.Encode(StringTable.CachedString700());

		private static readonly JsonEncodedText EncodedName070 = JsonEncodedText.Encode(StringTable.CachedString701());

		private static readonly JsonEncodedText EncodedName071 = JsonEncodedText.Encode(StringTable.CachedString702());

		private static readonly JsonEncodedText EncodedName072 = JsonEncodedText.Encode(StringTable.CachedString703());

		private static readonly JsonEncodedText EncodedName073 = JsonEncodedText.Encode(StringTable.CachedString704());

		private static readonly JsonEncodedText EncodedName074 = JsonEncodedText.Encode(StringTable.CachedString705());

		private static readonly JsonEncodedText EncodedName075 = JsonEncodedText.Encode(StringTable.CachedString706());

		private static readonly JsonEncodedText EncodedName076 = JsonEncodedText.Encode(StringTable.CachedString707());

		private static readonly JsonEncodedText EncodedName077 = JsonEncodedText.Encode(StringTable.CachedString708());

		private static readonly JsonEncodedText EncodedName078 = JsonEncodedText.Encode(StringTable.CachedString709());

		private static readonly JsonEncodedText EncodedName079 = JsonEncodedText.Encode(StringTable.CachedString710());

		private static readonly JsonEncodedText EncodedName080 = JsonEncodedText.Encode(StringTable.CachedString711());

		private static readonly JsonEncodedText EncodedName081 = JsonEncodedText.Encode(StringTable.CachedString712());

		private static readonly JsonEncodedText EncodedName082 = JsonEncodedText.Encode(StringTable.CachedString713());

		private static readonly JsonEncodedText EncodedName083 = JsonEncodedText.Encode(StringTable.CachedString714());

		private static readonly JsonEncodedText EncodedName084 = JsonEncodedText.Encode(StringTable.CachedString715());

		private static readonly JsonEncodedText EncodedName085 = JsonEncodedText.Encode(StringTable.CachedString716());

		private static readonly JsonEncodedText EncodedName086 = JsonEncodedText.Encode(StringTable.CachedString717());

		private static readonly JsonEncodedText EncodedName087 = JsonEncodedText.Encode(StringTable.CachedString718());

		private static readonly JsonEncodedText EncodedName088 = JsonEncodedText.Encode(StringTable.CachedString719());

		private static readonly JsonEncodedText EncodedName089 = JsonEncodedText.Encode(StringTable.CachedString720());

		private static readonly JsonEncodedText EncodedName090 = JsonEncodedText.Encode(StringTable.CachedString721());

		private static readonly JsonEncodedText EncodedName091 = JsonEncodedText.Encode(StringTable.CachedString722());

		private static readonly JsonEncodedText EncodedName092 = JsonEncodedText.Encode(StringTable.CachedString723());

		private static readonly JsonEncodedText EncodedName093 = JsonEncodedText.Encode(StringTable.CachedString724());

		/// <summary>
		/// To add a property name, add one more field to this list with its own Encode call. Its
		/// position decides only when its StringTable method runs during initialization.
		/// </summary>
		private static readonly JsonEncodedText EncodedName094 = JsonEncodedText.Encode(StringTable.GetString326());

		private static readonly JsonEncodedText EncodedName095 = JsonEncodedText.Encode(StringTable.CachedString725());

		private static readonly JsonEncodedText EncodedName096 = JsonEncodedText.Encode(StringTable.CachedString726());

		private static readonly JsonEncodedText EncodedName097 = JsonEncodedText.Encode(StringTable.CachedString727());

		private static readonly JsonEncodedText EncodedName098 = JsonEncodedText.Encode(StringTable.CachedString728());

		/// <summary>
		/// The CachedString numbers increase by one per field, but the fields that call GetString
		/// break the sequence. As a result, a field's position in the list does not match its
		/// CachedString number; for example, EncodedName100 below calls CachedString729.
		/// </summary>
		private static readonly JsonEncodedText EncodedName099 = JsonEncodedText.Encode(StringTable.GetString368());

		private static readonly JsonEncodedText EncodedName100 = JsonEncodedText.Encode(StringTable.CachedString729());

		private static readonly JsonEncodedText EncodedName101 = JsonEncodedText.Encode(StringTable.CachedString730());

		private static readonly JsonEncodedText EncodedName102 = JsonEncodedText.Encode(StringTable.CachedString731());

		private static readonly JsonEncodedText EncodedName103 = JsonEncodedText.Encode(StringTable.CachedString732());

		private static readonly JsonEncodedText EncodedName104 = JsonEncodedText.Encode(StringTable.CachedString733());

		private static readonly JsonEncodedText EncodedName105 = JsonEncodedText.Encode(StringTable.CachedString734());

		private static readonly JsonEncodedText EncodedName106 = JsonEncodedText.Encode(StringTable.CachedString735());

		private static readonly JsonEncodedText EncodedName107 = JsonEncodedText.Encode(StringTable.CachedString736());

		private static readonly JsonEncodedText EncodedName108 = JsonEncodedText.Encode(StringTable.CachedString737());

		private static readonly JsonEncodedText EncodedName109 = JsonEncodedText.Encode(StringTable.CachedString738());

		/// <summary>
		/// This is the last of the 110 encoded names. All of them are built when the type is first
		/// touched, and a failed type initializer is not retried. A failure in any single
		/// StringTable call or Encode therefore leaves the whole class unusable for the rest of the
		/// process, not just this one name.
		/// </summary>
		private static readonly JsonEncodedText EncodedName110 = JsonEncodedText.Encode(StringTable.CachedString739());
	}
}

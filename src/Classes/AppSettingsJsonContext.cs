using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace PDFLight.Classes;

// Source-generated serializer context for AppSettings.
[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(AppSettings))]
[System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.15.3008")]
internal sealed partial class AppSettingsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean>? _Boolean;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Double>? _Double;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Single>? _Single;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.AppSettings>? _AppSettings;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Favorite>? _Favorite;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Stamp>? _Stamp;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.StampPosition>? _StampPosition;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>>? _DictionaryStringDateTime;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>>? _DictionaryStringInt32;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>>? _ListFavorite;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>>? _ListStamp;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>>? _ListString;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime>? _DateTime;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int32>? _Int32;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.String>? _String;

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Boolean"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean> Boolean => _Boolean ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean>)Options.GetTypeInfo(typeof(global::System.Boolean));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean> Create_Boolean(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Boolean>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Boolean>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Double"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Double> Double => _Double ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Double>)Options.GetTypeInfo(typeof(global::System.Double));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Double> Create_Double(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Double>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Double> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Double>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DoubleConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Single"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Single> Single => _Single ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Single>)Options.GetTypeInfo(typeof(global::System.Single));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Single> Create_Single(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Single>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Single> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Single>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.SingleConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::PDFLight.Classes.AppSettings"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.AppSettings> AppSettings => _AppSettings ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.AppSettings>)Options.GetTypeInfo(typeof(global::PDFLight.Classes.AppSettings));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.AppSettings> Create_AppSettings(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::PDFLight.Classes.AppSettings>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.AppSettings> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::PDFLight.Classes.AppSettings> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::PDFLight.Classes.AppSettings>
            {
                ObjectCreator = () => new global::PDFLight.Classes.AppSettings(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => AppSettingsPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::PDFLight.Classes.AppSettings).GetConstructor(InstanceMemberBindingFlags, binder: null, new global::System.Type[] { }, modifiers: null),
                SerializeHandler = AppSettingsSerializeHandler
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::PDFLight.Classes.AppSettings>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::PDFLight.Classes.Favorite"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Favorite> Favorite => _Favorite ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Favorite>)Options.GetTypeInfo(typeof(global::PDFLight.Classes.Favorite));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Favorite> Create_Favorite(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::PDFLight.Classes.Favorite>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Favorite> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::PDFLight.Classes.Favorite> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::PDFLight.Classes.Favorite>
            {
                ObjectCreator = () => new global::PDFLight.Classes.Favorite(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => FavoritePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::PDFLight.Classes.Favorite).GetConstructor(InstanceMemberBindingFlags, binder: null, new global::System.Type[] { }, modifiers: null),
                SerializeHandler = null
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::PDFLight.Classes.Favorite>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::PDFLight.Classes.Stamp"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Stamp> Stamp => _Stamp ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Stamp>)Options.GetTypeInfo(typeof(global::PDFLight.Classes.Stamp));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Stamp> Create_Stamp(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::PDFLight.Classes.Stamp>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.Stamp> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::PDFLight.Classes.Stamp> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::PDFLight.Classes.Stamp>
            {
                ObjectCreator = () => new global::PDFLight.Classes.Stamp(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => StampPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::PDFLight.Classes.Stamp).GetConstructor(InstanceMemberBindingFlags, binder: null, new global::System.Type[] { }, modifiers: null),
                SerializeHandler = null
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::PDFLight.Classes.Stamp>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::PDFLight.Classes.StampPosition"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.StampPosition> StampPosition => _StampPosition ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.StampPosition>)Options.GetTypeInfo(typeof(global::PDFLight.Classes.StampPosition));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.StampPosition> Create_StampPosition(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::PDFLight.Classes.StampPosition>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PDFLight.Classes.StampPosition> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::PDFLight.Classes.StampPosition> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::PDFLight.Classes.StampPosition>
            {
                ObjectCreator = () => new global::PDFLight.Classes.StampPosition(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => StampPositionPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::PDFLight.Classes.StampPosition).GetConstructor(InstanceMemberBindingFlags, binder: null, new global::System.Type[] { }, modifiers: null),
                SerializeHandler = null
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::PDFLight.Classes.StampPosition>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Collections.Generic.Dictionary{TKey, TValue}"/> type for <see cref="global::System.DateTime"/>.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>> DictionaryStringDateTime => _DictionaryStringDateTime ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>> Create_DictionaryStringDateTime(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>, global::System.String, global::System.DateTime>(options, new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<global::System.String, global::System.DateTime>>
            {
                ObjectCreator = () => new global::System.Collections.Generic.Dictionary<string, global::System.DateTime>(),
                SerializeHandler = DictionaryStringDateTimeSerializeHandler
            });
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Collections.Generic.Dictionary{TKey, TValue}"/> type for <see cref="global::System.Int32"/>.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>> DictionaryStringInt32 => _DictionaryStringInt32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>> Create_DictionaryStringInt32(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>, global::System.String, global::System.Int32>(options, new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Int32>>
            {
                ObjectCreator = () => new global::System.Collections.Generic.Dictionary<string, global::System.Int32>(),
                SerializeHandler = DictionaryStringInt32SerializeHandler
            });
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Collections.Generic.List{T}"/> type for <see cref="global::PDFLight.Classes.Favorite"/>.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>> ListFavorite => _ListFavorite ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>> Create_ListFavorite(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>, global::PDFLight.Classes.Favorite>(options, new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>>
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::PDFLight.Classes.Favorite>(),
                SerializeHandler = ListFavoriteSerializeHandler
            });
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Collections.Generic.List{T}"/> type for <see cref="global::PDFLight.Classes.Stamp"/>.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>> ListStamp => _ListStamp ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>> Create_ListStamp(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>, global::PDFLight.Classes.Stamp>(options, new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>>
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::PDFLight.Classes.Stamp>(),
                SerializeHandler = ListStampSerializeHandler
            });
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Collections.Generic.List{T}"/> type for <see cref="global::System.String"/>.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>> ListString => _ListString ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::System.String>));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>> Create_ListString(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::System.String>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::System.String>, global::System.String>(options, new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::System.String>>
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::System.String>(),
                SerializeHandler = ListStringSerializeHandler
            });
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.DateTime"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime> DateTime => _DateTime ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime>)Options.GetTypeInfo(typeof(global::System.DateTime));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime> Create_DateTime(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTime>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTime>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DateTimeConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.Int32"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int32> Int32 => _Int32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int32>)Options.GetTypeInfo(typeof(global::System.Int32));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int32> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Int32>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int32> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Int32>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source-generated JSON serialization contract for the <see cref="global::System.String"/> type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.String> String => _String ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.String>)Options.GetTypeInfo(typeof(global::System.String));

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.String> Create_String(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.String>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.String> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.String>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}

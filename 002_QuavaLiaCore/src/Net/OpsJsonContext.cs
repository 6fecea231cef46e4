using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace QuavaLia.Core.Net;
internal sealed partial class OpsJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
  private static JsonPropertyInfo[] DeviceIdBodyPropInit(JsonSerializerOptions options)
  {
    var properties = new JsonPropertyInfo[1];
    var info0 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.DeviceIdBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.DeviceIdBody)obj).DeviceId,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "DeviceId",
      JsonPropertyName = null
    };
    properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
    return properties;
  }

  private void DeviceIdBodySerializeHandler(Utf8JsonWriter writer, global::QuavaLia.Core.Net.DeviceIdBody? value)
  {
    if (value == null)
    {
      writer.WriteNullValue();
      return;
    }

    writer.WriteStartObject();
    if (value.DeviceId != null)
    {
      writer.WriteString(PropName_deviceId, value.DeviceId);
    }

    writer.WriteEndObject();
  }

  private static JsonParameterInfoValues[] DeviceIdBodyCtorParamInit() => new JsonParameterInfoValues[]
  {
    new JsonParameterInfoValues
    {
      Name = "DeviceId",
      ParameterType = typeof(string),
      Position = 0,
      HasDefaultValue = false,
      DefaultValue = null
    }
  };

  public JsonTypeInfo<global::QuavaLia.Core.Net.EmptyBody> EmptyBody
  {
    get => _EmptyBody ??= (JsonTypeInfo<global::QuavaLia.Core.Net.EmptyBody>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.EmptyBody));
  }

  private JsonTypeInfo<global::QuavaLia.Core.Net.EmptyBody> Create_EmptyBody(JsonSerializerOptions options)
  {
    if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.EmptyBody>(options, out JsonTypeInfo<global::QuavaLia.Core.Net.EmptyBody> jsonTypeInfo))
    {
      var objectInfo = new JsonObjectInfoValues<global::QuavaLia.Core.Net.EmptyBody>
      {
        ObjectCreator = static () => new global::QuavaLia.Core.Net.EmptyBody(),
        ObjectWithParameterizedConstructorCreator = null,
        PropertyMetadataInitializer = _ => EmptyBodyPropInit(options),
        ConstructorParameterMetadataInitializer = null,
        SerializeHandler = EmptyBodySerializeHandler
      };
      jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
      jsonTypeInfo.NumberHandling = null;
    }

    jsonTypeInfo.OriginatingResolver = this;
    return jsonTypeInfo;
  }
  private static JsonPropertyInfo[] EmptyBodyPropInit(JsonSerializerOptions options)
  {
    var properties = new JsonPropertyInfo[0];
    return properties;
  }

  private void EmptyBodySerializeHandler(Utf8JsonWriter writer, global::QuavaLia.Core.Net.EmptyBody? value)
  {
    if (value == null)
    {
      writer.WriteNullValue();
      return;
    }

    writer.WriteStartObject();
    writer.WriteEndObject();
  }

  public JsonTypeInfo<global::QuavaLia.Core.Net.FeedbackBody> FeedbackBody
  {
    get => _FeedbackBody ??= (JsonTypeInfo<global::QuavaLia.Core.Net.FeedbackBody>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.FeedbackBody));
  }

  private JsonTypeInfo<global::QuavaLia.Core.Net.FeedbackBody> Create_FeedbackBody(JsonSerializerOptions options)
  {
    if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.FeedbackBody>(options, out JsonTypeInfo<global::QuavaLia.Core.Net.FeedbackBody> jsonTypeInfo))
    {
      var objectInfo = new JsonObjectInfoValues<global::QuavaLia.Core.Net.FeedbackBody>
      {
        ObjectCreator = null,
        ObjectWithParameterizedConstructorCreator = args => new global::QuavaLia.Core.Net.FeedbackBody((string?)args[0], (string?)args[1], (string?)args[2], (string?)args[3], (string?)args[4]),
        PropertyMetadataInitializer = _ => FeedbackBodyPropInit(options),
        ConstructorParameterMetadataInitializer = FeedbackBodyCtorParamInit,
        SerializeHandler = FeedbackBodySerializeHandler
      };
      jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
      jsonTypeInfo.NumberHandling = null;
    }

    jsonTypeInfo.OriginatingResolver = this;
    return jsonTypeInfo;
  }
  private static JsonPropertyInfo[] FeedbackBodyPropInit(JsonSerializerOptions options)
  {
    var properties = new JsonPropertyInfo[5];
    var info0 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.FeedbackBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.FeedbackBody)obj).Category,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "Category",
      JsonPropertyName = null
    };
    properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
    var info1 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.FeedbackBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.FeedbackBody)obj).Content,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "Content",
      JsonPropertyName = null
    };
    properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
    var info2 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.FeedbackBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.FeedbackBody)obj).Contact,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "Contact",
      JsonPropertyName = null
    };
    properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
    var info3 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.FeedbackBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.FeedbackBody)obj).AppVersion,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "AppVersion",
      JsonPropertyName = null
    };
    properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
    var info4 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.FeedbackBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.FeedbackBody)obj).Platform,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "Platform",
      JsonPropertyName = null
    };
    properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
    return properties;
  }

  private void FeedbackBodySerializeHandler(Utf8JsonWriter writer, global::QuavaLia.Core.Net.FeedbackBody? value)
  {
    if (value == null)
    {
      writer.WriteNullValue();
      return;
    }

    writer.WriteStartObject();
    if (value.Category != null)
    {
      writer.WriteString(PropName_category, value.Category);
    }

    if (value.Content != null)
    {
      writer.WriteString(PropName_content, value.Content);
    }

    if (value.Contact != null)
    {
      writer.WriteString(PropName_contact, value.Contact);
    }

    if (value.AppVersion != null)
    {
      writer.WriteString(PropName_appVersion, value.AppVersion);
    }

    if (value.Platform != null)
    {
      writer.WriteString(PropName_platform, value.Platform);
    }

    writer.WriteEndObject();
  }

  private static JsonParameterInfoValues[] FeedbackBodyCtorParamInit() => new JsonParameterInfoValues[]
  {
    new JsonParameterInfoValues
    {
      Name = "Category",
      ParameterType = typeof(string),
      Position = 0,
      HasDefaultValue = false,
      DefaultValue = null
    },
    new JsonParameterInfoValues
    {
      Name = "Content",
      ParameterType = typeof(string),
      Position = 1,
      HasDefaultValue = false,
      DefaultValue = null
    },
    new JsonParameterInfoValues
    {
      Name = "Contact",
      ParameterType = typeof(string),
      Position = 2,
      HasDefaultValue = false,
      DefaultValue = null
    },
    new JsonParameterInfoValues
    {
      Name = "AppVersion",
      ParameterType = typeof(string),
      Position = 3,
      HasDefaultValue = false,
      DefaultValue = null
    },
    new JsonParameterInfoValues
    {
      Name = "Platform",
      ParameterType = typeof(string),
      Position = 4,
      HasDefaultValue = false,
      DefaultValue = null
    }
  };

  public JsonTypeInfo<global::QuavaLia.Core.Net.LanTicketBody> LanTicketBody
  {
    get => _LanTicketBody ??= (JsonTypeInfo<global::QuavaLia.Core.Net.LanTicketBody>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.LanTicketBody));
  }

  private JsonTypeInfo<global::QuavaLia.Core.Net.LanTicketBody> Create_LanTicketBody(JsonSerializerOptions options)
  {
    if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.LanTicketBody>(options, out JsonTypeInfo<global::QuavaLia.Core.Net.LanTicketBody> jsonTypeInfo))
    {
      var objectInfo = new JsonObjectInfoValues<global::QuavaLia.Core.Net.LanTicketBody>
      {
        ObjectCreator = null,
        ObjectWithParameterizedConstructorCreator = args => new global::QuavaLia.Core.Net.LanTicketBody((string?)args[0], (string?)args[1]),
        PropertyMetadataInitializer = _ => LanTicketBodyPropInit(options),
        ConstructorParameterMetadataInitializer = LanTicketBodyCtorParamInit,
        SerializeHandler = LanTicketBodySerializeHandler
      };
      jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
      jsonTypeInfo.NumberHandling = null;
    }

    jsonTypeInfo.OriginatingResolver = this;
    return jsonTypeInfo;
  }
  private static JsonPropertyInfo[] LanTicketBodyPropInit(JsonSerializerOptions options)
  {
    var properties = new JsonPropertyInfo[2];
    var info0 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.LanTicketBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.LanTicketBody)obj).DeviceId,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "DeviceId",
      JsonPropertyName = null
    };
    properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
    var info1 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.LanTicketBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.LanTicketBody)obj).ToDeviceId,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "ToDeviceId",
      JsonPropertyName = null
    };
    properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
    return properties;
  }

  private void LanTicketBodySerializeHandler(Utf8JsonWriter writer, global::QuavaLia.Core.Net.LanTicketBody? value)
  {
    if (value == null)
    {
      writer.WriteNullValue();
      return;
    }

    writer.WriteStartObject();
    if (value.DeviceId != null)
    {
      writer.WriteString(PropName_deviceId, value.DeviceId);
    }

    if (value.ToDeviceId != null)
    {
      writer.WriteString(PropName_toDeviceId, value.ToDeviceId);
    }

    writer.WriteEndObject();
  }

  private static JsonParameterInfoValues[] LanTicketBodyCtorParamInit() => new JsonParameterInfoValues[]
  {
    new JsonParameterInfoValues
    {
      Name = "DeviceId",
      ParameterType = typeof(string),
      Position = 0,
      HasDefaultValue = false,
      DefaultValue = null
    },
    new JsonParameterInfoValues
    {
      Name = "ToDeviceId",
      ParameterType = typeof(string),
      Position = 1,
      HasDefaultValue = false,
      DefaultValue = null
    }
  };

  public JsonTypeInfo<global::QuavaLia.Core.Net.LanVerifyBody> LanVerifyBody
  {
    get => _LanVerifyBody ??= (JsonTypeInfo<global::QuavaLia.Core.Net.LanVerifyBody>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.LanVerifyBody));
  }

  private JsonTypeInfo<global::QuavaLia.Core.Net.LanVerifyBody> Create_LanVerifyBody(JsonSerializerOptions options)
  {
    if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.LanVerifyBody>(options, out JsonTypeInfo<global::QuavaLia.Core.Net.LanVerifyBody> jsonTypeInfo))
    {
      var objectInfo = new JsonObjectInfoValues<global::QuavaLia.Core.Net.LanVerifyBody>
      {
        ObjectCreator = null,
        ObjectWithParameterizedConstructorCreator = args => new global::QuavaLia.Core.Net.LanVerifyBody((string?)args[0], (string?)args[1]),
        PropertyMetadataInitializer = _ => LanVerifyBodyPropInit(options),
        ConstructorParameterMetadataInitializer = LanVerifyBodyCtorParamInit,
        SerializeHandler = LanVerifyBodySerializeHandler
      };
      jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
      jsonTypeInfo.NumberHandling = null;
    }

    jsonTypeInfo.OriginatingResolver = this;
    return jsonTypeInfo;
  }
  private static JsonPropertyInfo[] LanVerifyBodyPropInit(JsonSerializerOptions options)
  {
    var properties = new JsonPropertyInfo[2];
    var info0 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.LanVerifyBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.LanVerifyBody)obj).DeviceId,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "DeviceId",
      JsonPropertyName = null
    };
    properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
    var info1 = new JsonPropertyInfoValues<string?>
    {
      IsProperty = true,
      IsPublic = true,
      IsVirtual = false,
      DeclaringType = typeof(global::QuavaLia.Core.Net.LanVerifyBody),
      Converter = null,
      Getter = static obj => ((global::QuavaLia.Core.Net.LanVerifyBody)obj).Ticket,
      Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
      IgnoreCondition = null,
      HasJsonInclude = false,
      IsExtensionData = false,
      NumberHandling = null,
      PropertyName = "Ticket",
      JsonPropertyName = null
    };
    properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
    return properties;
  }

  private void LanVerifyBodySerializeHandler(Utf8JsonWriter writer, global::QuavaLia.Core.Net.LanVerifyBody? value)
  {
    if (value == null)
    {
      writer.WriteNullValue();
      return;
    }

    writer.WriteStartObject();
    if (value.DeviceId != null)
    {
      writer.WriteString(PropName_deviceId, value.DeviceId);
    }

    if (value.Ticket != null)
    {
      writer.WriteString(PropName_ticket, value.Ticket);
    }

    writer.WriteEndObject();
  }

  private static JsonParameterInfoValues[] LanVerifyBodyCtorParamInit() => new JsonParameterInfoValues[]
  {
    new JsonParameterInfoValues
    {
      Name = "DeviceId",
      ParameterType = typeof(string),
      Position = 0,
      HasDefaultValue = false,
      DefaultValue = null
    },
    new JsonParameterInfoValues
    {
      Name = "Ticket",
      ParameterType = typeof(string),
      Position = 1,
      HasDefaultValue = false,
      DefaultValue = null
    }
  };

  public JsonTypeInfo<global::QuavaLia.Core.Net.OpsCard> OpsCard
  {
    get => _OpsCard ??= (JsonTypeInfo<global::QuavaLia.Core.Net.OpsCard>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.OpsCard));
  }

  private JsonTypeInfo<global::QuavaLia.Core.Net.OpsCard> Create_OpsCard(JsonSerializerOptions options)
  {
    if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.OpsCard>(options, out JsonTypeInfo<global::QuavaLia.Core.Net.OpsCard> jsonTypeInfo))
    {
      var objectInfo = new JsonObjectInfoValues<global::QuavaLia.Core.Net.OpsCard>
      {
        ObjectCreator = null,
        ObjectWithParameterizedConstructorCreator = args => new global::QuavaLia.Core.Net.OpsCard()
        {
          GrantDays = (int)args[0],
          Tier = (string)args[1],
          RedeemedAt = (string)args[2],
          ExpiresAt = (string)args[3]
        },
        PropertyMetadataInitializer = _ => OpsCardPropInit(options),
        ConstructorParameterMetadataInitializer = OpsCardCtorParamInit,
        SerializeHandler = OpsCardSerializeHandler
      };
      jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
      jsonTypeInfo.NumberHandling = null;
    }

    jsonTypeInfo.OriginatingResolver = this;
    return jsonTypeInfo;
  }
}

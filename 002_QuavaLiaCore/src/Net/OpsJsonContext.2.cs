namespace QuavaLia.Core.Net;

internal sealed partial class OpsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OpsEntitlementPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsEntitlement),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsEntitlement)obj).Tier,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Tier",
            JsonPropertyName = null
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsEntitlement),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsEntitlement)obj).PlanType,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "PlanType",
            JsonPropertyName = null
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsEntitlement),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsEntitlement)obj).Status,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Status",
            JsonPropertyName = null
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);
        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsEntitlement),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsEntitlement)obj).ExpiresAt,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ExpiresAt",
            JsonPropertyName = null
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);
        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsEntitlement),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsEntitlement)obj).TrialUsed,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TrialUsed",
            JsonPropertyName = null
        };
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool?>(options, info4);
        var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsEntitlement),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsEntitlement)obj).TrialCanStart,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TrialCanStart",
            JsonPropertyName = null
        };
        properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool?>(options, info5);
        var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsEntitlement),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsEntitlement)obj).TrialDeviceUsed,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TrialDeviceUsed",
            JsonPropertyName = null
        };
        properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool?>(options, info6);
        var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsEntitlement),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsEntitlement)obj).TrialNeedsEmail,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TrialNeedsEmail",
            JsonPropertyName = null
        };
        properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool?>(options, info7);
        return properties;
    }

    private void OpsEntitlementSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::QuavaLia.Core.Net.OpsEntitlement? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        var __value_Tier = value.Tier;
        if (__value_Tier != null)
        {
            writer.WriteString(PropName_tier, __value_Tier);
        }

        var __value_PlanType = value.PlanType;
        if (__value_PlanType != null)
        {
            writer.WriteString(PropName_planType, __value_PlanType);
        }

        var __value_Status = value.Status;
        if (__value_Status != null)
        {
            writer.WriteString(PropName_status, __value_Status);
        }

        var __value_ExpiresAt = value.ExpiresAt;
        if (__value_ExpiresAt != null)
        {
            writer.WriteString(PropName_expiresAt, __value_ExpiresAt);
        }

        var __value_TrialUsed = value.TrialUsed;
        if (__value_TrialUsed != null)
        {
            writer.WritePropertyName(PropName_trialUsed);
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_TrialUsed, NullableBoolean);
        }

        var __value_TrialCanStart = value.TrialCanStart;
        if (__value_TrialCanStart != null)
        {
            writer.WritePropertyName(PropName_trialCanStart);
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_TrialCanStart, NullableBoolean);
        }

        var __value_TrialDeviceUsed = value.TrialDeviceUsed;
        if (__value_TrialDeviceUsed != null)
        {
            writer.WritePropertyName(PropName_trialDeviceUsed);
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_TrialDeviceUsed, NullableBoolean);
        }

        var __value_TrialNeedsEmail = value.TrialNeedsEmail;
        if (__value_TrialNeedsEmail != null)
        {
            writer.WritePropertyName(PropName_trialNeedsEmail);
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_TrialNeedsEmail, NullableBoolean);
        }

        writer.WriteEndObject();
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OpsEntitlementCtorParamInit()
    {
        return new[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Tier",
                ParameterType = typeof(string),
                Position = 0,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "PlanType",
                ParameterType = typeof(string),
                Position = 1,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Status",
                ParameterType = typeof(string),
                Position = 2,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "ExpiresAt",
                ParameterType = typeof(string),
                Position = 3,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "TrialUsed",
                ParameterType = typeof(bool?),
                Position = 4,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "TrialCanStart",
                ParameterType = typeof(bool?),
                Position = 5,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "TrialDeviceUsed",
                ParameterType = typeof(bool?),
                Position = 6,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "TrialNeedsEmail",
                ParameterType = typeof(bool?),
                Position = 7,
            },
        };
    }

    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsIdResponse> OpsIdResponse
    {
        get => _OpsIdResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsIdResponse>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.OpsIdResponse));
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsIdResponse> Create_OpsIdResponse(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.OpsIdResponse>(options, out var jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::QuavaLia.Core.Net.OpsIdResponse>(
                options,
                new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::QuavaLia.Core.Net.OpsIdResponse>
                {
                    ObjectWithParameterizedConstructorCreator = static args => new global::QuavaLia.Core.Net.OpsIdResponse { Id = (string)args[0] },
                    PropertyMetadataInitializer = _ => OpsIdResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = OpsIdResponseCtorParamInit,
                    SerializeHandler = OpsIdResponseSerializeHandler
                });
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OpsIdResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsIdResponse),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsIdResponse)obj).Id,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Id",
            JsonPropertyName = null
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);
        return properties;
    }

    private void OpsIdResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::QuavaLia.Core.Net.OpsIdResponse? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        var __value_Id = value.Id;
        if (__value_Id != null)
        {
            writer.WriteString(PropName_id, __value_Id);
        }

        writer.WriteEndObject();
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OpsIdResponseCtorParamInit()
    {
        return new[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
            },
        };
    }

    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsLanTicket> OpsLanTicket
    {
        get => _OpsLanTicket ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsLanTicket>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.OpsLanTicket));
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsLanTicket> Create_OpsLanTicket(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.OpsLanTicket>(options, out var jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::QuavaLia.Core.Net.OpsLanTicket>(
                options,
                new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::QuavaLia.Core.Net.OpsLanTicket>
                {
                    ObjectWithParameterizedConstructorCreator = static args => new global::QuavaLia.Core.Net.OpsLanTicket { Ticket = (string)args[0], ExpiresAt = (long)args[1] },
                    PropertyMetadataInitializer = _ => OpsLanTicketPropInit(options),
                    ConstructorParameterMetadataInitializer = OpsLanTicketCtorParamInit,
                    SerializeHandler = OpsLanTicketSerializeHandler
                });
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OpsLanTicketPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsLanTicket),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsLanTicket)obj).Ticket,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Ticket",
            JsonPropertyName = null
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::QuavaLia.Core.Net.OpsLanTicket),
            Converter = null,
            Getter = static obj => ((global::QuavaLia.Core.Net.OpsLanTicket)obj).ExpiresAt,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ExpiresAt",
            JsonPropertyName = null
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<long>(options, info1);
        return properties;
    }

    private void OpsLanTicketSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::QuavaLia.Core.Net.OpsLanTicket? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        var __value_Ticket = value.Ticket;
        if (__value_Ticket != null)
        {
            writer.WriteString(PropName_ticket, __value_Ticket);
        }

        writer.WriteNumber(PropName_expiresAt, value.ExpiresAt);
        writer.WriteEndObject();
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OpsLanTicketCtorParamInit()
    {
        return new[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Ticket",
                ParameterType = typeof(string),
                Position = 0,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "ExpiresAt",
                ParameterType = typeof(long),
                Position = 1,
            },
        };
    }

    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsLanVerifyResponse> OpsLanVerifyResponse
    {
        get => _OpsLanVerifyResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsLanVerifyResponse>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.OpsLanVerifyResponse));
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsLanVerifyResponse> Create_OpsLanVerifyResponse(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.OpsLanVerifyResponse>(options, out var jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::QuavaLia.Core.Net.OpsLanVerifyResponse>(
                options,
                new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::QuavaLia.Core.Net.OpsLanVerifyResponse>
                {
                    ObjectWithParameterizedConstructorCreator = static args => new global::QuavaLia.Core.Net.OpsLanVerifyResponse { Ok = (bool)args[0], FromDeviceId = (string)args[1], Nonce = (string)args[2], ExpiresAt = (long)args[3] },
                    PropertyMetadataInitializer = _ => OpsLanVerifyResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = OpsLanVerifyResponseCtorParamInit,
                    SerializeHandler = OpsLanVerifyResponseSerializeHandler
                });
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}

#pragma warning disable // Disable all warnings because generated code is unattributed and does not follow conventions.
#nullable enable annotations

namespace QuavaLia.Core.Net
{
    using global::System;
    using global::System.Buffers;
    using global::System.Buffers.Text;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Globalization;
    using global::System.Runtime.CompilerServices;
    using global::System.Security.Cryptography;
    using global::System.Text;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Threading;

    internal sealed partial class OpsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OpsReferralInvitedByPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralInvitedBy),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralInvitedBy)obj).Name,
                Setter = static (obj, value) => ((global::QuavaLia.Core.Net.OpsReferralInvitedBy)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralInvitedBy),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralInvitedBy)obj).Chars,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Chars",
                JsonPropertyName = null,
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralInvitedBy),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralInvitedBy)obj).Status,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Status",
                JsonPropertyName = null,
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralInvitedBy),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralInvitedBy)obj).RewardDays,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RewardDays",
                JsonPropertyName = null,
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            return properties;
        }

        private void OpsReferralInvitedBySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::QuavaLia.Core.Net.OpsReferralInvitedBy? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                var propValue = value.Name;
                if (propValue is not null)
                {
                    writer.WriteString(PropName_name, propValue);
                }
            }

            {
                var propValue = value.Chars;
                if (propValue is not null)
                {
                    writer.WritePropertyName(PropName_chars);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, propValue, this.NullableInt32);
                }
            }

            {
                var propValue = value.Status;
                if (propValue is not null)
                {
                    writer.WriteString(PropName_status, propValue);
                }
            }

            writer.WriteNumber(PropName_rewardDays, value.RewardDays);

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OpsReferralInvitedByCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Chars",
                ParameterType = typeof(int?),
                Position = 0,
            },

            new()
            {
                Name = "Status",
                ParameterType = typeof(string),
                Position = 1,
            },

            new()
            {
                Name = "RewardDays",
                ParameterType = typeof(int),
                Position = 2,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsReferralLookup> OpsReferralLookup => _OpsReferralLookup ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsReferralLookup>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.OpsReferralLookup));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsReferralLookup> Create_OpsReferralLookup(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.OpsReferralLookup>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsReferralLookup> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::QuavaLia.Core.Net.OpsReferralLookup>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::QuavaLia.Core.Net.OpsReferralLookup(){ Valid = (bool)args[0], InviterName = (string)args[1] },
                    PropertyMetadataInitializer = _ => OpsReferralLookupPropInit(options),
                    ConstructorParameterMetadataInitializer = OpsReferralLookupCtorParamInit,
                    SerializeHandler = OpsReferralLookupSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::QuavaLia.Core.Net.OpsReferralLookup>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OpsReferralLookupPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralLookup),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralLookup)obj).Valid,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Valid",
                JsonPropertyName = null,
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralLookup),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralLookup)obj).InviterName,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InviterName",
                JsonPropertyName = null,
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            return properties;
        }

        private void OpsReferralLookupSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::QuavaLia.Core.Net.OpsReferralLookup? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteBoolean(PropName_valid, value.Valid);

            {
                var propValue = value.InviterName;
                if (propValue is not null)
                {
                    writer.WriteString(PropName_inviterName, propValue);
                }
            }

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OpsReferralLookupCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Valid",
                ParameterType = typeof(bool),
                Position = 0,
            },

            new()
            {
                Name = "InviterName",
                ParameterType = typeof(string),
                Position = 1,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsReferralOverview> OpsReferralOverview => _OpsReferralOverview ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsReferralOverview>)Options.GetTypeInfo(typeof(global::QuavaLia.Core.Net.OpsReferralOverview));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsReferralOverview> Create_OpsReferralOverview(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::QuavaLia.Core.Net.OpsReferralOverview>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::QuavaLia.Core.Net.OpsReferralOverview> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::QuavaLia.Core.Net.OpsReferralOverview>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::QuavaLia.Core.Net.OpsReferralOverview(){ Enabled = (bool)args[0], Rules = (global::QuavaLia.Core.Net.OpsReferralRules)args[1], InvitedBy = (global::QuavaLia.Core.Net.OpsReferralInvitedBy)args[2], CanBind = (bool)args[3], BindDeadline = (string)args[4] },
                    PropertyMetadataInitializer = _ => OpsReferralOverviewPropInit(options),
                    ConstructorParameterMetadataInitializer = OpsReferralOverviewCtorParamInit,
                    SerializeHandler = OpsReferralOverviewSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::QuavaLia.Core.Net.OpsReferralOverview>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OpsReferralOverviewPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[12];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Enabled,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = null,
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Code,
                Setter = static (obj, value) => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Code = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Code",
                JsonPropertyName = null,
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Link,
                Setter = static (obj, value) => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Link = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Link",
                JsonPropertyName = null,
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::QuavaLia.Core.Net.OpsReferralRules>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Rules,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Rules",
                JsonPropertyName = null,
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::QuavaLia.Core.Net.OpsReferralStats>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Stats,
                Setter = static (obj, value) => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Stats = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Stats",
                JsonPropertyName = null,
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::QuavaLia.Core.Net.OpsReferralFriend>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Friends,
                Setter = static (obj, value) => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Friends = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Friends",
                JsonPropertyName = null,
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::QuavaLia.Core.Net.OpsReferralInvitedBy>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).InvitedBy,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InvitedBy",
                JsonPropertyName = null,
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).CanBind,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CanBind",
                JsonPropertyName = null,
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).BindDeadline,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BindDeadline",
                JsonPropertyName = null,
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::QuavaLia.Core.Net.OpsReferralUnseen>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = static obj => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Unseen,
                Setter = static (obj, value) => ((global::QuavaLia.Core.Net.OpsReferralOverview)obj).Unseen = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Unseen",
                JsonPropertyName = null,
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FriendsPerReward",
                JsonPropertyName = null,
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info10);
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::QuavaLia.Core.Net.OpsReferralOverview),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "QualifyChars",
                JsonPropertyName = null,
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info11);

            return properties;
        }
    }
}

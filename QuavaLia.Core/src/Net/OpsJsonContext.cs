using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuavaLia.Core.Net;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, NumberHandling = JsonNumberHandling.AllowReadingFromString)]
[JsonSerializable(typeof(OpsQuota))]
[JsonSerializable(typeof(OpsMeResponse))]
[JsonSerializable(typeof(OpsVerifyResponse))]
[JsonSerializable(typeof(OpsCardsResponse))]
[JsonSerializable(typeof(OpsCardGrant))]
[JsonSerializable(typeof(OpsDevicesResponse))]
[JsonSerializable(typeof(OpsClipboardTakeResponse))]
[JsonSerializable(typeof(OpsTransfersResponse))]
[JsonSerializable(typeof(OpsIdResponse))]
[JsonSerializable(typeof(OpsLanTicket))]
[JsonSerializable(typeof(OpsLanVerifyResponse))]
[JsonSerializable(typeof(LanTicketBody))]
[JsonSerializable(typeof(LanVerifyBody))]
[JsonSerializable(typeof(SendCodeBody))]
[JsonSerializable(typeof(VerifyBody))]
[JsonSerializable(typeof(AsrReportBody))]
[JsonSerializable(typeof(RedeemBody))]
[JsonSerializable(typeof(RegisterDeviceBody))]
[JsonSerializable(typeof(DeviceIdBody))]
[JsonSerializable(typeof(RenameBody))]
[JsonSerializable(typeof(ClipboardPutBody))]
[JsonSerializable(typeof(FeedbackBody))]
[JsonSerializable(typeof(EmptyBody))]
[JsonSerializable(typeof(OpsReferralLookup))]
[JsonSerializable(typeof(OpsReferralOverview))]
[JsonSerializable(typeof(OpsReferralBind))]
[JsonSerializable(typeof(ReferralBindBody))]
[JsonSerializable(typeof(ReferralSeenBody))]
internal sealed partial class OpsJsonContext : JsonSerializerContext;

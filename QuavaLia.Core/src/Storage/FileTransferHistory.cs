using System.Text.Json.Serialization;

namespace QuavaLia.Core.Storage;

[JsonConverter(typeof(CamelCaseEnumConverter<TransferDirection>))]
public enum TransferDirection
{
    Send,
    Recv
}

[JsonConverter(typeof(CamelCaseEnumConverter<TransferStatus>))]
public enum TransferStatus
{
    Done,
    Failed,
    Canceled
}

/// <summary>Calendar-day grouping for the history list: 今天 / 昨天 / an older date — rendered by TimelineFormat.DayLabel.</summary>
public enum TransferDayKind
{
    Today,
    Yesterday,
    Date,
}

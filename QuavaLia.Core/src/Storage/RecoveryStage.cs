/*
 * Recovery stage, Asr or Cleaner, written to JSON through CamelCaseEnumConverter.
 */
using System.Text.Json.Serialization;

namespace QuavaLia.Core.Storage;

[JsonConverter(typeof(CamelCaseEnumConverter<RecoveryStage>))]
public enum RecoveryStage
{
    Asr,
    Cleaner
}

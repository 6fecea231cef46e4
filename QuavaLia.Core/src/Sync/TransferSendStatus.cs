namespace QuavaLia.Core.Sync;

/// <summary>Send outcome; <see cref="OverLanLimit"/> carries its end-user message string.</summary>
public enum TransferSendStatus { Sent, TooLarge, TooLargeOpenPhone, Failed, OverLanLimit }

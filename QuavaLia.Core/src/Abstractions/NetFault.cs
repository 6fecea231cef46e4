namespace QuavaLia.Core.Abstractions;

/// <summary>Minimal fault enum the providers classify failures into; the app maps these to its own 4 states.</summary>
public enum NetFault { Other, Timeout, CannotReach }

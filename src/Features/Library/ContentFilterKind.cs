namespace LorsaLio.LocalSound.Features.Library;

// Picks the filter editor a toolbar cell opens.
public enum ContentFilterKind { Text, Date, Number, MultiSelect, Duration }

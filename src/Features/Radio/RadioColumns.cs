namespace LorsaLio.LocalSound.Features.Radio;

/// <summary>
/// The columns of the radio tables.
/// </summary>
public static class RadioColumns
{
    public static bool IsNumber(string column) => throw new NotImplementedException("[radio]");
}

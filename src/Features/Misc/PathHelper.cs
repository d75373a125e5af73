namespace LorsaLio.LocalSound.Features.Misc;

public static class PathHelper
{
    public static char[] InvalidFileNameChars(bool portable) => throw new NotImplementedException("[start]");
}

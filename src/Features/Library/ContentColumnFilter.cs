namespace LorsaLio.LocalSound.Features.Library;

public class ContentColumnFilter
{
}

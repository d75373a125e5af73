namespace LorsaLio.LocalSound.Features.Library;

public class GenreCard
{
}

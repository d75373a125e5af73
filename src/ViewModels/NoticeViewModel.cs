/*
 * A dialog model that adds HTML content and a flag marking the notice as news.
 */
namespace LorsaLio.LocalSound.ViewModels;

public class NoticeViewModel : DialogViewModel
{
	public bool IsNews { get; set; } = false;
	public string Html { get; set; } = "";
}

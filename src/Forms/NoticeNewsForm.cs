/*
 * Carries one posted flag, HideNews.
 */
namespace LorsaLio.LocalSound.Forms
{
	public class NoticeNewsForm
	{
		public bool HideNews {get;set;}
	}
}

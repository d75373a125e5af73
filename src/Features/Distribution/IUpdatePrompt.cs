namespace LorsaLio.LocalSound.Features.Distribution;

// Asks the user about an update the way each platform's dialogs read best — Windows' shield
// yes/no, Linux' zenity window. null answer: declined, the update is kept and applied at the next
// start; the bool answer: true means the program restarted into the applied version.
public interface IUpdatePrompt
{
	bool? AskToRestart(string title, string message);
	/// <summary>
	/// Returns nothing: an information-only message with no answer to read.
	/// </summary>
	void ShowNote(string title, string message);
}

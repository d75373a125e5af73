using System;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Shared Save/Update/Cancel semantics for manually rebound popup forms whose
	/// Button field is not bound by WidgetPopup.WidgetPopupMiddleware: anything but
	/// an explicit Save closes the popup.
	/// </summary>
	public static class PopupSave
	{
		public static bool Closes(string button)
		{
			// Null, "", "cancel" and "update" all return true; only "save" in any casing, such as
			// "Save" or "SAVE", returns false.
			return !string.Equals(button,"save",StringComparison.OrdinalIgnoreCase);
		}
	}
}

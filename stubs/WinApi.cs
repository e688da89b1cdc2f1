// Stand-in for the platform's Win32 interop declarations: the message-box flag and answer values.
using System;

namespace JetBrains.Interop.WinApi
{
	/// <summary>
	/// The Win32 MB_ button-type values of a message box.
	/// </summary>
	[Flags]
	public enum MessageBoxFlags : uint
	{
		MB_OK = 0,
		MB_OKCANCEL = 1,
		MB_ABORTRETRYIGNORE = 2,
		MB_YESNOCANCEL = 3,
		MB_YESNO = 4,
		MB_RETRYCANCEL = 5,
		MB_CANCELTRYCONTINUE = 6,
		MB_TYPEMASK = 0xF,
	}

	/// <summary>
	/// The Win32 ID of the button that answered a dialog.
	/// </summary>
	public enum DialogBoxCommandId
	{
		IDOK = 1,
	}
}

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LorsaLio.LocalSound.Features.Background;

// The TypedEventHandler<SystemMediaTransportControls, SystemMediaTransportControlsButtonPressedEventArgs> delegate, without the generated interface.
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("0557e996-7b23-5bae-aa81-ea0d671143a4")]
public interface IMediaButtonPressedHandler
{
	// The winrt ABI handler signature behind the delegate: (sender, args) => HRESULT.
	[MethodImpl(MethodImplOptions.PreserveSig)]
	int Invoke(IntPtr sender, IntPtr args);
}
